/*
 * Requests one page of tweets over an asynchronous HTTP GET and turns the reply into six parallel
 * string arrays on the shared data object. GALRALIO_SNS_TW_GetListbyID builds the query from
 * session fields held in _data and starts the request, and responseTW_GetListbyIDHandler later
 * reads and scans the reply. Both methods check the AllCancel flag first. Every cancel, error or
 * success path ends in GALRALIO_SNS_Close_GetListbyID. Callers learn the outcome only through
 * GetListbyIDResult.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Net;


namespace TelvaRa
{
    public class GALRALIO_SNS_GetListbyID
    {

        private static readonly string DEFAULT_FB_GETLISTBYID_URL = "https://sns.example/isa/fb/GetLiveFeed?";
	    private static readonly string DEFAULT_TWITTER_GETLISTBYID_URL = "https://sns.example/isa/tw/GetTweetAllById?";

        /// <summary>
        /// Shared with the caller: read for the cancel flag, page and session values, and written
        /// with TWGetList and GetListbyIDResult.
        /// </summary>
        private GALRALIO_SNS_Data _data = null;


        // Json, JSONp 
        private string _JSON_GetList_result = string.Empty;


        // Build URL - Facebook -
        private string _URL_FB_GetListbyID_Body	= string.Empty;
		private string _URL_FB_GetListbyID =GALRALIO_SNS_Host.URL(DEFAULT_FB_GETLISTBYID_URL);


        // Build URL - Twitter -
        private string _URL_TW_GetListbyID_Body = string.Empty;
        /// <summary>
        /// Base address is resolved once, when the instance is created; query parameters are
        /// appended to it later.
        /// </summary>
        private string _URL_TW_GetListbyID = GALRALIO_SNS_Host.URL(DEFAULT_TWITTER_GETLISTBYID_URL);


        // for HttpWebResponse
        HttpWebRequest request;
        /// <summary>
        /// Kept in fields so the close method can release them from either the starting method or
        /// the callback.
        /// </summary>
        HttpWebResponse response;
        System.IO.StreamReader reader;


        /// <summary>
        /// The data reference is stored unchecked, so a null argument fails only at the first
        /// member access.
        /// </summary>
        public GALRALIO_SNS_GetListbyID(GALRALIO_SNS_Data data) 
        {
            _data = data;
        }


		#region getListById TW

        public void GALRALIO_SNS_TW_GetListbyID()
        {
            if (_data.AllCancel.Equals("cancel"))
            {
                _data.GetListbyIDResult = "cancel";
                GALRALIO_SNS_Close_GetListbyID();
            }
            else
            {
                // Page size is fixed at 100; the page number, random value, session key and id,
                // and timestamp all come from _data.
                _URL_TW_GetListbyID = _URL_TW_GetListbyID + "n=" + _data.RandomVal + "&nPageNum=" + _data.PageNum + "&nPageSize=100" + "&nSessionKey=" + _data.SessionKey + "&sid=" + _data.SessionID + "&ts=" + _data.Time_Stamp;

                try
                {
                    request = WebRequest.Create(_URL_TW_GetListbyID) as HttpWebRequest;
                    // Returns at once; the request object is passed as state so the callback can
                    // end the same request.
                    request.BeginGetResponse(new AsyncCallback(responseTW_GetListbyIDHandler), request);
                }
                catch (Exception)
                {
                    // Only failures while creating or starting the request land here; network or
                    // HTTP errors surface later, in EndGetResponse inside the callback.
                    _data.GetListbyIDResult = "Connection Error";
                    GALRALIO_SNS_Close_GetListbyID();
                }
            }

        }


        /*-------------------------------------------------------------------
		// get data from service server
		// transform to json data  
		// close HTTPRequest
		//-------------------------------------------------------------------*/
        private void responseTW_GetListbyIDHandler(IAsyncResult asyncResult)
        {
            // Checked again because cancel may have been set while the request was pending.
            if (_data.AllCancel.Equals("cancel"))
            {
                _data.GetListbyIDResult = "cancel";
                GALRALIO_SNS_Close_GetListbyID();
            }
            else
            {
                try
                {
                    request = (HttpWebRequest)asyncResult.AsyncState;
                    response = (HttpWebResponse)request.EndGetResponse(asyncResult);

                    reader = new System.IO.StreamReader(response.GetResponseStream());

                    _JSON_GetList_result = reader.ReadToEnd();
                    // Newlines are stripped before tokenizing the body.
                    _JSON_GetList_result = _JSON_GetList_result.Replace("\n", "");


                    // Each key is read as the token two places after it, so words[i + 2] is its
                    // value; an index past the end throws and is reported as GetListError.
                    string[] words = GALRALIO_SNS_Request.SplitAnswer(_JSON_GetList_result);

                    List<string> tweetId = new List<string>();
                    List<string> nickName = new List<string>();
                    List<string> realName = new List<string>();
                    List<string> imgPath = new List<string>();
                    List<string> tweet = new List<string>();
                    List<string> nTime = new List<string>();

                    for (int i = 0; i < words.Length; i++)
                    {
                        // Only the first status token decides the outcome; if none appears, all
                        // arrays stay empty and the result is still success.
                        if (words[i].Equals("status"))
                        {
                            if (words[i + 2].Equals("OK"))
                            {
                                // Keys are collected independently, so entry k lines up across
                                // lists only if every record carries all six keys.
                                for (int index = i; index < words.Length; index = index + 1)
                                {
                                    if (words[index].Equals("sTweetId"))
                                    {
                                        tweetId.Add(words[index + 2]);
                                    }
                                    else if (words[index].Equals("sNickName"))
                                    {
                                        nickName.Add(words[index + 2]);
                                    }
                                    else if (words[index].Equals("sRealName"))
                                    {
                                        realName.Add(words[index + 2]);
                                    }
                                    else if (words[index].Equals("sImg"))
                                    {
                                        imgPath.Add(words[index + 2]);
                                    }
                                    else if (words[index].Equals("sTweet"))
                                    {
                                        tweet.Add(words[index + 2]);
                                    }
                                    else if (words[index].Equals("nTime"))
                                    {
                                        // The time value is taken from the very next token, with
                                        // colon, comma and spaces removed: a token ": 1234,"
                                        // becomes "1234".
                                        nTime.Add(words[index + 1].Replace(": ", "").Replace(",", "").Trim());
                                    }
                                }
                                // Leaves the outer loop, so any later status tokens are ignored.
                                break;
                            }
                            else
                            {
                                // Server 결과 에러일 시
                                _data.GetListbyIDResult = "GetListError";
                                GALRALIO_SNS_Close_GetListbyID();
                                return;
                            }
                        }
                    }

                    // Setting TW_GetList array
                    _data.TWGetList = new string[6][];
                    // Slot order is id, real name, image, text, time, nickname, which differs from
                    // the order keys are matched above.
                    _data.TWGetList[0] = tweetId.ToArray();
                    _data.TWGetList[1] = realName.ToArray();
                    _data.TWGetList[2] = imgPath.ToArray();
                    _data.TWGetList[3] = tweet.ToArray();
                    _data.TWGetList[4] = nTime.ToArray();
                    _data.TWGetList[5] = nickName.ToArray();

                }
                catch (Exception)
                {
                    _data.GetListbyIDResult = "GetListError";
                    GALRALIO_SNS_Close_GetListbyID();
                    return;
                }

                // Resources are released before success is published; on cancel and error paths
                // the result is set before closing.
                GALRALIO_SNS_Close_GetListbyID();

                _data.GetListbyIDResult = "success";

            }
        }

        #endregion

		/*-------------------------------------------------------------------
		// close HTTPRequest
		//-------------------------------------------------------------------*/
		private void GALRALIO_SNS_Close_GetListbyID()
		{
			// Each field may still be null if the call ended before that object was created.
			if (request != null)
			{
				request.Abort();
			}

			if (response != null)
			{
				response.Close();
			}

			if (reader != null)
			{
				reader.Dispose();
			}
		}
    }
}
