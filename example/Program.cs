using System;

namespace Example
{
    /// <summary>
    /// Plays the calling app of the SDK: one subcommand per job, each printing the callbacks as they arrive.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                return Usage();
            }
            int rc;
            switch (args[0])
            {
                case "session": rc = SessionCommand.Run(args); break;
                case "recognize": case "dictate": case "record": rc = AudioInCommand.Run(args); break;
                case "speak": rc = AudioOutCommand.Run(args); break;
                case "lgcheck": rc = LgCheckCommand.Run(args); break;
                case "parse": rc = ParseCommand.Run(args); break;
                case "sns": rc = SnsCommand.Run(args); break;
                case "nmas": rc = NmasCommand.Run(args); break;
                default:
                    return Usage();
            }
            // the SDK's message thread keeps the process alive: end it here
            Environment.Exit(rc);
            return rc;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: example <subcommand> ...");
            Console.Error.WriteLine("  see README.md for the subcommands");
            return 2;
        }
    }
}
