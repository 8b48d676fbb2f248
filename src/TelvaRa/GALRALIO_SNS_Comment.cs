/*
 * Builds the comment URLs for the SNS gateway from one shared GALRALIO_SNS_Data and hands each URL
 * to a GALRALIO_SNS_Request, which answers later into the data's result fields. Posting an fb
 * comment or a tw reply reads no values back. Fetching fb comments fills GetCmt with one array per
 * key. Each method returns whether the request was started, not whether it succeeded. The caller
 * fills the data's session and feed fields first and watches the result field afterwards.
 */
using System;
using System.Net;

namespace TelvaRa
{
    public class GALRALIO_SNS_Comment
    {
        #region Fields

        private GALRALIO_SNS_Data _data;

        /// <summary>
        /// GALRALIO_SNS_Host.URL swaps the scheme and host of these fixed addresses for BaseURL
        /// when one is set, keeping the path and query.
        /// </summary>
        private static readonly string DEFAULT_FB_POST_CMT_URL
            = "https://sns.example/isa/fb/PostComment?";
        private static readonly string DEFAULT_TW_POST_CMT_URL
            = "https://sns.example/isa/tw/PostReply?";
        private static readonly string DEFAULT_FB_GET_CMT_URL
            = "https://sns.example/isa/fb/GetComment?";

        private string _URL_FB_post_cmt;
        private string _URL_TW_post_cmt;
        private string _URL_FB_get_cmt;

        #endregion

        #region Constructor

        public GALRALIO_SNS_Comment(GALRALIO_SNS_Data data)
        {
            _data = data;
        }

        #endregion

        #region Methods

        public bool GALRALIO_SNS_FB_PostCmt()
        {
            // Only the comment text is URL-encoded; the random value, session key, feed id,
            // session id and timestamp are inserted as they are.
            _URL_FB_post_cmt = GALRALIO_SNS_Host.URL(DEFAULT_FB_POST_CMT_URL) + "n=" + _data.RandomVal + "&" +
                "nSessionKey=" + _data.SessionKey + "&" +
                "sComment=" + WebUtility.UrlEncode(_data.FeedValue) + "&" +
                "sFeedId=" + _data.FeedID + "&" +
                "sid=" + _data.SessionID + "&" +
                "ts=" + _data.Time_Stamp;

            // With an empty key list and no values setter, only PostCmtResult changes: to
            // "success", "PostCmtError", "Connection Error" or "cancel".
            return new GALRALIO_SNS_Request(_data, delegate(string result) { _data.PostCmtResult = result; },
                "PostCmtError", new string[0], null).GALRALIO_SNS_Get(_URL_FB_post_cmt);
        }

        // a reply names the one it answers: "@RealName text"
        public bool GALRALIO_SNS_TW_PostCmt()
        {
            // The mention and the text are encoded together, so the "@" and the space after the
            // name are escaped as well.
            _URL_TW_post_cmt = GALRALIO_SNS_Host.URL(DEFAULT_TW_POST_CMT_URL) + "n=" + _data.RandomVal + "&" +
                "nSessionKey=" + _data.SessionKey + "&" +
                "sTweet=" + WebUtility.UrlEncode("@" + _data.RealName + " " + _data.FeedValue) + "&" +
                "sTweetId=" + _data.FeedID + "&" +
                "sid=" + _data.SessionID + "&" +
                "ts=" + _data.Time_Stamp;

            return new GALRALIO_SNS_Request(_data, delegate(string result) { _data.PostCmtResult = result; },
                "PostCmtError", new string[0], null).GALRALIO_SNS_Get(_URL_TW_post_cmt);
        }

        // GetCmt: comment id, real name, comment, time
        public bool GALRALIO_SNS_FB_GetCmt()
        {
            // Page size is fixed at 100, and PageNum picks which page of the feed's comments comes
            // back.
            _URL_FB_get_cmt = GALRALIO_SNS_Host.URL(DEFAULT_FB_GET_CMT_URL) + "n=" + _data.RandomVal + "&" +
                "nPageNum=" + _data.PageNum + "&" +
                "nPageSize=100" + "&" +
                "nSessionKey=" + _data.SessionKey + "&" +
                "sFeedId=" + _data.FeedID + "&" +
                "sid=" + _data.SessionID + "&" +
                "ts=" + _data.Time_Stamp;

            // The order of the keys sets the column order of GetCmt. nTime starts with n, so it is
            // read as an unquoted number.
            return new GALRALIO_SNS_Request(_data, delegate(string result) { _data.GetCmtResult = result; },
                "GetCmtError", new string[] { "sCommentId", "sRealName", "sComment", "nTime" },
                delegate(string[][] list) { _data.GetCmt = list; }).GALRALIO_SNS_Get(_URL_FB_get_cmt);
        }

        #endregion
    }
}
