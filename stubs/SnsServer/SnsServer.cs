// Stand-in for the SNS gateway the TelvaRa library calls: activate, authenticate, AuthLogin,
// GetProfile, the Facebook feed, tweets, comments, likes and photos. HTTP on 127.0.0.1 at the given port;
// users and photos come from the command line, everything else is kept in memory.
// Replies are flat JSON the library's parsers read: values quoted (" and \ escaped), nTime and nLikeCount unquoted, "status" first.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace SnsStandIn
{
    /// <summary>
    /// Serves one request at a time on a single background thread, so the maps below are only
    /// touched from that thread. A client calls activate for an instance id and token, trades them
    /// at authenticate for a session id, and then logs in on fb or tw with that session. Every
    /// later call must carry both sid and the nSessionKey from that login, on the same network's
    /// path.
    /// </summary>
    public class SnsServer
    {
        /// <summary>
        /// Posts, tweets and comments all use this class; comments get no Net, and Likers is a set,
        /// so a user who likes an item twice still counts once.
        /// </summary>
        class User { public string Id, Name, Password, RealName; }
        class Session { public string Token, Key, Net; public User User; }
        class Item { public string Id, Net, Text; public User User; public long Time; public HashSet<string> Likers = new HashSet<string>(); }

        readonly Dictionary<string, string> _instances = new Dictionary<string, string>();   // instance id -> token
        readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();  // session id -> session
        readonly List<User> _users = new List<User>();
        readonly Dictionary<string, string> _photos = new Dictionary<string, string>();      // photo id -> file
        readonly List<Item> _items = new List<Item>();                                       // feed and tweets
        /// <summary>
        /// Photo keys carry the "photo:" prefix, so a photo whose id equals an item id still gets
        /// its own comment list.
        /// </summary>
        readonly Dictionary<string, List<Item>> _comments = new Dictionary<string, List<Item>>(); // feed/tweet id or "photo:" id
        readonly Random _random = new Random();
        readonly HttpListener _listener = new HttpListener();
        readonly string _base;
        /// <summary>
        /// One counter for instance ids, session id suffixes, items and comments, so no two of
        /// these ever share a number.
        /// </summary>
        int _next = 1;

        // args: --port N, --user name:password[:Real Name] (repeatable), --photo id:file (repeatable)
        public SnsServer(string[] args)
        {
            int port = 0;
            // Options are read in pairs, and a trailing option with no value is ignored.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                // Splitting into at most three parts lets a real name hold colons: "ann:pw:Ann
                // Lee:x" gives name ann, password pw and real name "Ann Lee:x".
                string[] v = args[i + 1].Split(':', 3);
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--user") _users.Add(new User { Id = (100001 + _users.Count).ToString(), Name = v[0], Password = v[1], RealName = v.Length > 2 ? v[2] : v[0] });
                else if (args[i] == "--photo") _photos[v[0]] = v[1];
                else throw new ArgumentException("unknown option " + args[i]);
            }
            // A port of 0 means --port was never given.
            if (port == 0) throw new ArgumentException("--port is required");
            _base = "http://127.0.0.1:" + port;
            // The prefix ends in a slash, so the listener takes every path under the base address.
            _listener.Prefixes.Add(_base + "/");
        }

        public static int Main(string[] args)
        {
            SnsServer server = new SnsServer(args);
            server.Start();
            Console.WriteLine("SNS stand-in listening on " + server._base + "/ with " + server._users.Count + " users, " + server._photos.Count + " photos");
            // The serving thread is a background thread, so Main must block forever to keep the
            // process alive.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            // Closing the listener makes the pending GetContext throw, which ends the Serve loop.
            _listener.Close();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }   // stopped
                string reply;
                // Any exception from Answer, such as an unknown id or a page number that is not a
                // number, becomes a FAIL reply, so the HTTP status itself is never an error.
                try { reply = Answer(context.Request.Url.AbsolutePath, context.Request.QueryString); }
                catch (Exception e) { reply = Fail(e.Message); }
                byte[] body = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        string Answer(string path, NameValueCollection q)
        {
            switch (path)
            {
                case "/isa/activate":
                    // Next's upper bound is exclusive, so tokens run from 100000 to 999998.
                    string instance = (_next++).ToString(), token = _random.Next(100000, 999999).ToString();
                    _instances[instance] = token;
                    return Ok("instance_id", instance, "instance_token", token);
                case "/isa/authenticate":
                    string known;
                    if (q["instance_id"] == null || !_instances.TryGetValue(q["instance_id"], out known) || known != q["instance_token"])
                        return Fail("unknown instance");
                    string sid = "S" + _random.Next(100000, 999999) + (_next++);
                    // The new session has no user or key yet, so LoggedIn rejects it until an
                    // AuthLogin succeeds.
                    _sessions[sid] = new Session { Token = known };
                    return Ok("session_id", sid, "server_timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
                case "/isa/fb/AuthLogin":
                case "/isa/tw/AuthLogin":
                    Session session;
                    if (q["sid"] == null || !_sessions.TryGetValue(q["sid"], out session)) return Fail("unknown session");
                    User user = _users.FirstOrDefault(u => u.Name == q["sLoginId"]);
                    if (user == null) return Fail("unknown user " + q["sLoginId"]);
                    if (user.Password != q["sLoginPw"]) return Fail("wrong password for " + user.Name);
                    session.User = user;
                    // For "/isa/tw/AuthLogin", Substring(5, 2) gives "tw".
                    session.Net = path.Substring(5, 2);   // a session is on the network it logged in to
                    // Each login draws a new key, so logging in again on the same session makes
                    // the previous key stop working.
                    session.Key = _random.Next(10000000, 99999999).ToString();
                    return Ok("nSessionKey", session.Key, "sUserId", user.Id);
            }

            // Everything past this point needs a logged-in session on the path's network.
            User me = LoggedIn(path, q);
            if (me == null) return Fail("invalid session key");
            switch (path)
            {
                case "/isa/fb/GetProfile":
                case "/isa/tw/GetProfile":
                    // An unknown sOwnerId throws in UserById and comes back as a FAIL reply.
                    return Ok("sRealName", UserById(q["sOwnerId"]).RealName);
                case "/isa/fb/PostFeed":
                    return Post("fb", me, q["sOwnerId"], q["sFeed"]);
                case "/isa/tw/PostTweet":
                    return Post("tw", me, q["sOwnerId"], q["sTweet"]);
                case "/isa/fb/GetLiveFeed":
                    return Page(q, _items.Where(i => i.Net == "fb"), i => Fields(
                        "sFeedId", i.Id, "sRealName", i.User.RealName, "sImg", Img(i.User), "nTime", i.Time.ToString(),
                        "nLikeCount", i.Likers.Count.ToString(), "sFeed", i.Text));
                case "/isa/tw/GetTweetAll":
                case "/isa/tw/GetTweetAllById":
                    // EndsWith("All") is true for GetTweetAll but false for GetTweetAllById, so
                    // the ById call returns only the caller's own tweets and ignores any owner
                    // parameter.
                    return Page(q, _items.Where(i => i.Net == "tw" && (path.EndsWith("All") || i.User == me)), i => Fields(
                        "sTweetId", i.Id, "sNickName", i.User.Name, "sRealName", i.User.RealName, "sImg", Img(i.User),
                        "nTime", i.Time.ToString(), "sTweet", i.Text));
                case "/isa/fb/PostLikeMark":
                    Item liked = ItemById(q["sFeedId"]);
                    // Only "true" or "1" marks a like; any other value, including a missing one,
                    // removes it. Both directions can be repeated without changing the count
                    // further.
                    if (q["bMark"] == "true" || q["bMark"] == "1") liked.Likers.Add(me.Id); else liked.Likers.Remove(me.Id);
                    return Ok("sFeedId", liked.Id, "nLikeCount", liked.Likers.Count.ToString(), "sUserId", me.Id);
                case "/isa/fb/PostComment":
                    return Comment(ItemById(q["sFeedId"]).Id, me, q["sComment"]);
                case "/isa/tw/PostReply":   // a reply is a tweet of its own
                    // ItemById throws for an unknown id, and the check rejects fb items; the reply
                    // is then posted as a new tweet of the caller's own, with nothing linking it
                    // to the original.
                    if (ItemById(q["sTweetId"]).Net != "tw") return Fail("not a tweet " + q["sTweetId"]);
                    return Post("tw", me, me.Id, q["sTweet"]);
                case "/isa/fb/GetComment":
                    return Comments(q, ItemById(q["sFeedId"]).Id);
                case "/isa/fb/GetPhoto":
                    // PhotoId checks the id on both calls, so an unknown photo fails before the
                    // file name is looked up.
                    return Ok("sPhotoId", PhotoId(q), "sBigUrl", _base + "/photos/big/" + _photos[PhotoId(q)]);
                case "/isa/fb/PostPhotoComment":
                    return Comment("photo:" + PhotoId(q), me, q["sComment"]);
                case "/isa/fb/GetPhotoComment":
                    return Comments(q, "photo:" + PhotoId(q));
            }
            return Fail("no such call " + path);
        }

        User LoggedIn(string path, NameValueCollection q)
        {
            Session s;
            // A null Key means the session authenticated but never logged in. The prefix check
            // confines a session to the network it logged in on: with Net "fb",
            // "/isa/tw/GetProfile" gets null.
            if (q["sid"] == null || !_sessions.TryGetValue(q["sid"], out s) || s.Key == null || s.Key != q["nSessionKey"]
                || !path.StartsWith("/isa/" + s.Net + "/")) return null;
            return s.User;
        }

        User UserById(string id)
        {
            User u = _users.FirstOrDefault(x => x.Id == id);
            if (u == null) throw new ArgumentException("unknown user id " + id);
            return u;
        }

        Item ItemById(string id)
        {
            Item i = _items.FirstOrDefault(x => x.Id == id);
            if (i == null) throw new ArgumentException("unknown feed " + id);
            return i;
        }

        string PhotoId(NameValueCollection q)
        {
            if (q["sPhotoId"] == null || !_photos.ContainsKey(q["sPhotoId"])) throw new ArgumentException("unknown photo " + q["sPhotoId"]);
            return q["sPhotoId"];
        }

        string Img(User u) { return _base + "/img/" + u.Id + ".jpg"; }

        static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

        string Post(string net, User me, string owner, string text)
        {
            // Only the logged-in user may post, so sOwnerId must equal that user's own id.
            if (owner != me.Id) return Fail("cannot post as " + owner);
            if (string.IsNullOrEmpty(text)) return Fail("empty post");
            // Time is in Unix seconds, the same scale that authenticate returns as
            // server_timestamp.
            Item item = new Item { Id = (_next++).ToString(), Net = net, User = me, Text = text, Time = Now() };
            _items.Add(item);
            return Ok(net == "fb" ? "sFeedId" : "sTweetId", item.Id);
        }

        string Comment(string on, User me, string text)
        {
            if (string.IsNullOrEmpty(text)) return Fail("empty comment");
            // The list is created on the first comment; items with no comments have no entry at
            // all.
            if (!_comments.ContainsKey(on)) _comments[on] = new List<Item>();
            Item c = new Item { Id = (_next++).ToString(), User = me, Text = text, Time = Now() };
            _comments[on].Add(c);
            return Ok("sCommentId", c.Id);
        }

        string Comments(NameValueCollection q, string on)
        {
            List<Item> list;
            _comments.TryGetValue(on, out list);
            // With no entry, Comments returns an empty page rather than failing.
            return Page(q, list ?? new List<Item>(), c => Fields(
                "sCommentId", c.Id, "sRealName", c.User.RealName, "nTime", c.Time.ToString(), "sComment", c.Text));
        }

        // newest first, nPageSize a page, nPageNum from 1
        static string Page(NameValueCollection q, IEnumerable<Item> items, Func<Item, string> fields)
        {
            // Page numbers below 1 count as 1. With 25 items, size 10 and page 3, Reverse puts the
            // newest first, Skip(20) passes two pages, and Take(10) yields the 5 oldest.
            int num = Math.Max(1, int.Parse(q["nPageNum"] ?? "1")), size = int.Parse(q["nPageSize"] ?? "20");
            IEnumerable<string> page = items.Reverse().Skip((num - 1) * size).Take(size).Select(i => "{" + fields(i) + "}");
            return "{\"status\": \"OK\", \"data\": [" + string.Join(", ", page) + "]}";
        }

        /// <summary>
        /// status is placed first in every OK reply, before the caller's pairs.
        /// </summary>
        static string Ok(params string[] kv) { return "{" + Fields(new[] { "status", "OK" }.Concat(kv).ToArray()) + "}"; }

        static string Fail(string message) { return "{" + Fields("status", "FAIL", "message", message) + "}"; }

        // "key": "value" pairs; nTime and nLikeCount are numbers, written unquoted and never last
        static string Fields(params string[] kv)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < kv.Length; i += 2)
            {
                if (i > 0) sb.Append(", ");
                bool number = kv[i] == "nTime" || kv[i] == "nLikeCount";
                // Backslashes are escaped before quotes; done the other way round, the backslash
                // added before a quote would itself be doubled, turning a"b into a\\"b instead of
                // a\"b.
                sb.Append('"').Append(kv[i]).Append("\": ").Append(number ? kv[i + 1] : "\"" + kv[i + 1].Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
            }
            return sb.ToString();
        }
    }
}
