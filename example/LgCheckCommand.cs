using System;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using LGAppCommonLibrary;
using Microsoft.Phone;

namespace Example
{
    /// <summary>J19: lgcheck [present|absent] runs the LG device check on a panel, as a page of the app would.</summary>
    public static class LgCheckCommand
    {
        private static readonly Guid OemProperty = new Guid("{E9B45C5F-236F-4553-BDD1-D675857B608A}");

        public static int Run(string[] args)
        {
            bool present = args.Length > 1 && args[1] == "present";
            Camera.CustomProperties.Clear();
            if (present)
            {
                Camera.CustomProperties[OemProperty] = 1;
            }
            Console.WriteLine("camera property " + OemProperty.ToString("B") + ": " + (present ? "present" : "absent"));

            Panel panel = new Panel();
            int calls = 0;
            bool answer = false;
            ManualResetEventSlim answered = new ManualResetEventSlim();
            // the app starts the check on its UI thread: the panel's dispatcher
            panel.Dispatcher.BeginInvoke(() =>
            {
                CheckIfLGDevice.StartChecking(panel, result =>
                {
                    answer = result;
                    Interlocked.Increment(ref calls);
                    answered.Set();
                });
                Print("before", panel);
            });
            if (!answered.Wait(TimeSpan.FromSeconds(10)))
            {
                Console.Error.WriteLine("no answer within 10 s");
                return 1;
            }
            // the clean-up was handed to the dispatcher before the answer came: wait for it to run
            ManualResetEventSlim cleaned = new ManualResetEventSlim();
            panel.Dispatcher.BeginInvoke(() => cleaned.Set());
            if (!cleaned.Wait(TimeSpan.FromSeconds(10)))
            {
                Console.Error.WriteLine("dispatcher did not run within 10 s");
                return 1;
            }
            Console.WriteLine("answer: " + answer + " (callbacks: " + calls + ")");
            Print("after", panel);
            Console.WriteLine("camera: property found " + Camera.Last.PropertyFound + ", disposed " + Camera.Last.Disposed);
            return 0;
        }

        private static void Print(string when, Panel panel)
        {
            Console.WriteLine(when + ": [" + string.Join(", ", panel.Children.Select(c => c.GetType().Name + " (" + c.Visibility + ")")) + "]");
        }
    }
}
