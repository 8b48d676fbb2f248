/*
 * Builds the fb photo calls from a shared GALRALIO_SNS_Data keyed by PhotoID: fetching the photo's
 * big URL, fetching its comments page by page, and posting a comment on it. Each URL goes to a
 * GALRALIO_SNS_Request that answers later into the result field for that call, after storing any
 * requested columns. Each method returns only whether the request was started, and the caller
 * polls the matching result field.
 */
using System;
using System.Net;

namespace TelvaRa
{
    public class GALRALIO_SNS_Photo
    {
        #region Fields

        private GALRALIO_SNS_Data _data;

        private static readonly string DEFAULT_FB_GET_PHOTO_URL
            = "https://sns.example/isa/fb/GetPhoto?";
        private static readonly string DEFAULT_FB_GET_PHOTO_CMT_URL
            = "https://sns.example/isa/fb/GetPhotoComment?";
        private static readonly string DEFAULT_FB_POST_PHOTO_CMT_URL
            = "https://sns.example/isa/fb/PostPhotoComment?";

        private string _URL_FB_get_photo;
        private string _URL_FB_get_photo_cmt;
        private string _URL_FB_post_photo_cmt;

        #endregion

        #region Constructor

        public GALRALIO_SNS_Photo(GALRALIO_SNS_Data data)
        {
            _data = data;
        }

        #endregion

        #region Methods

        // FBGetPhoto: the photo's big URL
        public bool GALRALIO_SNS_FB_GetPhoto()
        {
            _URL_FB_get_photo = GALRALIO_SNS_Host.URL(DEFAULT_FB_GET_PHOTO_URL) + "n=" + _data.RandomVal + "&" +
                "nSessionKey=" + _data.SessionKey + "&" +
                "sPhotoId=" + _data.PhotoID + "&" +
                "sid=" + _data.SessionID + "&" +
                "ts=" + _data.Time_Stamp;

            // With one key the request yields one column, and list[0] keeps just that array, so
            // FBGetPhoto is a flat array of every sBigUrl value after the status word.
            return new GALRALIO_SNS_Request(_data, delegate(string result) { _data.GetPhotoResult = result; },
                "GetPhotoError", new string[] { "sBigUrl" },
                delegate(string[][] list) { _data.FBGetPhoto = list[0]; }).GALRALIO_SNS_Get(_URL_FB_get_photo);
        }

        // FBGetPhotoCmt: comment id, real name, comment, time
        public bool GALRALIO_SNS_FB_GetPhotoCmt()
        {
            // Like the feed comments, this is paged with a fixed size of 100, but it is keyed by
            // PhotoID instead of a feed id.
            _URL_FB_get_photo_cmt = GALRALIO_SNS_Host.URL(DEFAULT_FB_GET_PHOTO_CMT_URL) + "n=" + _data.RandomVal + "&" +
                "nPageNum=" + _data.PageNum + "&" +
                "nPageSize=100" + "&" +
                "nSessionKey=" + _data.SessionKey + "&" +
                "sPhotoId=" + _data.PhotoID + "&" +
                "sid=" + _data.SessionID + "&" +
                "ts=" + _data.Time_Stamp;

            // The key order gives FBGetPhotoCmt its columns: comment id, real name, comment, time.
            // nTime is read as an unquoted number.
            return new GALRALIO_SNS_Request(_data, delegate(string result) { _data.GetPhotoCmtResult = result; },
                "GetPhotoCmtError", new string[] { "sCommentId", "sRealName", "sComment", "nTime" },
                delegate(string[][] list) { _data.FBGetPhotoCmt = list; }).GALRALIO_SNS_Get(_URL_FB_get_photo_cmt);
        }

        public bool GALRALIO_SNS_FB_PostPhotoCmt()
        {
            _URL_FB_post_photo_cmt = GALRALIO_SNS_Host.URL(DEFAULT_FB_POST_PHOTO_CMT_URL) + "n=" + _data.RandomVal + "&" +
                "nSessionKey=" + _data.SessionKey + "&" +
                "sComment=" + WebUtility.UrlEncode(_data.FeedValue) + "&" +
                "sPhotoId=" + _data.PhotoID + "&" +
                "sid=" + _data.SessionID + "&" +
                "ts=" + _data.Time_Stamp;

            // No keys and no values setter: only PostPhotoCmtResult changes, to "success",
            // "PostPhotoCmtError", "Connection Error" or "cancel".
            return new GALRALIO_SNS_Request(_data, delegate(string result) { _data.PostPhotoCmtResult = result; },
                "PostPhotoCmtError", new string[0], null).GALRALIO_SNS_Get(_URL_FB_post_photo_cmt);
        }

        #endregion
    }
}
