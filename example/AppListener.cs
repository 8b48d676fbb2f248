/*
 * Collects every callback the SDK makes into one shared list, so the app's own thread can block
 * until the callback it needs arrives. Each callback method turns its call into a name plus its
 * arguments and hands them to add. add may print a line, then appends the event under a lock on
 * the list and wakes every waiter. WaitFor takes out the earliest matching event under the same
 * lock, so each event is handed out once, and events nobody asks for stay in the list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using com.normenex.taldemex.client.sdk.components.audioplayback;
using com.normenex.taldemex.client.sdk.components.audiorecord;
using com.normenex.taldemex.client.sdk.components.general;
using com.normenex.taldemex.client.sdk.components.resource.common;
using com.normenex.taldemex.client.sdk.components.resource.common.recognition;
using com.normenex.taldemex.client.sdk.components.resource.dictation;
using com.normenex.taldemex.client.sdk.components.resource.nmas;
using com.normenex.taldemex.client.sdk.components.resource.recognition;
using com.normenex.taldemex.client.sdk.components.resource.tts;

namespace Example
{
    /// <summary>
    /// The calling app's listener for every SDK callback: prints each one as it arrives and keeps it,
    /// so the app can wait for the one it needs next.
    /// </summary>
    public class AppListener : ManagerListener, RecognitionResourceListener, DictationResourceListener, TTSResourceListener,
        NMASResourceListener, PDXCommandListener, TALDEMEXAudioRecordListener, TALDEMEXAudioPlaybackListener
    {
        /// <summary>
        /// One stored callback: Name is the callback's name or the recorder or player event's text,
        /// and Args holds the callback's arguments in parameter order, so recognitionCompleted's
        /// Args[0] is its RecResults.
        /// </summary>
        public class Event
        {
            public string Name;
            public object[] Args;
        }

        /// <summary>
        /// Shared by the callback threads and the waiting thread; add and WaitFor touch it only
        /// inside lock (events), which is also the monitor WaitFor sleeps on.
        /// </summary>
        private readonly List<Event> events = new List<Event>();
        private readonly bool print;

        public AppListener(bool print)
        {
            this.print = print;
        }

        /// <summary>
        /// Printing happens outside the lock. PulseAll must run while the lock is held, as Monitor
        /// requires, and it wakes all waiters, each of which rechecks the list for its own names.
        /// </summary>
        private void add(string name, params object[] args)
        {
            if (print)
            {
                Console.WriteLine(name + "(" + string.Join(", ", Array.ConvertAll(args, Describe)) + ")");
            }
            lock (events)
            {
                events.Add(new Event { Name = name, Args = args });
                Monitor.PulseAll(events);
            }
        }

        /// <summary>
        /// Print text for one argument: a parameter list becomes Type.Name=value with each value
        /// decoded as UTF-8, a RecResults shows only the size of its NSS result, and anything else
        /// goes through Convert.ToString, which gives an empty string for null.
        /// </summary>
        private static string Describe(object arg)
        {
            if (arg is List<Parameter>)
            {
                return "[" + string.Join(", ", ((List<Parameter>)arg).ConvertAll(p => p.Type + "." + p.Name + "=" + System.Text.Encoding.UTF8.GetString(p.Value))) + "]";
            }
            if (arg is RecResults)
            {
                byte[] nss = ((RecResults)arg).getResult(RecResults.TYPE.NSS);
                return nss == null ? "no NSS result" : "NSS result of " + nss.Length + " bytes";
            }
            return Convert.ToString(arg);
        }

        /// <summary>Takes the first event of one of these names not taken yet, waiting up to the time-out; null if none came.</summary>
        public Event WaitFor(int timeoutMs, params string[] names)
        {
            // The deadline is fixed once, so wakeups for other names do not lengthen the total
            // wait: with 5000 ms, a pulse after 2000 ms leaves about 3000 ms for the next Wait.
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (events)
            {
                while (true)
                {
                    // Find returns the earliest added match. With [connected,
                    // loadGrammarCompleted] and the names loadGrammarCompleted and
                    // loadGrammarFailed, the second event is taken and connected stays for a later
                    // call.
                    Event found = events.Find(e => Array.IndexOf(names, e.Name) >= 0);
                    if (found != null)
                    {
                        events.Remove(found);
                        return found;
                    }
                    TimeSpan left = deadline - DateTime.UtcNow;
                    // A deadline already past never reaches Monitor.Wait, and Wait returning false
                    // means the time ran out without a pulse; a time-out of zero or less therefore
                    // checks the list once and returns.
                    if (left <= TimeSpan.Zero || !Monitor.Wait(events, left))
                    {
                        // A last search catches an event added after the time-out but before the
                        // lock was taken back; null means no matching callback arrived in time.
                        found = events.Find(e => Array.IndexOf(names, e.Name) >= 0);
                        if (found != null)
                        {
                            events.Remove(found);
                        }
                        return found;
                    }
                }
            }
        }

        // ManagerListener
        public void connected(string sessionId) { add("connected", sessionId); }
        public void disconnected() { add("disconnected"); }
        public void connectionFailed() { add("connectionFailed"); }

        // ResourceListener
        public void setParameterCompleted(short statusCode, List<Parameter> parameters, long requestId) { add("setParameterCompleted", statusCode, parameters, requestId); }
        /// <summary>
        /// Failure callbacks store statusCode, completionCause and requestId in that order, so
        /// Args[0] of a failed event is a short.
        /// </summary>
        public void setParameterFailed(short statusCode, short completionCause, long requestId) { add("setParameterFailed", statusCode, completionCause, requestId); }
        public void getParameterCompleted(short statusCode, List<Parameter> parameters, long requestId) { add("getParameterCompleted", statusCode, parameters, requestId); }
        public void getParameterFailed(short statusCode, short completionCause, long requestId) { add("getParameterFailed", statusCode, completionCause, requestId); }
        public void resourceUnloaded(short eventCode) { add("resourceUnloaded", eventCode); }

        // RecognitionResourceListener
        public void loadGrammarCompleted(long requestId) { add("loadGrammarCompleted", requestId); }
        public void loadGrammarFailed(short statusCode, short completionCause, long requestId) { add("loadGrammarFailed", statusCode, completionCause, requestId); }
        public void recognitionCompleted(RecResults recognitionResult, short completionCause, long requestId) { add("recognitionCompleted", recognitionResult, completionCause, requestId); }
        public void recognitionFailed(short statusCode, short completionCause, long requestId) { add("recognitionFailed", statusCode, completionCause, requestId); }

        // DictationResourceListener
        public void dictationIntermediateResults(RecResults dictationResult, short completionCause, long requestId) { add("dictationIntermediateResults", dictationResult, completionCause, requestId); }
        public void dictationCompleted(RecResults dictationResult, short completionCause, long requestId) { add("dictationCompleted", dictationResult, completionCause, requestId); }
        public void dictationFailed(short statusCode, short completionCause, long requestId) { add("dictationFailed", statusCode, completionCause, requestId); }

        // TTSResourceListener
        public void generateAudioCompleted(short completionCause, long requestId) { add("generateAudioCompleted", completionCause, requestId); }
        public void generateAudioFailed(short statusCode, short completionCause, long requestId) { add("generateAudioFailed", statusCode, completionCause, requestId); }

        // NMASResourceListener and PDXCommandListener
        public void PDXCommandCreated(string sessionId) { add("PDXCommandCreated", sessionId); }
        public void PDXCreateCommandFailed() { add("PDXCreateCommandFailed"); }
        public void PDXQueryResultReturned(QueryResult result) { add("PDXQueryResultReturned", result); }
        public void PDXQueryErrorReturned(QueryError error) { add("PDXQueryErrorReturned", error); }
        public void PDXQueryRetryReturned(QueryRetry retry) { add("PDXQueryRetryReturned", retry); }
        public void PDXCommandEvent(PDXCommandEvent eventCode) { add("PDXCommandEvent", eventCode); }

        // recorder and player
        public void recorderUpdate(Recorder recorder, RecorderEvent recEvent, object eventData)
        {
            // Only BUFFER_RECORDED keeps its event data; other recorder events, such as
            // STOPPED_END_OF_SPEECH, are stored under their text alone.
            if (recEvent == RecorderEvent.BUFFER_RECORDED)
            {
                add(recEvent.ToString(), eventData);
            }
            else
            {
                add(recEvent.ToString());
            }
        }

        public void playerUpdate(Player player, PlayerEvent playerEvent) { add(playerEvent.ToString()); }
    }
}
