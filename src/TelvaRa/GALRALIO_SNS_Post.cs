/*
 * Posts a feed entry or a tweet through the SNS gateway. The text in FeedValue is URL-encoded, the
 * owner is UserID, and the session values from login are added. Both methods write PostResult, so
 * posts made at the same time on one data object share that field.
 */
using System;
using System.Net;

namespace TelvaRa
{
    public class GALRALIO_SNS_Post
    {
        #region Fields

        private GALRALIO_SNS_Data _data;

        private static readonly string DEFAULT_FB_POST_URL
            = "https://sns.example/isa/fb/PostFeed?";
        private static readonly string DEFAULT_TW_POST_URL
            = "https://sns.example/isa/tw/PostTweet?";

        private string _URL_FB_post;
        private string _URL_TW_post;

        #endregion

        #region Constructor

        public GALRALIO_SNS_Post(GALRALIO_SNS_Data data)
        {
            _data = data;
        }

        #endregion

        #region Methods

        public bool GALRALIO_SNS_FB_Post()
        {
            // The parameter names follow ordinal order, as in every URL built by these SNS
            // classes. Only the text is encoded.
            _URL_FB_post = GALRALIO_SNS_Host.URL(DEFAULT_FB_POST_URL) + "n=" + _data.RandomVal + "&" +
                "nSessionKey=" + _data.SessionKey + "&" +
                "sFeed=" + WebUtility.UrlEncode(_data.FeedValue) + "&" +
                "sOwnerId=" + _data.UserID + "&" +
                "sid=" + _data.SessionID + "&" +
                "ts=" + _data.Time_Stamp;

            // Nothing is read back: PostResult becomes "success", "PostError", "Connection Error"
            // or "cancel".
            return new GALRALIO_SNS_Request(_data, delegate(string result) { _data.PostResult = result; },
                "PostError", new string[0], null).GALRALIO_SNS_Get(_URL_FB_post);
        }

        public bool GALRALIO_SNS_TW_Post()
        {
            _URL_TW_post = GALRALIO_SNS_Host.URL(DEFAULT_TW_POST_URL) + "n=" + _data.RandomVal + "&" +
                "nSessionKey=" + _data.SessionKey + "&" +
                "sOwnerId=" + _data.UserID + "&" +
                "sTweet=" + WebUtility.UrlEncode(_data.FeedValue) + "&" +
                "sid=" + _data.SessionID + "&" +
                "ts=" + _data.Time_Stamp;

            // Same outcome words as the fb post, written to the same PostResult field.
            return new GALRALIO_SNS_Request(_data, delegate(string result) { _data.PostResult = result; },
                "PostError", new string[0], null).GALRALIO_SNS_Get(_URL_TW_post);
        }

        #endregion
    }
}
