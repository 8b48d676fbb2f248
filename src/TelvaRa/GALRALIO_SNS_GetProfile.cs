/*
 * Fetches the signed-in user's profile as the last step of the chain started in GALRALIO_SNS_Auth,
 * with a request method and callback for Facebook and a matching pair for Twitter. The request
 * methods build a GET query from session values that earlier steps stored in the shared
 * GALRALIO_SNS_Data, and their callbacks parse the reply. On an OK status the callback stores the
 * real name and packs session key, session id, user id and real name into the data object's Login
 * array. Success, failure and cancel are all reported through GetProfileResult.
 */
using System;
using System.Net;
using System.Windows;
using System.IO;
using TelvaRa;

namespace TelvaRa {
    public class GALRALIO_SNS_GetProfile {
        
        /// <summary>
        /// Both base queries end in '?' so the request methods append their parameters directly.
        /// </summary>
        private static readonly string DEFAULT_FB_GET_PROFILE_URL = "https://isa.example/isa/fb/GetProfile?";
        private static readonly string DEFAULT_TW_GET_PROFILE_URL = "https://isa.example/isa/tw/GetProfile?";
        private GALRALIO_SNS_Data _data;

        /// <summary>
        /// Shared by the request method and its callback; GALRALIO_SNS_Close_GetProfile releases
        /// whichever is set.
        /// </summary>
        private HttpWebRequest request;
        private HttpWebResponse response;
        private StreamReader reader;

        public GALRALIO_SNS_GetProfile(GALRALIO_SNS_Data data) {
            _data = data;
        }

        private string _JSON_Profile_result = string.Empty;

        /// <summary>
        /// Resolved through GALRALIO_SNS_Host.URL when the object is constructed; the request
        /// methods then append to these fields.
        /// </summary>
        private string _URL_FB_Get_Profile = GALRALIO_SNS_Host.URL(DEFAULT_FB_GET_PROFILE_URL);
        private string _URL_TW_Get_Profile = GALRALIO_SNS_Host.URL(DEFAULT_TW_GET_PROFILE_URL);
        
        public void GALRALIO_SNS_FB_GetProfile() {
            // A cancel sets only GetProfileResult, and the request is never sent.
            if (_data.AllCancel.Equals("cancel")) {
                _data.GetProfileResult = "cancel";
                GALRALIO_SNS_Close_GetProfile();
            } else {
                // Parameters in order n, nSessionKey, sOwnerId, ts and sid come from RandomVal,
                // SessionKey, UserID, Time_Stamp and SessionID, all appended without URL encoding.
                this._URL_FB_Get_Profile = this._URL_FB_Get_Profile + "n="
                    + _data.RandomVal + "&nSessionKey=" + _data.SessionKey
                    + "&sOwnerId=" + _data.UserID + "&ts=" + _data.Time_Stamp
                    + "&sid=" + _data.SessionID;

                // Any exception while starting the request is caught, and only GetProfileResult is
                // set to Connection Error.
                try {
                    request = (HttpWebRequest)HttpWebRequest.Create(_URL_FB_Get_Profile);
                    request.BeginGetResponse(new AsyncCallback(responseFB_GetProfileHandler), request);
                }
                catch (Exception) {
                    _data.GetProfileResult = "Connection Error";
                    GALRALIO_SNS_Close_GetProfile();
                }
            }
        }

        private void responseFB_GetProfileHandler(IAsyncResult asyncResult) {
            if (_data.AllCancel.Equals("cancel")) {
                _data.GetProfileResult = "cancel";
                GALRALIO_SNS_Close_GetProfile();
            } else {
                // The stream is opened inside the try, so a failure to get the reply or its stream
                // reports Connection Error and stops.
                try {
                    request = (HttpWebRequest)asyncResult.AsyncState;
                    response = (HttpWebResponse)request.EndGetResponse(asyncResult);
                    reader = new StreamReader(response.GetResponseStream());
                }
                catch (Exception) {
                    _data.GetProfileResult = "Connection Error";
                    GALRALIO_SNS_Close_GetProfile();
                    return;
                }
                
                _JSON_Profile_result = reader.ReadToEnd();
                // Newlines are removed before the reply is passed to
                // GALRALIO_SNS_Request.SplitAnswer.
                _JSON_Profile_result = _JSON_Profile_result.Replace("\n", "");
                string[] JSON_Result = GALRALIO_SNS_Request.SplitAnswer(_JSON_Profile_result);

                string[] login = new string[4];

                // Only the first status piece is acted on. OK starts a search for sRealName, and
                // the break then ends the scan; anything else reports GetProfileError. If no
                // status piece appears, the loop finishes and the code below still reports
                // success.
                for (int i = 0; i < JSON_Result.Length; i++) {
                    if (JSON_Result[i].Equals("status")) {
                        if (JSON_Result[i + 2].Equals("OK") == true) {
                            // The inner scan starts at the status piece and does not stop at a
                            // match, so the last sRealName after status wins; with none, RealName
                            // keeps its earlier value.
                            for (int j = i; j < JSON_Result.Length; j++) {
                                if (JSON_Result[j].Equals("sRealName")) {
                                    _data.RealName = JSON_Result[j + 2];
                                }
                            }
                            break;
                        } else {
                            _data.GetProfileResult = "GetProfileError";
                            GALRALIO_SNS_Close_GetProfile();
                            return;
                        }
                    }
                }

                // Slot order is session key, session id, user id, real name, all read from _data
                // after the scan.
                login[0] = _data.SessionKey; 
                login[1] = _data.SessionID;
                login[2] = _data.UserID; 
                login[3] = _data.RealName;

                // Login is stored before GetProfileResult becomes success, so a caller that waits
                // for success finds the array filled.
                _data.Login = login;
                GALRALIO_SNS_Close_GetProfile();
                _data.GetProfileResult = "success";
            }

        }

        public void GALRALIO_SNS_TW_GetProfile() {
            if (_data.AllCancel.Equals("cancel")) {
                _data.GetProfileResult = "cancel";
                GALRALIO_SNS_Close_GetProfile();
            } else {
                // Builds the same query as the Facebook method, appended to the Twitter base
                // query.
                this._URL_TW_Get_Profile = this._URL_TW_Get_Profile + "n="
                    + _data.RandomVal + "&nSessionKey=" + _data.SessionKey
                    + "&sOwnerId=" + _data.UserID + "&ts=" + _data.Time_Stamp
                    + "&sid=" + _data.SessionID;
                
                try {
                    request = (HttpWebRequest)HttpWebRequest.Create(_URL_TW_Get_Profile);
                    request.BeginGetResponse(new AsyncCallback(responseTW_GetProfileHandler), request);
                }
                catch (Exception) {
                    _data.GetProfileResult = "Connection Error";
                    GALRALIO_SNS_Close_GetProfile();
                }
            }
        }

        /// <summary>
        /// Parses the reply exactly as responseFB_GetProfileHandler does and fills the same Login
        /// slots.
        /// </summary>
        private void responseTW_GetProfileHandler(IAsyncResult asyncResult) {
            if (_data.AllCancel.Equals("cancel")) {
                _data.GetProfileResult = "cancel";
                GALRALIO_SNS_Close_GetProfile();
            } else {
                try {
                    request = (HttpWebRequest)asyncResult.AsyncState;
                    response = (HttpWebResponse)request.EndGetResponse(asyncResult);
                    reader = new StreamReader(response.GetResponseStream());
                }
                catch (Exception) {
                    _data.GetProfileResult = "Connection Error";
                    GALRALIO_SNS_Close_GetProfile();
                    return;
                }

                _JSON_Profile_result = reader.ReadToEnd();
                _JSON_Profile_result = _JSON_Profile_result.Replace("\n", "");
                string[] JSON_Result = GALRALIO_SNS_Request.SplitAnswer(_JSON_Profile_result);

                string[] login = new string[4];

                // First status only: OK reads sRealName from there on and then breaks, any other
                // value reports GetProfileError, and no status at all still leads to success.
                for (int i = 0; i < JSON_Result.Length; i++) {
                    if (JSON_Result[i].Equals("status")) {
                        if (JSON_Result[i + 2].Equals("OK") == true) {
                            for (int j = i; j < JSON_Result.Length; j++) {
                                if (JSON_Result[j].Equals("sRealName")) {
                                    _data.RealName = JSON_Result[j + 2];
                                }
                            }
                            break;
                        } else {
                            _data.GetProfileResult = "GetProfileError";
                            GALRALIO_SNS_Close_GetProfile();
                            return;
                        }
                    }
                }

                login[0] = _data.SessionKey; 
                login[1] = _data.SessionID;
                login[2] = _data.UserID; 
                login[3] = _data.RealName;

                // The array is set before success, as in the Facebook handler.
                _data.Login = login;
                GALRALIO_SNS_Close_GetProfile();
                _data.GetProfileResult = "success";
            }
        }

        /// <summary>
        /// Releases whichever of request, reply and reader is set; the cancel paths also call it
        /// before a request exists.
        /// </summary>
        private void GALRALIO_SNS_Close_GetProfile() {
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
