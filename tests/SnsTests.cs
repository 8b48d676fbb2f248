using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SnsStandIn;
using TelvaRa;
using Xunit;

namespace Taldemex.Tests
{
    // J11-J18: the social-network client (TelvaRa) through GALRALIO_SNS_Mgr against the SNS stand-in.
    // One collection: GALRALIO_SNS_Host.BaseURL is static.
    [Collection("SNS")]
    public class SnsTests : IDisposable
    {
        private readonly SnsServer _server;
        private readonly string _base;

        public SnsTests()
        {
            int port = FreePort();
            _base = "http://127.0.0.1:" + port;
            _server = new SnsServer(new[] { "--port", port.ToString(), "--user", "alice:secret:Alice Liddell",
                "--user", "bob:hunter2:Bob Builder", "--user", "carol:pw:", "--photo", "501:beach.jpg" });
            _server.Start();
            GALRALIO_SNS_Host.BaseURL = _base;
        }

        public void Dispose()
        {
            _server.Stop();
            GALRALIO_SNS_Host.BaseURL = string.Empty;
        }

        [Fact]
        public void J11_LoginOnFacebookAndTwitterGivesSessionAndRealName()
        {
            for (int type = 0; type <= 1; type++)
            {
                GALRALIO_SNS_Mgr mgr = new GALRALIO_SNS_Mgr();
                string[] login = Login(mgr, "alice", "secret", type);

                Assert.Equal("success", mgr.GALRALIO_SNS_Mgr_Login_Result());
                Assert.NotEmpty(login[0]);
                Assert.NotEmpty(login[1]);
                Assert.Equal("100001", login[2]);
                Assert.Equal("Alice Liddell", login[3]);
            }
        }

        [Fact]
        public void J12_LikeCountsInTheFeedAndUnlikeTakesItBack()
        {
            GALRALIO_SNS_Mgr alice = new GALRALIO_SNS_Mgr(), bob = new GALRALIO_SNS_Mgr();
            string[] a = Login(alice, "alice", "secret", 0), b = Login(bob, "bob", "hunter2", 0);
            Call(alice, () => alice.GALRALIO_SNS_Mgr_Post("alice", "secret", a[2], 0, "like me", a[0], a[1]), alice.GALRALIO_SNS_Mgr_Post_Result);
            string id = Feed(bob, b, 0)[0][0];

            Assert.Equal("success", bob.GALRALIO_SNS_Mgr_PostLike("bob", "hunter2", "true", id, b[0], b[1]));
            Assert.True(Until(() => Feed(bob, b, 0)[5][0] == "1"));
            Assert.Equal("success", bob.GALRALIO_SNS_Mgr_PostLike("bob", "hunter2", "false", id, b[0], b[1]));
            Assert.True(Until(() => Feed(bob, b, 0)[5][0] == "0"));
        }

        [Fact]
        public void J13_TwitterListShowsEveryonesTweetsNewestFirst()
        {
            GALRALIO_SNS_Mgr alice = new GALRALIO_SNS_Mgr(), bob = new GALRALIO_SNS_Mgr();
            string[] a = Login(alice, "alice", "secret", 1), b = Login(bob, "bob", "hunter2", 1);
            Call(alice, () => alice.GALRALIO_SNS_Mgr_Post("alice", "secret", a[2], 1, "tweet one", a[0], a[1]), alice.GALRALIO_SNS_Mgr_Post_Result);
            Call(bob, () => bob.GALRALIO_SNS_Mgr_Post("bob", "hunter2", b[2], 1, "tweet two", b[0], b[1]), bob.GALRALIO_SNS_Mgr_Post_Result);

            string[][] list = Feed(alice, a, 1);

            Assert.Equal(new[] { "tweet two", "tweet one" }, list[3]);
            Assert.Equal(new[] { "Bob Builder", "Alice Liddell" }, list[1]);
            Assert.Equal(new[] { "bob", "alice" }, list[5]);
            Assert.True(long.Parse(list[4][0]) > 0);
            Assert.Null(alice.GALRALIO_SNS_Mgr_FBGetList());
        }

        [Fact]
        public void J14_PostShowsInTheFacebookFeed()
        {
            GALRALIO_SNS_Mgr mgr = new GALRALIO_SNS_Mgr();
            string[] login = Login(mgr, "alice", "secret", 0);

            Assert.Equal("success", Call(mgr, () => mgr.GALRALIO_SNS_Mgr_Post("alice", "secret", login[2], 0, "fish & chips? 100%", login[0], login[1]), mgr.GALRALIO_SNS_Mgr_Post_Result));
            string[][] feed = Feed(mgr, login, 0);

            Assert.Equal(new[] { "fish & chips? 100%" }, feed[3]);
            Assert.Equal(new[] { "Alice Liddell" }, feed[1]);
            Assert.Equal(_base + "/img/100001.jpg", feed[2][0]);
            Assert.Equal("0", feed[5][0]);

            // a user without a name, a text with quotes and a backslash: each value whole, an empty one empty
            string[] carol = Login(mgr, "carol", "pw", 0);
            Assert.Equal("", carol[3]);
            Call(mgr, () => mgr.GALRALIO_SNS_Mgr_Post("carol", "pw", carol[2], 0, "say \"hi\" \\o/", carol[0], carol[1]), mgr.GALRALIO_SNS_Mgr_Post_Result);
            feed = Feed(mgr, carol, 0);
            Assert.Equal("say \"hi\" \\o/", feed[3][0]);
            Assert.Equal("", feed[1][0]);
            Assert.Equal(_base + "/img/100003.jpg", feed[2][0]);
        }

        [Fact]
        public void J15_CommentsOnAPostReadBackAndAReplyIsATweet()
        {
            GALRALIO_SNS_Mgr alice = new GALRALIO_SNS_Mgr(), bob = new GALRALIO_SNS_Mgr();
            string[] a = Login(alice, "alice", "secret", 0), b = Login(bob, "bob", "hunter2", 0);
            Call(alice, () => alice.GALRALIO_SNS_Mgr_Post("alice", "secret", a[2], 0, "a post", a[0], a[1]), alice.GALRALIO_SNS_Mgr_Post_Result);
            string post = Feed(bob, b, 0)[0][0];

            Assert.Equal("success", Call(bob, () => bob.GALRALIO_SNS_Mgr_PostCmt("bob", "hunter2", 0, post, "nice post", "", b[0], b[1]), bob.GALRALIO_SNS_Mgr_PostCmt_Result));
            Assert.Equal("success", Call(alice, () => alice.GALRALIO_SNS_Mgr_GetCmt("alice", "secret", 0, post, 1, a[0], a[1]), alice.GALRALIO_SNS_Mgr_GetCmt_Result));
            Assert.Equal(new[] { "Bob Builder" }, alice.GALRALIO_SNS_Mgr_GetCmt()[1]);
            Assert.Equal(new[] { "nice post" }, alice.GALRALIO_SNS_Mgr_GetCmt()[2]);

            a = Login(alice, "alice", "secret", 1);
            b = Login(bob, "bob", "hunter2", 1);
            Call(alice, () => alice.GALRALIO_SNS_Mgr_Post("alice", "secret", a[2], 1, "a tweet", a[0], a[1]), alice.GALRALIO_SNS_Mgr_Post_Result);
            string tweet = Feed(bob, b, 1)[0][0];
            Assert.Equal("success", Call(bob, () => bob.GALRALIO_SNS_Mgr_PostCmt("bob", "hunter2", 1, tweet, "nice tweet", "Alice Liddell", b[0], b[1]), bob.GALRALIO_SNS_Mgr_PostCmt_Result));
            Assert.Equal(new[] { "@Alice Liddell nice tweet", "a tweet" }, Feed(alice, a, 1)[3]);
        }

        [Fact]
        public void J16_PhotoBigUrlAndItsComments()
        {
            GALRALIO_SNS_Mgr mgr = new GALRALIO_SNS_Mgr();
            string[] login = Login(mgr, "bob", "hunter2", 0);

            Assert.Equal("success", Call(mgr, () => mgr.GALRALIO_SNS_Mgr_GetPhoto("bob", "hunter2", "501", login[0], login[1]), mgr.GALRALIO_SNS_Mgr_GetBigPhoto_Result));
            Assert.Equal(new[] { _base + "/photos/big/beach.jpg" }, mgr.GALRALIO_SNS_Mgr_FBGetPhotoBigURL());
            Assert.Equal("success", Call(mgr, () => mgr.GALRALIO_SNS_Mgr_PostPhotoCmt("bob", "hunter2", "501", "lovely beach", login[0], login[1]), mgr.GALRALIO_SNS_Mgr_PostPhotoCmt_Result));
            Assert.Equal("success", Call(mgr, () => mgr.GALRALIO_SNS_Mgr_GetPhotoCmt("bob", "hunter2", "501", 1, login[0], login[1]), mgr.GALRALIO_SNS_Mgr_GetPhotoCmt_Result));
            Assert.Equal(new[] { "Bob Builder" }, mgr.GALRALIO_SNS_Mgr_FBGetPhotoCmt()[1]);
            Assert.Equal(new[] { "lovely beach" }, mgr.GALRALIO_SNS_Mgr_FBGetPhotoCmt()[2]);
        }

        [Fact]
        public void J17_TweetsByIdAreTheSessionUsersOwn()
        {
            GALRALIO_SNS_Mgr alice = new GALRALIO_SNS_Mgr(), bob = new GALRALIO_SNS_Mgr();
            string[] a = Login(alice, "alice", "secret", 1), b = Login(bob, "bob", "hunter2", 1);
            Call(alice, () => alice.GALRALIO_SNS_Mgr_Post("alice", "secret", a[2], 1, "my \"own\"", a[0], a[1]), alice.GALRALIO_SNS_Mgr_Post_Result);
            Call(bob, () => bob.GALRALIO_SNS_Mgr_Post("bob", "hunter2", b[2], 1, "not mine", b[0], b[1]), bob.GALRALIO_SNS_Mgr_Post_Result);

            GALRALIO_SNS_Data data = new GALRALIO_SNS_Data();
            data.RandomVal = "1234000000";
            data.PageNum = 1;
            data.SessionKey = a[0];
            data.SessionID = a[1];
            data.Time_Stamp = "1";
            new GALRALIO_SNS_GetListbyID(data).GALRALIO_SNS_TW_GetListbyID();

            Assert.Equal("success", Poll(() => data.GetListbyIDResult));
            Assert.Equal(new[] { "my \"own\"" }, data.TWGetList[3]);
            Assert.Equal(new[] { "alice" }, data.TWGetList[5]);
            Assert.True(long.Parse(data.TWGetList[4][0]) > 0);

            data.SessionKey += "0";
            data.GetListbyIDResult = "";
            new GALRALIO_SNS_GetListbyID(data).GALRALIO_SNS_TW_GetListbyID();
            Assert.Equal("GetListError", Poll(() => data.GetListbyIDResult));
        }

        [Fact]
        public void J18_InitialClearsTheDataAndCancelDropsThePendingAnswer()
        {
            GALRALIO_SNS_Mgr mgr = new GALRALIO_SNS_Mgr();
            Feed(mgr, Login(mgr, "alice", "secret", 0), 0);

            Assert.Equal("success", mgr.GALRALIO_SNS_Mgr_Initial());
            Assert.Equal("", mgr.GALRALIO_SNS_Mgr_Profile_Result());
            Assert.Equal("", mgr.GALRALIO_SNS_Mgr_GetList_Result());
            Assert.Null(mgr.GALRALIO_SNS_Mgr_FBGetList());

            // a gateway that answers only once the app has cancelled
            TcpListener gate = new TcpListener(IPAddress.Loopback, 0);
            gate.Start();
            GALRALIO_SNS_Host.BaseURL = "http://127.0.0.1:" + ((IPEndPoint)gate.LocalEndpoint).Port;
            Assert.Equal("success", mgr.GALRALIO_SNS_Mgr_GetList("alice", "secret", 0, 1, "1", "S1"));
            var accept = gate.AcceptTcpClientAsync();
            Assert.True(accept.Wait(20000));
            using (TcpClient client = accept.Result)
            {
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = 20000;
                string head = "";
                while (!head.Contains("\r\n\r\n"))
                {
                    byte[] buffer = new byte[1024];
                    head += Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                }
                Assert.Equal("success", mgr.GALRALIO_SNS_Mgr_Cancel());
                byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 16\r\nConnection: close\r\n\r\n{\"status\": \"OK\"}");
                stream.Write(reply, 0, reply.Length);

                Assert.Equal("cancel", Poll(mgr.GALRALIO_SNS_Mgr_GetList_Result));
            }
            gate.Stop();
            Assert.Null(mgr.GALRALIO_SNS_Mgr_FBGetList());
        }

        [Fact]
        public void EmptyOrUnknownArgumentsGiveFailAndSendNothing()
        {
            GALRALIO_SNS_Mgr mgr = new GALRALIO_SNS_Mgr();

            Assert.Equal("fail", mgr.GALRALIO_SNS_Mgr_Login("", "secret", 0));
            Assert.Equal("fail", mgr.GALRALIO_SNS_Mgr_Login("alice", "secret", 3));
            Assert.Equal("fail", mgr.GALRALIO_SNS_Mgr_Post("alice", "secret", "100001", 0, "", "k", "s"));
            Assert.Equal("fail", mgr.GALRALIO_SNS_Mgr_GetList("alice", "secret", 0, 0, "k", "s"));
            Assert.Equal("fail", mgr.GALRALIO_SNS_Mgr_PostLike("alice", "secret", "true", "", "k", "s"));
            Assert.Equal("fail", mgr.GALRALIO_SNS_Mgr_PostCmt("alice", "secret", 1, "7", "hi", "", "k", "s"));
            Assert.Equal("fail", mgr.GALRALIO_SNS_Mgr_GetCmt("alice", "secret", 0, "7", 1, "", "s"));
            Assert.Equal("fail", mgr.GALRALIO_SNS_Mgr_GetPhoto("alice", "secret", "", "k", "s"));
            Assert.Equal("fail", mgr.GALRALIO_SNS_Mgr_GetPhotoCmt("alice", "secret", "501", 1, "k", ""));
            Assert.Equal("fail", mgr.GALRALIO_SNS_Mgr_PostPhotoCmt("", "secret", "501", "hi", "k", "s"));
            Assert.Equal("", mgr.GALRALIO_SNS_Mgr_Login_Result());
            Assert.Equal("", mgr.GALRALIO_SNS_Mgr_PostCmt_Result());
        }

        [Fact]
        public void LoginFailuresReachTheApp()
        {
            GALRALIO_SNS_Mgr mgr = new GALRALIO_SNS_Mgr();

            // wrong password: the server's message
            Assert.Equal("wrong password for alice", Call(mgr, () => mgr.GALRALIO_SNS_Mgr_Login("alice", "guess", 0), mgr.GALRALIO_SNS_Mgr_Profile_Result));
            Assert.Equal("wrong password for alice", mgr.GALRALIO_SNS_Mgr_Login_Result());
            Assert.Null(mgr.GALRALIO_SNS_Mgr_Login());

            // nobody listening
            GALRALIO_SNS_Host.BaseURL = "http://127.0.0.1:" + FreePort();
            Assert.Equal("Connection Error", Call(mgr, () => mgr.GALRALIO_SNS_Mgr_Login("alice", "secret", 1), mgr.GALRALIO_SNS_Mgr_Profile_Result));
        }

        [Fact]
        public void AnswerWithoutOkStatusGivesTheCallsError()
        {
            GALRALIO_SNS_Mgr mgr = new GALRALIO_SNS_Mgr();
            string[] login = Login(mgr, "alice", "secret", 0);

            Assert.Equal("GetListError", Call(mgr, () => mgr.GALRALIO_SNS_Mgr_GetList("alice", "secret", 0, 1, login[0] + "0", login[1]), mgr.GALRALIO_SNS_Mgr_GetList_Result));
            Assert.Null(mgr.GALRALIO_SNS_Mgr_FBGetList());
        }

        internal static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // polls a result getter until the answer lands (20 s at most)
        private static string Poll(Func<string> result)
        {
            Until(() => !string.IsNullOrEmpty(result()));
            return result();
        }

        private static bool Until(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > 20) return false;
                Thread.Sleep(10);
            }
            return true;
        }

        // as the app does: clear the last call's data, start the call, poll its result
        private static string Call(GALRALIO_SNS_Mgr mgr, Func<string> call, Func<string> result)
        {
            mgr.GALRALIO_SNS_Mgr_Initial();
            Assert.Equal("success", call());
            return Poll(result);
        }

        private static string[] Login(GALRALIO_SNS_Mgr mgr, string user, string pw, int type)
        {
            Assert.Equal("success", Call(mgr, () => mgr.GALRALIO_SNS_Mgr_Login(user, pw, type), mgr.GALRALIO_SNS_Mgr_Profile_Result));
            return mgr.GALRALIO_SNS_Mgr_Login();
        }

        private static string[][] Feed(GALRALIO_SNS_Mgr mgr, string[] login, int type)
        {
            Assert.Equal("success", Call(mgr, () => mgr.GALRALIO_SNS_Mgr_GetList("x", "y", type, 1, login[0], login[1]), mgr.GALRALIO_SNS_Mgr_GetList_Result));
            return type == 0 ? mgr.GALRALIO_SNS_Mgr_FBGetList() : mgr.GALRALIO_SNS_Mgr_TWGetList();
        }
    }
}
