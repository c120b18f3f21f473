using System;
using System.Linq;
using System.Net.Http;
using JalroTo.Logging;
using JalroTo.Transport;

namespace JalroTo.Client.Transport
{
    /// <summary>
    /// Now and then asks the server which of the cache's assets have newer versions, and
    /// downloads those over HTTP into the cache.
    /// </summary>
    public class ResourcesChecker : IDisposable
    {
        private readonly ILogger logger = LogManager.GetLogger("ResourcesChecker");
        private readonly IResourcesCache cache;
        private readonly int interval;
        private readonly HttpClient httpClient = new HttpClient();
        private DateTime lastCheck = DateTime.MinValue;

        /// <summary>
        /// Checks at most once per intervalMs milliseconds.
        /// </summary>
        public ResourcesChecker(IResourcesCache cache, int intervalMs)
        {
            this.cache = cache;
            interval = intervalMs;
        }

        /// <summary>
        /// Runs the check on the connection when an interval has passed since the last one and no
        /// race is listened to (its events share the stream with the response). A resource whose
        /// hash differs from the cached one is downloaded; a download that does not give the
        /// announced hash is dropped from the cache again.
        /// </summary>
        public void Check(TcpTransportClient client)
        {
            if (client.IsListening || (DateTime.UtcNow - lastCheck).TotalMilliseconds < interval)
            {
                return;
            }
            lastCheck = DateTime.UtcNow;

            var response = client.Execute<CheckResourcesRequest, CheckResourcesResponse>(TcpRequest.CheckResources, new CheckResourcesRequest { Names = cache.Names });
            if (response == null || response.Resources == null)
            {
                return;
            }
            foreach (var resource in response.Resources)
            {
                if (IsSame(resource.Hash, cache.GetResourceHash(resource.Name)))
                {
                    continue;
                }
                logger.Info("Downloading " + resource);
                try
                {
                    var data = httpClient.GetByteArrayAsync(resource.Uri).Result;
                    cache.UpdateResource(resource.Name, data);
                    if (!IsSame(resource.Hash, cache.GetResourceHash(resource.Name)))
                    {
                        cache.DropResourceFromCache(resource.Name);
                    }
                }
                catch (AggregateException ex)
                {
                    logger.WarnException("Cannot download " + resource.Uri, ex.InnerException);
                }
            }
        }

        private static bool IsSame(byte[] a, byte[] b)
        {
            return a != null && b != null && a.SequenceEqual(b);
        }

        public void Dispose()
        {
            httpClient.Dispose();
        }
    }
}
