/*
 * Fetches one page of the fb feed or the tw timeline. Both methods share one URL builder and
 * differ only in base address, key list and the data field that takes the columns. The answer
 * arrives later through GALRALIO_SNS_Request, which stores the columns before GetListResult turns
 * "success", so a caller polling that field can read the list once it does.
 */
using System;

namespace TelvaRa
{
    public class GALRALIO_SNS_GetList
    {
        #region Fields

        private GALRALIO_SNS_Data _data;

        private static readonly string DEFAULT_FB_GETLIST_URL
            = "https://sns.example/isa/fb/GetLiveFeed?";
        private static readonly string DEFAULT_TW_GETLIST_URL
            = "https://sns.example/isa/tw/GetTweetAll?";

        private string _URL_GetList;

        #endregion

        #region Constructor

        public GALRALIO_SNS_GetList(GALRALIO_SNS_Data data)
        {
            _data = data;
        }

        #endregion

        #region Methods

        // FBGetList: feed id, real name, image, feed, time, like count
        public bool GALRALIO_SNS_FB_GetList()
        {
            // The builder stores into _URL_GetList, which the request below reads, so the build
            // has to come first.
            GALRALIO_SNS_Build_GetList(DEFAULT_FB_GETLIST_URL);

            return new GALRALIO_SNS_Request(_data,
                delegate(string result) { _data.GetListResult = result; }, "GetListError",
                new string[] { "sFeedId", "sRealName", "sImg", "sFeed", "nTime", "nLikeCount" },
                delegate(string[][] list) { _data.FBGetList = list; }).GALRALIO_SNS_Get(_URL_GetList);
        }

        // TWGetList: as GALRALIO_SNS_GetListbyID shapes it
        public bool GALRALIO_SNS_TW_GetList()
        {
            GALRALIO_SNS_Build_GetList(DEFAULT_TW_GETLIST_URL);

            return new GALRALIO_SNS_Request(_data,
                delegate(string result) { _data.GetListResult = result; }, "GetListError",
                new string[] { "sTweetId", "sRealName", "sImg", "sTweet", "nTime", "sNickName" },
                delegate(string[][] list) { _data.TWGetList = list; }).GALRALIO_SNS_Get(_URL_GetList);
        }

        private void GALRALIO_SNS_Build_GetList(string url)
        {
            // Unlike the comment URLs, no feed id goes in: only the page, a fixed size of 100 and
            // the session values.
            _URL_GetList = GALRALIO_SNS_Host.URL(url) + "n=" + _data.RandomVal + "&" +
                "nPageNum=" + _data.PageNum + "&" +
                "nPageSize=100" + "&" +
                "nSessionKey=" + _data.SessionKey + "&" +
                "sid=" + _data.SessionID + "&" +
                "ts=" + _data.Time_Stamp;
        }

        #endregion
    }
}
