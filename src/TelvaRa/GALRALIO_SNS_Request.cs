/*
 * Makes one asynchronous GET and turns the JSON-like answer into string columns without a JSON
 * parser. The body is split at unescaped quotes, and from the "status" word on, each word equal to
 * a requested key takes a value from the words after it. The result setter gets "cancel",
 * "Connection Error", the error name or "success". The values setter runs before "success", so a
 * poller that sees "success" finds the columns already stored. AllCancel set to "cancel" stops the
 * call both before sending and when the answer arrives.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;

namespace TelvaRa
{
    /// <summary>
    /// One GET to the SNS gateway as Like, GetProfile and GetListbyID make it, shared by Post, GetList,
    /// Comment and Photo: cancel check, request, cancel check, "status" check, the answer's values by key.
    /// </summary>
    internal class GALRALIO_SNS_Request
    {
        #region Fields

        public delegate void SetResult(string result);
        public delegate void SetValues(string[][] values);

        private GALRALIO_SNS_Data _data;
        private SetResult _result;
        private string _error;
        private string[] _keys;
        private SetValues _values;

        private string _JSON_result;

        /// <summary>
        /// These are kept in fields so GALRALIO_SNS_Close_Request can release whichever of them
        /// were opened, on each exit path.
        /// </summary>
        private HttpWebRequest request = null;
        private HttpWebResponse response = null;
        private StreamReader reader = null;

        #endregion

        #region Constructor

        // keys: the values to read, one array each (keys starting with n are unquoted numbers);
        // values: where they go before the result turns "success".
        public GALRALIO_SNS_Request(GALRALIO_SNS_Data data, SetResult result, string error, string[] keys, SetValues values)
        {
            _data = data;
            _result = result;
            _error = error;
            _keys = keys;
            _values = values;
        }

        #endregion

        #region Methods

        public bool GALRALIO_SNS_Get(string url)
        {
            _JSON_result = string.Empty;

            // Checked before sending, so a cancelled data object never opens a connection; false
            // tells the caller that nothing was started.
            if (_data.AllCancel.Equals("cancel"))
            {
                _result("cancel");
                GALRALIO_SNS_Close_Request();
                return false;
            }

            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                // This returns at once, and responseHandler runs later when the response arrives,
                // with the request passed as its state.
                request.BeginGetResponse(new AsyncCallback(responseHandler), request);
            }
            catch (Exception)
            {
                // Only failures while creating or starting the request land here, such as a
                // malformed URL. Network and HTTP errors come later, from EndGetResponse.
                _result("Connection Error");
                GALRALIO_SNS_Close_Request();
                return false;
            }

            return true;
        }

        // handler function handling httpWebRequest's response
        private void responseHandler(IAsyncResult asyncResult)
        {
            // With an empty key list both arrays stay empty, and the answer is only checked for
            // its status.
            List<string>[] values = new List<string>[_keys.Length];
            string[][] lists = new string[_keys.Length][];

            // Checked again because cancel may have been set while the request was in flight; the
            // response is then never read.
            if (_data.AllCancel.Equals("cancel"))
            {
                _result("cancel");
                GALRALIO_SNS_Close_Request();
                return;
            }

            try
            {
                request = (HttpWebRequest)asyncResult.AsyncState;
                response = (HttpWebResponse)request.EndGetResponse(asyncResult);
                reader = new StreamReader(response.GetResponseStream());

                _JSON_result = reader.ReadToEnd();
                // Newlines are removed before splitting, so they never show up inside a word.
                _JSON_result = _JSON_result.Replace("\n", "");

                string[] words = SplitAnswer(_JSON_result);

                for (int k = 0; k < _keys.Length; k++)
                {
                    values[k] = new List<string>();
                }

                // For the answer {"status": "OK", "nTime": 12, "sName": "a"}, the words are {,
                // status, ": ", OK, ", ", nTime, ": 12, ", sName, ": ", a, }. A quoted value sits
                // two words after its key, and a number sits one word after its key.
                for (int i = 0; i < words.Length; i++)
                {
                    if (words[i].Equals("status"))
                    {
                        // The status value must be exactly "OK". Anything else reports the error
                        // name and stores nothing.
                        if (words[i + 2].Equals("OK") == false)
                        {
                            _result(_error);
                            GALRALIO_SNS_Close_Request();
                            return;
                        }

                        // The scan starts at the status word and runs to the end. Keys before
                        // status are ignored, and each later match adds a row, wherever it sits in
                        // the answer.
                        for (int index = i; index < words.Length; index++)
                        {
                            // A word counts as a key only when it equals one whole; a value word
                            // that happens to equal a key name is taken as a key too.
                            int k = Array.IndexOf(_keys, words[index]);
                            if (k < 0)
                            {
                                continue;
                            }

                            if (_keys[k].StartsWith("n"))
                            {
                                // A number's word holds the colon and comma around it: ": 12, "
                                // becomes "12".
                                values[k].Add(words[index + 1].Replace(": ", "").Replace(",", "").Trim());
                            }
                            else
                            {
                                values[k].Add(words[index + 2]);
                            }
                        }
                        // Only the first status word is used.
                        break;
                    }
                }

                for (int k = 0; k < _keys.Length; k++)
                {
                    lists[k] = values[k].ToArray();
                }
            }
            catch (Exception)
            {
                // Any exception while reading or scanning reports the error name. This covers an
                // HTTP error status thrown by EndGetResponse and an index past the end of words.
                _result(_error);
                GALRALIO_SNS_Close_Request();
                return;
            }

            // The connection is released before either setter runs.
            GALRALIO_SNS_Close_Request();

            if (_values != null)
            {
                _values(lists);
            }
            _result("success");
        }

        // The answer split at each '"' that is not escaped, empty pieces kept (an empty value is one),
        // with \" and \\ in each piece read back as " and \.
        internal static string[] SplitAnswer(string answer)
        {
            // The lookbehind accepts a quote that follows the start or a non-backslash plus an
            // even number of backslashes. So the quote in a\\"b splits, because the two
            // backslashes pair up, while the one in a\"b does not.
            string[] words = Regex.Split(answer, @"(?<=(?:^|[^\\])(?:\\\\)*)""");
            for (int i = 0; i < words.Length; i++)
            {
                // Each piece has its escapes undone: say \"hi\" becomes say "hi", and \\ becomes a
                // single \.
                words[i] = Regex.Replace(words[i], @"\\([""\\])", "$1");
            }
            return words;
        }

        private void GALRALIO_SNS_Close_Request()
        {
            // Each is checked for null, since a call can end before it was created.
            if (request != null)
                request.Abort();
            if (response != null)
                response.Close();
            if (reader != null)
                reader.Dispose();
        }

        #endregion
    }
}
