using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.common.oem.api;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.oem;
using Example;
using Xunit;

namespace Taldemex.Tests
{
    // The two network systems under XMode, called as XMode calls them; their callbacks come through a Manager's message system.
    [Collection("speech")]
    public class NetworkTests : IDisposable
    {
        private readonly SpeechFixture fixture;

        public NetworkTests(SpeechFixture fixture)
        {
            this.fixture = fixture;
        }

        public void Dispose()
        {
            fixture.CloseLast();
        }

        /// <summary>Keeps each socket callback as "open", "close", "read" or "write" with its status.</summary>
        private class Callbacks : OpenSocketCallback, CloseSocketCallback, ReadSocketCallback, WriteSocketCallback
        {
            /// <summary>
            /// The list is both the lock and the monitor that Wait sleeps on.
            /// </summary>
            private readonly List<KeyValuePair<string, NetworkStatus>> events = new List<KeyValuePair<string, NetworkStatus>>();
            public object Socket;

            public void openSocketCallback(NetworkStatus status, object socket, object context) { Socket = socket; Add("open", status); }
            public void closeSocketCallback(NetworkStatus status, object socket, object context) { Add("close", status); }
            public void readSocketCallback(NetworkStatus status, object socket, byte[] buffer, int offset, int bufferLen, int bytesRead, object context) { Add("read", status); }
            public void writeSocketCallback(NetworkStatus status, object socket, byte[] buffer, int offset, int bufferLen, int bytesWritten, object context) { Add("write", status); }

            private void Add(string name, NetworkStatus status)
            {
                lock (events)
                {
                    events.Add(new KeyValuePair<string, NetworkStatus>(name, status));
                    // PulseAll wakes every waiter, whatever name it waits for; each one rechecks
                    // its own.
                    Monitor.PulseAll(events);
                }
            }

            /// <summary>
            /// Takes and removes the oldest event of that name, so each callback satisfies one
            /// Wait; fails once SpeechFixture.Timeout has passed.
            /// </summary>
            public NetworkStatus Wait(string name)
            {
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(SpeechFixture.Timeout);
                lock (events)
                {
                    int i;
                    while ((i = events.FindIndex(e => e.Key == name)) < 0)
                    {
                        TimeSpan left = deadline - DateTime.UtcNow;
                        // left is checked first because Monitor.Wait rejects a negative TimeSpan;
                        // a false result from Wait means the time ran out.
                        Assert.True(left > TimeSpan.Zero && Monitor.Wait(events, left), "no " + name + " callback");
                    }
                    NetworkStatus status = events[i].Value;
                    events.RemoveAt(i);
                    return status;
                }
            }
        }

        private MessageSystem MessageSystem()
        {
            // Socket callbacks are delivered through the connected manager's message system.
            return ((TALDEMEXManager)fixture.Connect(new AppListener(false), TALDEMEXDefines.Codec.PCM16Bit8K)).MsgSys;
        }

        [Fact]
        public void SocketWritesFromTheOffsetAndClosesOnceItsReaderHasStopped()
        {
            // Port 0 lets the system choose a free port; LocalEndpoint gives the one chosen.
            TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            NetworkComWrapperOEM network = new NetworkComWrapperOEM(MessageSystem());
            Callbacks callbacks = new Callbacks();
            network.openSocket("127.0.0.1", ((IPEndPoint)peer.LocalEndpoint).Port, callbacks, callbacks, "tests");
            Assert.Equal(NetworkStatus.NETWORK_OK, callbacks.Wait("open"));
            using (TcpClient accepted = peer.AcceptTcpClient())
            {
                // Offset 2 and length 5 of "--hello--" should send exactly "hello".
                network.socketWrite(callbacks.Socket, Encoding.ASCII.GetBytes("--hello--"), 2, 5, callbacks, null);
                Assert.Equal(NetworkStatus.NETWORK_OK, callbacks.Wait("write"));
                byte[] got = new byte[5];
                accepted.GetStream().ReadTimeout = SpeechFixture.Timeout;
                // A stream read may return fewer bytes than asked, so reads repeat until all five
                // have arrived.
                for (int n = 0; n < got.Length; n += accepted.GetStream().Read(got, n, got.Length - n)) { }
                Assert.Equal("hello", Encoding.ASCII.GetString(got));

                // the reader leaves its loop; the lock it waited on must be free again
                network.socketReadWorkerThread.stopThread();
                // The reader's thread is a private field of ThreadClass, read by reflection so it
                // can be joined.
                Thread worker = (Thread)typeof(ThreadClass).GetField("thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(network.socketReadWorkerThread);
                Assert.True(worker.Join(SpeechFixture.Timeout));
                // Running closeSocket on a task turns a blocked call into a failed assertion
                // instead of a hung test.
                Assert.True(Task.Run(() => network.closeSocket(callbacks.Socket)).Wait(SpeechFixture.Timeout), "closeSocket blocked");
                Assert.Equal(NetworkStatus.NETWORK_OK, callbacks.Wait("close"));
            }
            peer.Stop();
        }

        // Several writes leave the pipe's event set; a read that then finds the pipe empty waits for the next write.
        [Theory]
        [InlineData(typeof(NetworkComWrapperOEM.PipeStream))]
        [InlineData(typeof(NetworkHTTPOEM.PipeStream))]
        public void PipeReadOnAnEmptyPipeWaitsForTheNextWrite(Type pipeType)
        {
            // true allows a non-public parameterless constructor.
            Stream pipe = (Stream)Activator.CreateInstance(pipeType, true);
            pipe.Write(Encoding.ASCII.GetBytes("<a><b>"), 0, 6);
            byte[] buffer = new byte[3];
            Assert.Equal(3, pipe.Read(buffer, 0, 3));
            // Two reads drain the six bytes; the pipe is now empty.
            Assert.Equal(3, pipe.Read(buffer, 0, 3));

            Exception error = null;
            int read = 0;
            Thread reader = new Thread(() => { try { read = pipe.Read(buffer, 0, 3); } catch (Exception e) { error = e; } });
            reader.Start();
            // The write must come after the read has begun: wait until the reader blocks, or has
            // already returned.
            Assert.True(SpinWait.SpinUntil(() => (reader.ThreadState & (ThreadState.WaitSleepJoin | ThreadState.Stopped)) != 0, SpeechFixture.Timeout));
            pipe.Write(Encoding.ASCII.GetBytes("<c>"), 0, 3);
            Assert.True(reader.Join(SpeechFixture.Timeout));
            Assert.Null(error);
            // The blocked read returns just the three new bytes.
            Assert.Equal("<c>", Encoding.ASCII.GetString(buffer, 0, read));
        }

        [Fact]
        public void HttpReadFailsWhenThePollingGetFails()
        {
            HttpListener server = new HttpListener();
            // An HttpListener prefix needs a concrete port, unlike a TcpListener given port 0.
            int port = SnsTests.FreePort();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            // the POST of the writes is taken, the GET that polls for the answer fails
            Task.Run(() =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext request = server.GetContext();
                    request.Response.StatusCode = request.Request.HttpMethod == "POST" ? 200 : 500;
                    request.Response.Close();
                }
            });
            NetworkHTTPOEM network = new NetworkHTTPOEM(MessageSystem());
            Callbacks callbacks = new Callbacks();
            network.openSocket("127.0.0.1", port, callbacks, callbacks, "tests");
            Assert.Equal(NetworkStatus.NETWORK_OK, callbacks.Wait("open"));
            network.socketWrite(callbacks.Socket, new byte[] { 1, 2, 3 }, 0, 3, callbacks, null);
            Assert.Equal(NetworkStatus.NETWORK_OK, callbacks.Wait("write"));

            network.socketRead(callbacks.Socket, NetworkReadMode.NETWORK_READ_FULL, new byte[8], 0, 8, callbacks, null);
            Assert.Equal(NetworkStatus.NETWORK_ERROR, callbacks.Wait("read"));
            // A failed read also closes the socket; this consumes that callback.
            callbacks.Wait("close");
            server.Stop();
        }
    }
}
