/*
 * Sends the user's login id and password for a Facebook or Twitter account, as the step after
 * GALRALIO_SNS_Auth, which creates this object and calls the method matching the data object's
 * Type. Each login method builds a GET query from the shared GALRALIO_SNS_Data, starts an
 * asynchronous request and returns whether it was started. The matching callback parses the reply,
 * stores the session key and user id, sets LoginResult and starts the matching
 * GALRALIO_SNS_GetProfile step. Failures are written to both LoginResult and GetProfileResult, so
 * a caller watching only the profile result still sees them.
 */
using System;
using System.Net;
using System.Windows;
using System.IO;
using TelvaRa;

namespace TelvaRa {
    public class GALRALIO_SNS_Login {
        /// <summary>
        /// Both base queries end in '?' so parameters are appended directly.
        /// </summary>
        private static readonly string DEFAULT_FB_LOGIN_URL = "https://isa.example/isa/fb/AuthLogin?";
        private static readonly string DEFAULT_TWITTER_LOGIN_URL = "https://isa.example/isa/tw/AuthLogin?";

        private GALRALIO_SNS_Data _data;
        
        /// <summary>
        /// Request, reply and reader shared between a login method and its callback;
        /// GALRALIO_SNS_Close_LoginIn releases whichever is set.
        /// </summary>
        private HttpWebRequest request = null;
        private HttpWebResponse response = null;
        private StreamReader reader = null;

        public GALRALIO_SNS_Login(GALRALIO_SNS_Data data) {
            _data = data;
        }

        private string _JSON_Login_result = string.Empty;

        /// <summary>
        /// Resolved through GALRALIO_SNS_Host.URL when the object is constructed; each login method
        /// appends its parameters to one of these fields.
        /// </summary>
        private string _URL_FB_login = GALRALIO_SNS_Host.URL(DEFAULT_FB_LOGIN_URL);
        private string _URL_TW_login = GALRALIO_SNS_Host.URL(DEFAULT_TWITTER_LOGIN_URL);

        private string _password = string.Empty;
        private string _username = string.Empty;
        private string _session_id = string.Empty;
        private string _time_stamp = string.Empty;
        private string _session_key = string.Empty;
        
        /// <summary>
        /// Returns false on cancel or when the request cannot be started, and true once it is
        /// started.
        /// </summary>
        public bool GALRALIO_SNS_FB_Login() {
            
            // A cancel marks both the login and profile results, since the profile step will not
            // run.
            if (_data.AllCancel.Equals("cancel")) {
                _data.LoginResult = "cancel";
                _data.GetProfileResult = "cancel";
                GALRALIO_SNS_Close_LoginIn();
                return false;
            } else {
                // Only LoginID and Password are URL-encoded, so characters such as & or = stay
                // inside their parameters; password a&b is sent as sLoginPw=a%26b. The random
                // value, session id and timestamp are appended as they are.
                this._URL_FB_login = this._URL_FB_login + "n="
                    + _data.RandomVal + "&sLoginId=" + WebUtility.UrlEncode(_data.LoginID) + "&sLoginPw=" + WebUtility.UrlEncode(_data.Password)
                    + "&sid=" + _data.SessionID + "&ts=" + _data.Time_Stamp;

                try {
                    request = (HttpWebRequest)HttpWebRequest.Create(_URL_FB_login);
                    request.BeginGetResponse(new AsyncCallback(responseFB_LoginHandler), request);
                }
                catch (Exception) {
                    _data.ActiveResult = "ActiveConnectError";
                    _data.AuthResult = "ActiveConnectError";
                    _data.LoginResult = "Connection Error";
                    _data.GetProfileResult = "Connection Error";
                    GALRALIO_SNS_Close_LoginIn();
                    return false;
                }

                // True only means the request was sent; the outcome arrives later in
                // responseFB_LoginHandler.
                return true;
            }
        }

        private void responseFB_LoginHandler(IAsyncResult asyncResult) {
            if (_data.AllCancel.Equals("cancel")) {
                _data.LoginResult = "cancel";
                _data.GetProfileResult = "cancel";
                GALRALIO_SNS_Close_LoginIn();
            } else {
                // Getting the reply and all parsing share one try, so any exception, such as a key
                // too near the end of the reply to have a value two pieces on, is reported as
                // LoginError.
                try {
                    request = (HttpWebRequest)asyncResult.AsyncState;
                    response = (HttpWebResponse)request.EndGetResponse(asyncResult);
                    reader = new StreamReader(response.GetResponseStream());

                    // Splitting on the double quote turns {"status":"NG","message":"bad"} into
                    // pieces where each value sits two after its key, so here both results become
                    // bad.
                    char[] JSONseparator = new char[1] { '\"' };
                    _JSON_Login_result = reader.ReadToEnd();
                    string[] JSON_Result = _JSON_Login_result.Split(JSONseparator, StringSplitOptions.None);

                    for (int i = 0; i < JSON_Result.Length; i++) {
                        if (JSON_Result[i].Equals("status")) {
                            if (JSON_Result[i + 2].Equals("OK") == false) {
                                // The message search starts from the first piece, not from status,
                                // so a message key before status is found too; the first match is
                                // used.
                                for (int j = 0; j < JSON_Result.Length; j++) {
                                    if (JSON_Result[j].Equals("message")) {
                                        _data.LoginResult = JSON_Result[j + 2];
                                        _data.GetProfileResult = JSON_Result[j + 2];
                                        GALRALIO_SNS_Close_LoginIn();
                                        return;
                                    }
                                }
                                // Used when the reply has a non-OK status and no message key.
                                _data.LoginResult = "LoginError";
                                _data.GetProfileResult = "LoginError";
                                GALRALIO_SNS_Close_LoginIn();
                                return;
                            }
                        } else if (JSON_Result[i].Equals("nSessionKey")) {
                            _data.SessionKey = JSON_Result[i + 2];
                        } else if (JSON_Result[i].Equals("sUserId")) {
                            _data.UserID = JSON_Result[i + 2];
                        }
                    }
                } catch (Exception) {
                    _data.LoginResult = "LoginError";
                    _data.GetProfileResult = "LoginError";
                    GALRALIO_SNS_Close_LoginIn();
                    return;
                }

                // Reached only if the whole reply is scanned with no non-OK status; a reply with
                // no status key also counts as success.
                GALRALIO_SNS_Close_LoginIn();
                _data.LoginResult = "success";

                // The profile query reads the SessionKey and UserID just stored.
                GALRALIO_SNS_GetProfile profile = new GALRALIO_SNS_GetProfile(_data);
                profile.GALRALIO_SNS_FB_GetProfile();
            }
        }

        /// <summary>
        /// Same result contract as GALRALIO_SNS_FB_Login, sent to the Twitter base query.
        /// </summary>
        public bool GALRALIO_SNS_TW_Login() {
            if (_data.AllCancel.Equals("cancel")) {
                _data.LoginResult = "cancel";
                _data.GetProfileResult = "cancel";
                GALRALIO_SNS_Close_LoginIn();
                return false;
            } else {
                try {
                    // Building the query sits inside the try here, so an exception while building
                    // it is handled like a failed request start.
                    this._URL_TW_login = this._URL_TW_login + "n="
                        + _data.RandomVal + "&sLoginId=" + WebUtility.UrlEncode(_data.LoginID) + "&sLoginPw=" + WebUtility.UrlEncode(_data.Password)
                        + "&sid=" + _data.SessionID + "&ts=" + _data.Time_Stamp;

                    request = (HttpWebRequest)HttpWebRequest.Create(_URL_TW_login);
                    request.BeginGetResponse(new AsyncCallback(responseTW_LoginHandler), request);
                }
                catch (Exception) {
                    _data.ActiveResult = "ActiveConnectError";
                    _data.AuthResult = "ActiveConnectError";
                    _data.LoginResult = "Connection Error";
                    _data.GetProfileResult = "Connection Error";
                    GALRALIO_SNS_Close_LoginIn();
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Parses the reply exactly as responseFB_LoginHandler does, then starts the Twitter
        /// profile request.
        /// </summary>
        private void responseTW_LoginHandler(IAsyncResult asyncResult) {
            if (_data.AllCancel.Equals("cancel")) {
                _data.LoginResult = "cancel";
                _data.GetProfileResult = "cancel";
                GALRALIO_SNS_Close_LoginIn();
            } else {
                try {
                    request = (HttpWebRequest)asyncResult.AsyncState;
                    response = (HttpWebResponse)request.EndGetResponse(asyncResult);
                    reader = new StreamReader(response.GetResponseStream());

                    char[] JSONseparator = new char[1] { '\"' };
                    _JSON_Login_result = reader.ReadToEnd();
                    string[] JSON_Result = _JSON_Login_result.Split(JSONseparator, StringSplitOptions.None);

                    for (int i = 0; i < JSON_Result.Length; i++) {
                        if (JSON_Result[i].Equals("status")) {
                            if (JSON_Result[i + 2].Equals("OK") == false) {

                                // The message search scans the whole reply from its first piece;
                                // the first message found becomes both results.
                                for (int j = 0; j < JSON_Result.Length; j++) {
                                    if (JSON_Result[j].Equals("message")) {
                                        _data.LoginResult = JSON_Result[j + 2];
                                        _data.GetProfileResult = JSON_Result[j + 2];
                                        GALRALIO_SNS_Close_LoginIn();
                                        return;
                                    }
                                }
                         
                                _data.LoginResult = "LoginError";
                                _data.GetProfileResult = "LoginError";
                                GALRALIO_SNS_Close_LoginIn();
                                return;
                            }
                        } else if (JSON_Result[i].Equals("nSessionKey")) {
                            _data.SessionKey = JSON_Result[i + 2];
                        } else if (JSON_Result[i].Equals("sUserId")) {
                            _data.UserID = JSON_Result[i + 2];
                        }
                    }

                } catch (Exception) {
                    _data.LoginResult = "LoginError";
                    _data.GetProfileResult = "LoginError";
                    GALRALIO_SNS_Close_LoginIn();
                    return;
                }

                // Releases this step's request and reply before the profile step opens its own.
                GALRALIO_SNS_Close_LoginIn();
                _data.LoginResult = "success";

                GALRALIO_SNS_GetProfile profile = new GALRALIO_SNS_GetProfile(_data);
                profile.GALRALIO_SNS_TW_GetProfile();
            }
        }

        /// <summary>
        /// Releases whichever of request, reply and reader is set, so the cancel paths can call it
        /// before any request exists.
        /// </summary>
        private void GALRALIO_SNS_Close_LoginIn() {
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
