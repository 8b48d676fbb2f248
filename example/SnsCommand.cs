/*
 * Runs one SNS job from the command line. It points GALRALIO_SNS_Host at the given base URL, logs
 * in through GALRALIO_SNS_Mgr, then starts the chosen call and waits on that call's result getter.
 * The login's session key and id go into every later call, so the login must finish before
 * anything else starts. Show polls a getter until it holds a value, the start returned "fail", or
 * 20 s pass. Its return value sets the exit code: 0 on "success", 1 on any other answer or a
 * failed login, 2 on bad usage. Rows then prints the column arrays the manager filled.
 */
using System;
using System.Diagnostics;
using System.Threading;
using TelvaRa;

namespace Example
{
    /// <summary>
    /// sns: plays the calling app of the social-network client (TelvaRa, J11-J18). Every subcommand logs in
    /// first, then starts its call and polls the result getters until the answer lands.
    /// </summary>
    public static class SnsCommand
    {
        public static int Run(string[] args)
        {
            // Five arguments are the minimum: "sns", the base URL, the job, the user and the
            // password. A job's own arguments start at index 5, or at 6 when "fb" or "tw" sits
            // there.
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: example sns <base-url> <login|post|list|like|comment|comments|photo|photocomments|postphotocomment|tweets> <user> <password> ...");
                return 2;
            }
            GALRALIO_SNS_Host.BaseURL = args[1];
            string cmd = args[2], user = args[3], pw = args[4];
            // type is 1 when the argument at index 5 is "tw" or the job is tweets, and 0
            // otherwise, following GALRALIO_SNS_Type's values.
            int type = (Arg(args, 5, "") == "tw" || cmd == "tweets") ? 1 : 0;
            // For example, "sns URL list u p tw 2" gives type 1 and at 6, so the page is "2". "sns
            // URL list u p 2" gives type 0 and at 5, so the page is the same "2".
            int at = (Arg(args, 5, "") == "tw" || Arg(args, 5, "") == "fb") ? 6 : 5;   // first argument after fb|tw

            GALRALIO_SNS_Mgr mgr = new GALRALIO_SNS_Mgr();
            // Login is started and awaited like any other job, and its answer lands in the profile
            // result getter, so that is the getter polled here.
            if (Show("login", mgr.GALRALIO_SNS_Mgr_Login(user, pw, type), mgr.GALRALIO_SNS_Mgr_Profile_Result) != "success")
            {
                return 1;
            }
            // The parameterless overload returns the stored login answer. This code reads its
            // entries 0 to 3: key, id, user id and real name.
            string[] login = mgr.GALRALIO_SNS_Mgr_Login();
            Console.WriteLine("  session key " + login[0] + ", session id " + login[1] + ", user id " + login[2] + ", real name " + login[3]);
            string key = login[0], sid = login[1];
            string result;

            switch (cmd)
            {
                case "login":
                    return 0;
                case "post":
                    result = Show("post", mgr.GALRALIO_SNS_Mgr_Post(user, pw, login[2], type, Arg(args, at, ""), key, sid), mgr.GALRALIO_SNS_Mgr_Post_Result);
                    break;
                case "list":
                    // The page defaults to "1". int.Parse throws on a non-numeric argument, which
                    // ends the run with an exception rather than an exit code.
                    result = Show("list", mgr.GALRALIO_SNS_Mgr_GetList(user, pw, type, int.Parse(Arg(args, at, "1")), key, sid), mgr.GALRALIO_SNS_Mgr_GetList_Result);
                    Rows(type == 1 ? mgr.GALRALIO_SNS_Mgr_TWGetList() : mgr.GALRALIO_SNS_Mgr_FBGetList());
                    break;
                case "like":
                    // no result getter for likes: the list's like count shows it
                    Console.WriteLine("like: " + mgr.GALRALIO_SNS_Mgr_PostLike(user, pw, Arg(args, at + 1, "true"), Arg(args, at, ""), key, sid));
                    // The list is reread with type 0 and page 1 whatever fb|tw argument was given,
                    // and the fb list is printed, so the like count of the first page can be
                    // checked.
                    result = Show("list", mgr.GALRALIO_SNS_Mgr_GetList(user, pw, 0, 1, key, sid), mgr.GALRALIO_SNS_Mgr_GetList_Result);
                    Rows(mgr.GALRALIO_SNS_Mgr_FBGetList());
                    break;
                case "comment":
                    result = Show("comment", mgr.GALRALIO_SNS_Mgr_PostCmt(user, pw, type, Arg(args, at, ""), Arg(args, at + 1, ""), Arg(args, at + 2, ""), key, sid), mgr.GALRALIO_SNS_Mgr_PostCmt_Result);
                    break;
                case "comments":
                    // The feed id is taken from at and the page from at + 1, with the page
                    // defaulting to 1. The type is always 0 here.
                    result = Show("comments", mgr.GALRALIO_SNS_Mgr_GetCmt(user, pw, 0, Arg(args, at, ""), int.Parse(Arg(args, at + 1, "1")), key, sid), mgr.GALRALIO_SNS_Mgr_GetCmt_Result);
                    Rows(mgr.GALRALIO_SNS_Mgr_GetCmt());
                    break;
                case "photo":
                    result = Show("photo", mgr.GALRALIO_SNS_Mgr_GetPhoto(user, pw, Arg(args, at, ""), key, sid), mgr.GALRALIO_SNS_Mgr_GetBigPhoto_Result);
                    // The big-URL getter is a single array, so it is wrapped as one column, and
                    // Rows prints one URL per line.
                    Rows(new string[][] { mgr.GALRALIO_SNS_Mgr_FBGetPhotoBigURL() });
                    break;
                case "photocomments":
                    result = Show("photocomments", mgr.GALRALIO_SNS_Mgr_GetPhotoCmt(user, pw, Arg(args, at, ""), int.Parse(Arg(args, at + 1, "1")), key, sid), mgr.GALRALIO_SNS_Mgr_GetPhotoCmt_Result);
                    Rows(mgr.GALRALIO_SNS_Mgr_FBGetPhotoCmt());
                    break;
                case "postphotocomment":
                    result = Show("postphotocomment", mgr.GALRALIO_SNS_Mgr_PostPhotoCmt(user, pw, Arg(args, at, ""), Arg(args, at + 1, ""), key, sid), mgr.GALRALIO_SNS_Mgr_PostPhotoCmt_Result);
                    break;
                case "tweets":
                    // the app drives GetListbyID itself, with its own data
                    GALRALIO_SNS_Data data = new GALRALIO_SNS_Data();
                    // Unlike the other jobs, this request reads its own GALRALIO_SNS_Data rather
                    // than the manager's. Every value its URL needs is set here: random value,
                    // page, session key and id, and a timestamp in Unix seconds.
                    data.RandomVal = "1234000000";
                    data.PageNum = int.Parse(Arg(args, at, "1"));
                    data.SessionKey = key;
                    data.SessionID = sid;
                    data.Time_Stamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                    new GALRALIO_SNS_GetListbyID(data).GALRALIO_SNS_TW_GetListbyID();
                    // The start call's own return value is not passed on, so Show gets the fixed
                    // word "started" and polls only the data's result field.
                    result = Show("tweets", "started", delegate { return data.GetListbyIDResult; });
                    Rows(data.TWGetList);
                    break;
                default:
                    Console.Error.WriteLine("unknown sns subcommand " + cmd);
                    return 2;
            }
            return result == "success" ? 0 : 1;
        }

        private static string Arg(string[] args, int i, string dflt)
        {
            return i < args.Length ? args[i] : dflt;
        }

        // prints what the call returned at once, then what lands in its result getter (20 s at most)
        private static string Show(string name, string started, Func<string> result)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The loop stops at once when the start returned "fail", since no answer will come. A
            // getter still empty after 20 s is printed and returned as it stands, and Run counts
            // that as failure.
            while (started != "fail" && string.IsNullOrEmpty(result()) && watch.Elapsed.TotalSeconds < 20)
            {
                Thread.Sleep(20);
            }
            Console.WriteLine(name + ": " + started + " -> " + result());
            // The getter is read again here rather than kept from the line above, so an answer
            // landing in between can make the returned value differ from the printed one.
            return result();
        }

        // the getters hold one array per field: print them row by row
        private static void Rows(string[][] columns)
        {
            // The first column sets the row count, and a null or empty first column prints
            // nothing. Shorter columns give empty cells, and TrimEnd drops the trailing
            // separators. With columns {a, b} and {x}, this prints "a | x" and then "b".
            for (int row = 0; columns != null && columns.Length > 0 && columns[0] != null && row < columns[0].Length; row++)
            {
                string line = "  ";
                foreach (string[] column in columns)
                {
                    line += (row < column.Length ? column[row] : "") + " | ";
                }
                Console.WriteLine(line.TrimEnd(' ', '|'));
            }
        }
    }
}
