/*
 * Runs the first two steps of a chained sign-in. An activation request returns an instance id and
 * token, and an authentication request sends them back and returns a session id and server
 * timestamp. Each step starts an asynchronous GET, and its callback parses the reply, writes a
 * status string into the shared GALRALIO_SNS_Data and, on success, starts the next step. After
 * authentication it hands off to GALRALIO_SNS_Login. Callers start with GALRALIO_SNS_Activate and
 * then watch the data object's result strings. AllCancel is checked before each request and in
 * each callback, so the chain can be stopped between steps.
 */
using System;
using System.Net;
using System.Windows;
using System.IO;
using TelvaRa;

namespace TelvaRa {
    public class GALRALIO_SNS_Auth {
        /// <summary>
        /// Activation query; it carries no instance values, since only the activation reply
        /// supplies them.
        /// </summary>
        private static readonly string DEFAULT_ACTIVATE_URL = "https://isa.example/isa/activate"
            + "?application_id=" + "YOUR_APPLICATION_ID"
            + "&imei=" + "YOUR_IMEI"
            + "&msisdn=" + "YOUR_MSISDN"
            + "&operator=" + "41004";

        /// <summary>
        /// Ends at the instance_id parameter so GALRALIO_SNS_Authenticate can append the id, then
        /// the token parameter and its value.
        /// </summary>
        private static readonly string DEFAULT_AUTH_URL = "https://isa.example/isa/authenticate"
            + "?application_id=" + "YOUR_APPLICATION_ID"
            + "&instance_id=";

        private GALRALIO_SNS_Data _data;

        /// <summary>
        /// Request, reply and reader of the step in flight; each callback reassigns them and
        /// GALRALIO_SNS_Close_Auth releases whichever is set.
        /// </summary>
        private HttpWebRequest request = null;
        private HttpWebResponse response = null;
        private StreamReader reader = null;

        public GALRALIO_SNS_Auth(GALRALIO_SNS_Data data) {
            _data = data;
        }

        private string _JSON_Auth_result = string.Empty;

        /// <summary>
        /// Filled by responseActHandler from the activation reply and read by
        /// GALRALIO_SNS_Authenticate; they stay empty if the reply lacks those keys.
        /// </summary>
        private string _instance_id = string.Empty;
        private string _instance_token = string.Empty;

        /// <summary>
        /// Field initializers run before the constructor body, so both queries pass through
        /// GALRALIO_SNS_Host.URL once per instance.
        /// </summary>
        private string _URL_activate = GALRALIO_SNS_Host.URL(DEFAULT_ACTIVATE_URL);
        private string _URL_auth = GALRALIO_SNS_Host.URL(DEFAULT_AUTH_URL);

        public void GALRALIO_SNS_Activate() {
            // A cancel before the first request ends the chain with ActiveResult set to
            // ActiveError, so no callback ever runs.
            if (_data.AllCancel.Equals("cancel")) {
                _data.ActiveResult = "ActiveError";
                GALRALIO_SNS_Close_Auth();
            } else {
                try {
                    request = (HttpWebRequest)WebRequest.Create(_URL_activate);
                    // The callback runs once the reply is ready, so this method returns before
                    // ActiveResult is set; the request is passed as state so the callback can end
                    // the call.
                    request.BeginGetResponse(new AsyncCallback(responseActHandler), request);
                }
                catch (WebException) {
                    _data.LoginResult = "Connection Error";
                    _data.GetProfileResult = "Connection Error";
                    GALRALIO_SNS_Close_Auth();
                }
            }
        }

        public void GALRALIO_SNS_Authenticate() {
            if (_data.AllCancel.Equals("cancel")) {
                _data.AuthResult = "cancel";
                GALRALIO_SNS_Close_Auth();
            } else {
                // With id abc and token xyz the query ends instance_id=abc&instance_token=xyz.
                _URL_auth = _URL_auth + _instance_id + "&instance_token=" + _instance_token;

                try {
                    request = (HttpWebRequest)WebRequest.Create(_URL_auth);
                    request.BeginGetResponse(new AsyncCallback(responseAuthHandler), request);
                }
                catch (WebException) {
                    _data.LoginResult = "Connection Error";
                    _data.GetProfileResult = "Connection Error";
                    GALRALIO_SNS_Close_Auth();
                }
            }
        }

        public void responseActHandler(IAsyncResult asyncResult) {
            if (_data.AllCancel.Equals("cancel")) {
                _data.ActiveResult = "cancel";
                GALRALIO_SNS_Close_Auth();
            } else {
                try {
                    request = (HttpWebRequest)asyncResult.AsyncState;
                    response = (HttpWebResponse)request.EndGetResponse(asyncResult);
                } catch (WebException) {
                    _data.ActiveResult = "ActiveConnectError";
                    _data.AuthResult = "ActiveConnectError";
                    _data.LoginResult = "Connection Error";
                    _data.GetProfileResult = "Connection Error";
                    return;
                }
                reader = new StreamReader(response.GetResponseStream());

                // Splitting on the double quote turns {"status":"OK","instance_id":"abc"} into {,
                // status, :, OK, ,, instance_id, :, abc, }, so each quoted value sits two pieces
                // after its key.
                char[] JSONseparator = new char[1] { '\"' };
                _JSON_Auth_result = reader.ReadToEnd();
                string[] JSON_Result = _JSON_Auth_result.Split(JSONseparator, StringSplitOptions.None);

                for (int i = 0; i < JSON_Result.Length; i++) {
                    if (JSON_Result[i].Equals("status")) {
                        // A status other than OK ends the chain at once, so keys after it are not
                        // read.
                        if (JSON_Result[i + 2].Equals("OK") == false) {
                            _data.ActiveResult = "ActiveError";
                            GALRALIO_SNS_Close_Auth();
                            return;
                        }
                    } else if (JSON_Result[i].Equals("instance_id")) {
                        _instance_id = JSON_Result[i + 2];
                    } else if (JSON_Result[i].Equals("instance_token")) {
                        _instance_token = JSON_Result[i + 2];
                    }
                }

                // Releases the activation request and reply before the authentication step reuses
                // the same fields.
                GALRALIO_SNS_Close_Auth();
                _data.ActiveResult = "success";
                // Starts step two directly from this callback rather than returning to the caller.
                GALRALIO_SNS_Authenticate();
            }
        }

        private void responseAuthHandler(IAsyncResult asyncResult) {
            if (_data.AllCancel.Equals("cancel")) {
                _data.AuthResult = "cancel";
                GALRALIO_SNS_Close_Auth();
            } else {
                try {
                    request = (HttpWebRequest)asyncResult.AsyncState;
                    response = (HttpWebResponse)request.EndGetResponse(asyncResult);
                } catch (WebException) {
                    _data.ActiveResult = "ActiveConnectError";
                    _data.AuthResult = "ActiveConnectError";
                    _data.LoginResult = "Connection Error";
                    _data.GetProfileResult = "Connection Error";
                    GALRALIO_SNS_Close_Auth();
                    return;
                }
                reader = new StreamReader(response.GetResponseStream());

                char[] JSONseparator = new char[1] { '\"' };
                _JSON_Auth_result = reader.ReadToEnd();
                string[] JSON_Result = _JSON_Auth_result.Split(JSONseparator, StringSplitOptions.None);

                for (int i = 0; i < JSON_Result.Length; i++) {
                    // Same key-then-value reading as responseActHandler; a non-OK status sets
                    // AuthResult to AuthError and stops before any login.
                    if (JSON_Result[i].Equals("status")) {
                        if (JSON_Result[i + 2].Equals("OK") == false) {
                            _data.AuthResult = "AuthError";
                            GALRALIO_SNS_Close_Auth();
                            return;
                        }
                    } else if (JSON_Result[i].Equals("session_id")) {
                        _data.SessionID = JSON_Result[i + 2];
                    } else if (JSON_Result[i].Equals("server_timestamp")) {
                        _data.Time_Stamp = JSON_Result[i + 2];
                    }
                }

                // Session id and timestamp are already in _data here, where the login query reads
                // them.
                GALRALIO_SNS_Close_Auth();
                _data.AuthResult = "success";

                // A Type other than Facebook or Twitter ends the chain here, with AuthResult
                // success and LoginResult unchanged.
                GALRALIO_SNS_Login login = new GALRALIO_SNS_Login(_data);
                if (_data.Type == GALRALIO_SNS_Type.Facebook) {
                    login.GALRALIO_SNS_FB_Login();
                } else if (_data.Type == GALRALIO_SNS_Type.Twitter) {
                    login.GALRALIO_SNS_TW_Login();
                }
            }
        }

        /// <summary>
        /// Each resource is released only if set, so the cancel paths can call this before any
        /// request exists.
        /// </summary>
        private void GALRALIO_SNS_Close_Auth() {
            if (request != null) {
                request.Abort();
            }
            if (response != null) {
                response.Close();
            }

            if (reader != null) {
                reader.Dispose();
            }
        }
    }
}
