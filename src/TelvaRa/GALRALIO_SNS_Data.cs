/*
 * Holds every input and result of the SNS requests as plain get/set properties over private
 * fields, with no checks or conversion. The manager keeps one instance and fills the request
 * fields before each call: credentials, session values, random value, timestamp, feed or photo
 * ids, page number and type codes. It then hands that same instance to the worker object for the
 * operation. Workers write status strings into the result properties, for example the like request
 * writes PostLikeResult, and the manager reads results and list arrays back through its accessors.
 * AllCancel flows the other way, so a cancel raised on the manager reaches a request already
 * running.
 */
using System;

namespace TelvaRa
{
    /// <summary>
    /// Nothing here is synchronized. The like request's response handler writes into this object
    /// from an asynchronous web request callback while the manager reads the same properties, so a
    /// result read too early is still the empty string from the initializer or from Initialize.
    /// </summary>
    public class GALRALIO_SNS_Data
    {
        /// <summary>
        /// Initialize
        /// </summary>
        public void GALRALIO_SNS_Data_Initialize()
        {
            // Resets each request input and result string to empty, the three integer codes to
            // zero and five of the list arrays to null, the same values the field initializers
            // give them. AllCancel also goes back to empty, which is neither the cancel marker nor
            // the value the manager sets when a request starts.
            _loginid = string.Empty;
            _password = string.Empty;
            _feedvalue = string.Empty;
            _sessionid = string.Empty;
            _sessionkey = string.Empty;
            _time_stamp = string.Empty;
            _userid = string.Empty;
            _photoid = string.Empty;
            _feedid = string.Empty;
            _ownername = string.Empty;
            _randvalue = string.Empty;
            _realName = string.Empty;
            _likeMark = string.Empty;
            _type = 0;
            _api_type = 0;
            _pageNum = 0;

            //RESULT
            _activeResult = string.Empty;
            _authResult = string.Empty;
            _loginResult = string.Empty;
            _postResult = string.Empty;
            _getListResult = string.Empty;
            _getListbyIDResult = string.Empty;
            _getPhotoResult = string.Empty;
            _getPhotoCmtResult = string.Empty;
            _postPhotoCmtResult = string.Empty;
            _getCmtResult = string.Empty;
            _postCmtResult = string.Empty;
            _postLikeResult = string.Empty;
            _getProfileResult = string.Empty;

            //GET
            FBGetList = null;
            TWGetList = null;
            GetCmt = null;
            FBGetPhoto = null;
            FBGetPhotoCmt = null;

            //CANCEL
            _allCancel = string.Empty;           
        }

        public string LoginID
        {
            get{ return _loginid;}
            set{ _loginid = value; }
        }

        public string Password
        {
            get{ return _password; }
            set{ _password = value; }
        }

        public string PhotoID
        {
            get{ return _photoid; }
            set{ _photoid = value; }
        }

        public string FeedID
        {
            get{ return _feedid; }
            set{ _feedid = value; }
        }

        /// <summary>
        /// The manager sets this to four digits followed by six zeros, for example 4821000000, and
        /// the like request sends it as the n parameter.
        /// </summary>
        public string RandomVal
        {
            get{ return _randvalue; }
            set{ _randvalue = value; }
        }

        public string LikeMark
        {
            get { return _likeMark; }
            set { _likeMark = value; }
        }

        /// <summary>
        /// Raw network code that the manager compares with GALRALIO_SNS_Type constants; nothing
        /// here limits it to the codes the manager accepts.
        /// </summary>
        public int Type
        {
            get{ return _type;  }
            set{ _type = value; }
        }

        /// <summary>
        /// Operation code set by the manager before each call: 0 login, 1 post, 2 list, 3 photo, 4
        /// photo comments, 5 comments, 6 comment post, 7 photo comment post.
        /// </summary>
        public int API_Type
        {
            get{ return _api_type; }
            set{ _api_type = value; }
        }

        public int PageNum
        {
            get{ return _pageNum; }
            set{ _pageNum = value; }
        }

        public string FeedValue
        {
            get{ return _feedvalue; }
            set{ _feedvalue = value; }
        }

        public string SessionID
        {
            get{ return _sessionid; }
            set{ _sessionid = value; }
        }

        public string SessionKey
        {
            get{ return _sessionkey; }
            set{ _sessionkey = value; }
        }

        /// <summary>
        /// Whole seconds since the Unix epoch as a decimal string, written by the manager and sent
        /// as the ts parameter of the like request.
        /// </summary>
        public string Time_Stamp
        {
            get{ return _time_stamp; }
            set{ _time_stamp = value; }
        }

        public string UserID
        {
            get{ return _userid; }
            set{ _userid = value; }
        }

        public string RealName
        {
            get{ return _realName; }
            set{ _realName = value; }
        }

        /// <summary>
        /// The array properties return and store the array reference itself, so changing an element
        /// through a returned array changes what every later reader of this object sees; arrays
        /// with no stored value read as null.
        /// </summary>
        public string[][] FBGetList
        {
            get { return Get_FBList; }
            set { Get_FBList = value; }
        }

        public string[][] TWGetList
        {
            get { return Get_TWList; }
            set { Get_TWList = value; }
        }

        public string[][] GetCmt
        {
            get { return Get_Cmt; }
            set { Get_Cmt = value; }
        }

        public string OwnerName
        {
            get{ return _ownername; }
            set{ _ownername = value; }
        }

        public string[] FBGetPhoto
        {
            get { return Get_FBPhotoURL; }
            set { Get_FBPhotoURL = value; }
        }

        public string[][] FBGetPhotoCmt
        {
            get { return Get_FBPhotoCmt; }
            set { Get_FBPhotoCmt = value; }
        }

        public string[] Login
        {
            get { return Get_Login; }
            set { Get_Login = value; }
        }

        public string ActiveResult
        {
            get{ return _activeResult; }
            set{ _activeResult = value; }
        }

        public string AuthResult
        {
            get{ return _authResult; }
            set{ _authResult = value; }
        }

        public string LoginResult
        {
            get{ return _loginResult; }
            set{ _loginResult = value; }
        }

        public string PostResult
        {
            get{ return _postResult; }
            set{ _postResult = value; }
        }

        public string GetListResult
        {
            get{ return _getListResult; }
            set{ _getListResult = value; }
        }

        public string GetListbyIDResult
        {
            get{ return _getListbyIDResult; }
            set{ _getListbyIDResult = value; }
        }

        public string GetPhotoResult
        {
            get{ return _getPhotoResult; }
            set{ _getPhotoResult = value; }
        }

        public string GetPhotoCmtResult
        {
            get{ return _getPhotoCmtResult; }
            set{ _getPhotoCmtResult = value; }
        }

        public string PostPhotoCmtResult
        {
            get{ return _postPhotoCmtResult; }
            set{ _postPhotoCmtResult = value; }
        }

        public string GetCmtResult
        {
            get{ return _getCmtResult; }
            set{ _getCmtResult = value; }
        }

        public string PostCmtResult
        {
            get{ return _postCmtResult; }
            set{ _postCmtResult = value; }
        }

        /// <summary>
        /// Stays empty until the like request finishes or fails; it then holds success, cancel,
        /// Connection Error or LikeError.
        /// </summary>
        public string PostLikeResult
        {
            get { return _postLikeResult; }
            set { _postLikeResult = value; }
        }

        public string GetProfileResult
        {
            get { return _getProfileResult; }
            set { _getProfileResult = value; }
        }

        /// <summary>
        /// Shared cancel flag. The manager writes cancel to stop work and true when a new request
        /// starts. The like request compares it with cancel exactly, both before sending and when
        /// its response arrives, so any other value, including empty, lets it proceed.
        /// </summary>
        public string AllCancel
         {
            get{ return _allCancel; }
            set{ _allCancel = value; }
        }

        /////////////////////
        // PRIVATE FIELDS
        /////////////////////
        private string _loginid     = string.Empty;
        private string _password    = string.Empty;
        private string _feedvalue   = string.Empty;
        private string _sessionid   = string.Empty;
        private string _sessionkey  = string.Empty;
        private string _time_stamp  = string.Empty;
        private string _userid      = string.Empty;
        private string _photoid     = string.Empty;
        private string _feedid      = string.Empty;
        private string _ownername   = string.Empty;
        private string _randvalue   = string.Empty;
        private string _realName    = string.Empty;
        private string _likeMark    = string.Empty;

        /// <summary>
        /// Integer codes start at zero, the same value Initialize restores.
        /// </summary>
        private int _type       = 0;
        private int _api_type   = 0;
        private int _pageNum    = 0;

        //RESULT
        private string _activeResult        = string.Empty;
        private string _authResult          = string.Empty;
        private string _loginResult         = string.Empty;
        private string _postResult          = string.Empty;
        private string _getListResult       = string.Empty;
        private string _getListbyIDResult   = string.Empty;
        private string _getPhotoResult      = string.Empty;
        private string _getPhotoCmtResult   = string.Empty;
        private string _postPhotoCmtResult  = string.Empty;
        private string _getCmtResult        = string.Empty;
        private string _postCmtResult       = string.Empty;
        private string _postLikeResult      = string.Empty;
        private string _getProfileResult    = string.Empty;        

        //GET
        private string[][] Get_FBList;
        private string[][] Get_TWList;
        private string[][] Get_Cmt;
        private string[] Get_FBPhotoURL;
        private string[][] Get_FBPhotoCmt;
        private string[] Get_Login;

        //CANCEL
        private string _allCancel   = string.Empty;

 
    }

}
