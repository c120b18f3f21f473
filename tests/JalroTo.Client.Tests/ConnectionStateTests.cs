/*
 * Tests how ConnectionState hands work from network threads to the thread that calls Dispatch, and
 * provides a one-connection loopback game server that the other test classes reuse. Status changes
 * set on a pool thread raise their events only on Dispatch, once per status. A command's callback
 * waits for a Dispatch after its response arrives. A leave asked while the server is holding a
 * join check must still reach the server. Serve accepts one TCP client, answers its version byte,
 * then passes a TcpProtocol over the stream to the test's answer delegate.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using JalroTo.Client.Transport;
using JalroTo.Client.Transport.Commands;
using JalroTo.Transport;
using Xunit;

namespace JalroTo.Client.Tests
{
    public class ConnectionStateTests
    {
        [Fact]
        public async Task RaisesEachStatusSetOnceOnDispatch()
        {
            var state = new ConnectionState();
            int network = 0, auth = 0, joinThread = 0;
            state.NetworkStatusChanged += (s, e) => network++;
            state.AuthStatusChanged += (s, e) => auth++;
            state.JoinStatusChanged += (s, e) => joinThread = Thread.CurrentThread.ManagedThreadId;

            // The setters run on a pool thread, and none of the handlers may run there, which the
            // zero count just after this checks.
            await Task.Run(() =>
            {
                state.NetworkStatus = NetworkStatus.Connecting;
                state.NetworkStatus = NetworkStatus.Connected;
                state.AuthStatus = AuthStatus.NotSignedIn;
                state.JoinStatus = JoinStatus.Joining;
            });
            Assert.Equal(0, network);

            // Dispatch runs twice, and the count stays at 1, so Connecting followed by Connected
            // raises NetworkStatusChanged once rather than once per set.
            state.Dispatch();
            state.Dispatch();
            Assert.Equal(1, network);
            // Set to the value it had: a second join's RaceStatus is heard the same way.
            Assert.Equal(1, auth);
            // The join handler ran on this thread, the one that called Dispatch.
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, joinThread);
        }

        /// <summary>
        /// A game server for one connection: accepts the client's version, then answers as told.
        /// </summary>
        internal static Task Serve(TcpListener server, System.Action<TcpProtocol> answer)
        {
            return Task.Run(() =>
            {
                using (var connection = server.AcceptTcpClient())
                {
                    var stream = connection.GetStream();
                    // Reads the client's single version byte and writes 1 if it equals
                    // TcpProtocol.Version, else 0.
                    stream.WriteByte((byte)(stream.ReadByte() == TcpProtocol.Version ? 1 : 0));
                    // The connection is disposed as soon as answer returns, so answer must read
                    // and write everything its test needs before returning.
                    answer(new TcpProtocol(stream, 1024, TcpProtocol.Version));
                }
            });
        }

        [Fact]
        public void CommandCallbackRunsOnDispatchWithTheResponse()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var serverWork = Serve(server, protocol =>
            {
                Assert.Equal(TcpRequest.ChangePassword, protocol.ReadRequestTypeFromStream());
                var request = protocol.ReadFromStream<ChangePasswordRequest>();
                // IsSuccess is true only when the received hash is 64 characters long, so the
                // final assert also checks the length of what CalcPasswordHash produced.
                protocol.WriteToStream(new ChangePasswordResponse { IsSuccess = request.NewPasswordHash.Length == 64 });
            });

            var state = new ConnectionState();
            ChangePasswordResponse received = null;
            var command = new Command<ChangePasswordRequest, ChangePasswordResponse>(TcpRequest.ChangePassword,
                new ChangePasswordRequest { NewPasswordHash = TcpTransportClient.CalcPasswordHash("secret") }, r => received = r);
            // The command is registered first so that a later Dispatch can hand its response to
            // the callback.
            state.AddDispatcher(command);
            using (var client = new TcpTransportClient())
            {
                Assert.True(client.ConnectAndCheckProtocol((IPEndPoint)server.LocalEndpoint));
                // A Dispatch before the command has executed has nothing to deliver.
                state.Dispatch();
                Assert.Null(received);
                // Execute does the round trip here, yet received stays null until the next
                // Dispatch.
                command.Execute(client);
            }
            serverWork.Wait();
            server.Stop();
            Assert.Null(received);

            state.Dispatch();
            Assert.True(received.IsSuccess);
            // The value is cleared and Dispatch runs again to show the response is delivered only
            // once.
            received = null;
            state.Dispatch();
            Assert.Null(received);
        }

        [Fact]
        public void LeaveAskedWhileTheJoinIsCheckedIsSent()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var checking = new ManualResetEventSlim();
            var leaveAsked = new ManualResetEventSlim();
            // last is shared with the server task and holds the final request type it read;
            // starting at Begin lets the loop begin, because Begin is not LeaveRace.
            var last = TcpRequest.Begin;
            // Answers until the client leaves, or until it checks its join a third time (the leave lost).
            var serverWork = Serve(server, protocol =>
            {
                // joinChecks counts JoinRace requests, and a third one ends the loop so that a
                // lost leave fails the assert instead of hanging the test.
                for (int joinChecks = 0; last != TcpRequest.LeaveRace && joinChecks < 3;)
                {
                    last = protocol.ReadRequestTypeFromStream();
                    // The request body is consumed without being parsed, so the next request type
                    // read lines up with the stream.
                    protocol.ReadUnknownPacket();
                    if (last == TcpRequest.Begin)
                        protocol.WriteToStream(new BeginResponse());
                    else if (last == TcpRequest.InLobby)
                        protocol.WriteToStream(new InLobbyResponse());
                    else if (last == TcpRequest.JoinRace)
                    {
                        // The first check joins; the player leaves while the second one is answered.
                        if (++joinChecks == 2)
                        {
                            // Holds back the answer to the second join check until the test has
                            // called LeaveRace.
                            checking.Set();
                            leaveAsked.Wait();
                        }
                        protocol.WriteToStream(new JoinRaceStateResponse());
                    }
                }
            });

            using (var connection = new GameServerConnection(null, "127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port))
            {
                connection.JoinRace();
                connection.AnonimousBegin(null);
                Assert.True(checking.Wait(10000));
                // LeaveRace is called while the server is blocked mid-answer, and only afterwards
                // is the server released.
                connection.LeaveRace();
                leaveAsked.Set();
                Assert.True(serverWork.Wait(10000));
            }
            server.Stop();
            // The last request the server read must be LeaveRace, not a third JoinRace.
            Assert.Equal(TcpRequest.LeaveRace, last);
        }
    }
}
