/*
 * Sends a like mark for one feed item as an HTTP GET. The query string carries the mark, random
 * value, session key, feed id, session id and timestamp, all read from the shared data object. The
 * public method builds the address and starts the request asynchronously, returning as soon as it
 * is under way. The response handler then reads the body, looks for a status of OK and writes
 * success, cancel or LikeError into PostLikeResult. Both steps check the cancel flag first, and
 * each path that ends the request runs the close routine, which releases the request, response and
 * reader.
 */
using System;
using System.Net;
using System.IO;
using System.Net.NetworkInformation;


using System.Security.Cryptography;



namespace TelvaRa
{
    public class GALRALIO_SNS_Like
    {
       #region Fields

        private GALRALIO_SNS_Data _data;

        private static readonly string DEFAULT_FB_POST_LIKE_URL 
            = "https://sns-gateway.example/isa/fb/PostLikeMark?";

        private string _JSON_Post_Like_result;

        /// <summary>
        /// Rebuilt from the base address on each call, so parameters from an earlier call never
        /// carry over.
        /// </summary>
        private string _URL_FB_post_like;

        /// <summary>
        /// Kept as fields so the close routine can release them from either the starting method or
        /// the callback.
        /// </summary>
        private HttpWebRequest request = null;
        private HttpWebResponse response = null;
        private StreamReader reader = null;

        #endregion

        #region Constructor

        public GALRALIO_SNS_Like(GALRALIO_SNS_Data data)
        {
            _data = data;
        }

        #endregion

        #region Methods

        public bool GALRALIO_SNS_FB_Like()
        {
            _JSON_Post_Like_result = string.Empty;
            _URL_FB_post_like = GALRALIO_SNS_Host.URL(DEFAULT_FB_POST_LIKE_URL);
            
            if (_data.AllCancel.Equals("cancel"))
            {
                _data.PostLikeResult = "cancel";
                GALRALIO_SNS_Close_Like();
                return false;
            }

            // The keys are joined in alphabetical order, and each value is appended exactly as
            // stored in the data object.
            _URL_FB_post_like += "bMark=" + _data.LikeMark + "&" +
                "n=" + _data.RandomVal + "&" +
                "nSessionKey=" + _data.SessionKey + "&" +
                "sFeedId=" + _data.FeedID + "&" +
                "sid=" + _data.SessionID + "&" +
                "ts=" + _data.Time_Stamp;

            try
            {
                request = (HttpWebRequest)WebRequest.Create(_URL_FB_post_like);
                request.BeginGetResponse(new AsyncCallback(responseFB_PostLikeHandler), request);
            }
            catch (Exception)
            {
                // Only a failure to create or start the request lands here. A network or HTTP
                // error surfaces later in the callback, where EndGetResponse throws and the result
                // becomes LikeError.
                _data.PostLikeResult = "Connection Error";
                GALRALIO_SNS_Close_Like();
                return false;
            }
          
            // True means only that the request was started; the outcome appears later in
            // PostLikeResult.
            return true;
        }

        // handler function handling httpWebRequest's response
        private void responseFB_PostLikeHandler(IAsyncResult asyncResult)
        {
            char[] delimiterChars = new char[1] { '"' };
            string[] words;

            if (_data.AllCancel.Equals("cancel"))
            {
                _data.PostLikeResult = "cancel";
                GALRALIO_SNS_Close_Like();
                return;
            }

            try
            {
                request = (HttpWebRequest)asyncResult.AsyncState;
                response = (HttpWebResponse)request.EndGetResponse(asyncResult);
                reader = new StreamReader(response.GetResponseStream());

                _JSON_Post_Like_result = reader.ReadToEnd();
                _JSON_Post_Like_result = _JSON_Post_Like_result.Replace("\n", "");

                // Splitting on double quotes turns {"status":"OK"} into {, status, :, OK, }, so
                // the value sits two tokens after the key. A body with no status key leaves the
                // loop and counts as success. A status key with fewer than two tokens after it
                // throws and is reported as LikeError.
                words = _JSON_Post_Like_result.Split(delimiterChars);

                for (int i = 0; i < words.Length; ++i)
                {
                    if (words[i].Equals("status"))
                    {
                        if (words[i + 2].Equals("OK"))
                        {
                            break;
                        }
                        else
                        {
                            _data.PostLikeResult = "LikeError";
                            GALRALIO_SNS_Close_Like();
                            return;
                        }
                    }
                }
            }
            catch (Exception)
            {
                _data.PostLikeResult = "LikeError";
                GALRALIO_SNS_Close_Like();
                return;
            }

            // Resources are released before success is written, so a reader that sees success
            // finds the request already closed.
            GALRALIO_SNS_Close_Like();
            _data.PostLikeResult = "success";            
        }

        private void GALRALIO_SNS_Close_Like()
        {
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
