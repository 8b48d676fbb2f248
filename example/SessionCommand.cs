/*
 * Runs a command-line session against a host: it builds a manager and a TTS resource that both
 * report to one AppListener, then sets two parameters, reads them back, frees the resource and
 * shuts the manager down. Each step waits through Expect for its success callback before the next
 * one starts. A step whose success callback does not come first within TIMEOUT ends the run with
 * 1, and too few arguments end it with 2.
 */
using System;
using System.Collections.Generic;
using System.Text;
using com.normenex.taldemex.client.sdk.common.defines;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.tts;

namespace Example
{
    /// <summary>
    /// session host port appKey: connects through a resource, sets and gets parameters, frees the resource, shuts down.
    /// </summary>
    public static class SessionCommand
    {
        /// <summary>
        /// Milliseconds: Expect passes it to WaitFor as is and prints it divided by 1000, so 20000
        /// shows as "20 s".
        /// </summary>
        public const int TIMEOUT = 20000;

        public static Manager Connect(string[] args, TALDEMEXDefines.Codec codec, AppListener listener)
        {
            // args[0] is the command word, so host, port and appKey are args[1] to args[3];
            // short.Parse throws on a port that is not a number or is above 32767.
            return ManagerFactory.createManager(args[1], short.Parse(args[2]), "example", Encoding.UTF8.GetBytes(args[3]), codec, null, listener);
        }

        /// <summary>Waits for the first of the named callbacks; the event if it is the first name, else null.</summary>
        public static AppListener.Event Expect(AppListener listener, string success, params string[] failures)
        {
            // The success name goes first and the failures after it, so one WaitFor covers all of
            // them; e.g. "connected" with two failures gives a three-name array.
            string[] names = new string[failures.Length + 1];
            names[0] = success;
            failures.CopyTo(names, 1);
            AppListener.Event e = listener.WaitFor(TIMEOUT, names);
            if (e == null)
            {
                Console.WriteLine("no callback within " + TIMEOUT / 1000 + " s");
            }
            // A failure callback that arrives first and a timeout both give null, so callers treat
            // them the same way.
            return e != null && e.Name == success ? e : null;
        }

        public static int Run(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: session <host> <port> <appKey>");
                return 2;
            }
            // One listener gets the callbacks of both the manager and the resource, so every
            // Expect below reads from the same source.
            AppListener listener = new AppListener(true);
            Manager manager = Connect(args, TALDEMEXDefines.Codec.PCM16Bit8K, listener);
            // The resource is created before the wait for "connected", so its callbacks already go
            // to the listener.
            TTSResource resource = TTSResourceFactory.createTTSResource(manager, listener, null, "example");
            if (null == Expect(listener, "connected", "connectionFailed", "disconnected"))
            {
                return 1;
            }
            List<Parameter> set = new List<Parameter>();
            // The get below uses the same names and types, so it reads back the values set here.
            set.Add(new Parameter("app_version", Encoding.UTF8.GetBytes("2.5.1"), Parameter.TYPE.PARM_APP_VERSION));
            set.Add(new Parameter("source", Encoding.UTF8.GetBytes("headset"), Parameter.TYPE.PARM_SOURCE));
            resource.setParams(set);
            if (null == Expect(listener, "setParameterCompleted", "setParameterFailed", "resourceUnloaded"))
            {
                return 1;
            }

            List<Parameter> get = new List<Parameter>();
            get.Add(new Parameter("app_version", Parameter.TYPE.PARM_APP_VERSION));
            get.Add(new Parameter("source", Parameter.TYPE.PARM_SOURCE));
            resource.getParams(get);
            if (null == Expect(listener, "getParameterCompleted", "getParameterFailed", "resourceUnloaded"))
            {
                return 1;
            }

            // The result of the resourceUnloaded wait is ignored, so shutdown happens even if that
            // wait times out; only the "disconnected" callback decides between 0 and 1.
            resource.freeResource(0);
            listener.WaitFor(TIMEOUT, "resourceUnloaded");
            manager.shutdown();
            return listener.WaitFor(TIMEOUT, "disconnected") != null ? 0 : 1;
        }
    }
}
