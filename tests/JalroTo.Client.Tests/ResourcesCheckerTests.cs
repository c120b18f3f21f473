/*
 * Checks ResourcesChecker against a loopback game server and a local HTTP server. The checker asks
 * nothing while the client listens to a race. Once listening stops, it sends the cached names,
 * downloads only the resource whose hash differs, and writes that resource into the cache. It asks
 * nothing again within its interval. The in-memory Cache hashes its files with MD5 so they can be
 * compared with the hashes the server sends.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using JalroTo.Client.Transport;
using JalroTo.Transport;
using Xunit;

namespace JalroTo.Client.Tests
{
    public class ResourcesCheckerTests
    {
        class Cache : IResourcesCache
        {
            public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
            public readonly List<string> Dropped = new List<string>();
            public string[] Names { get { return Files.Keys.ToArray(); } }
            /// <summary>
            /// MD5 of the stored bytes, computed the same way as the test server's Hash values.
            /// </summary>
            public byte[] GetResourceHash(string name) { return MD5.HashData(Files[name]); }
            public void DropResourceFromCache(string name) { Dropped.Add(name); }
            public void UpdateResource(string name, byte[] data) { Files[name] = data; }
        }

        [Fact]
        public void ChangedResourcesAreDownloadedIntoTheCacheWhenNotListening()
        {
            var cache = new Cache();
            cache.Files["Textures/new"] = new byte[] { 1 };
            cache.Files["Textures/same"] = new byte[] { 2 };
            var newData = new byte[] { 3, 4, 5 };

            // Takes a free port from a TcpListener and releases it at once so that HttpListener
            // can bind to it.
            var portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            var url = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)portFinder.LocalEndpoint).Port);
            portFinder.Stop();
            var http = new HttpListener();
            http.Prefixes.Add(url);
            http.Start();
            var httpWork = Task.Run(() =>
            {
                var context = http.GetContext();
                // The single request served must be for new.xnb.
                Assert.Equal("/new.xnb", context.Request.Url.AbsolutePath);
                context.Response.OutputStream.Write(newData, 0, newData.Length);
                context.Response.Close();
            });

            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var serverWork = ConnectionStateTests.Serve(server, protocol =>
            {
                // While a race is listened to, nothing is asked.
                Assert.Equal(TcpRequest.StartListen, protocol.ReadRequestTypeFromStream());
                protocol.ReadFromStream<StartListenRequest>();
                protocol.WriteToStream(new StartListenResponse { IsSuccess = true });
                Assert.Equal(TcpRequest.StopListen, protocol.ReadRequestTypeFromStream());
                // StopListen's body is read as an object, and nothing is written back.
                protocol.ReadFromStream<object>();
                Assert.Equal(TcpRequest.CheckResources, protocol.ReadRequestTypeFromStream());
                // The client must send every cached name; the server sorts them before comparing.
                Assert.Equal(new[] { "Textures/new", "Textures/same" }, protocol.ReadFromStream<CheckResourcesRequest>().Names.OrderBy(n => n));
                protocol.WriteToStream(new CheckResourcesResponse
                {
                    Resources = new[]
                    {
                        new DownloadableResource { Name = "Textures/new", Hash = MD5.HashData(newData), Uri = url + "new.xnb" },
                        new DownloadableResource { Name = "Textures/same", Hash = MD5.HashData(new byte[] { 2 }), Uri = url + "same.xnb" },
                    }
                });
            });

            using (var client = new TcpTransportClient())
            using (var checker = new ResourcesChecker(cache, 30000))
            {
                Assert.True(client.ConnectAndCheckProtocol((IPEndPoint)server.LocalEndpoint));
                // This first Check runs while listening and must send nothing, since the server's
                // next expected request is StopListen.
                client.StartListen(1);
                checker.Check(client);
                client.StopListen();
                // This Check sends CheckResources and downloads new.xnb; the next one falls within
                // the interval passed to the checker's constructor.
                checker.Check(client);
                // Within the interval nothing is asked again.
                checker.Check(client);
            }
            serverWork.Wait();
            httpWork.Wait();
            server.Stop();
            http.Stop();
            // new now holds the downloaded bytes, same is unchanged, and nothing was dropped.
            Assert.Equal(newData, cache.Files["Textures/new"]);
            Assert.Equal(new byte[] { 2 }, cache.Files["Textures/same"]);
            Assert.Empty(cache.Dropped);
        }
    }
}
