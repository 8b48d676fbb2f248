/*
 * Gives callers the SNS operations through methods that return strings. Each method checks its
 * arguments, fills the single shared data object and passes it to a worker object for the chosen
 * operation. A request method generates a random value and, except for login, a Unix timestamp; it
 * sets the cancel flag to true, records the operation code and starts the worker. It returns
 * success once the worker has started, not when it finishes. Results arrive later in the data
 * object and are read through the *_Result and list accessors, so a caller starts an operation,
 * waits or polls, then reads its outcome. Cancel sets the flag that running requests check.
 */
using System;


namespace TelvaRa
{
    public class GALRALIO_SNS_Mgr
    {
        /* Public Enum */
        public enum SNS_Type
        {
            /// <summary>
            /// Members take 0, 1 and 2 in declaration order, but the methods below take plain ints
            /// and compare them with GALRALIO_SNS_Type constants, not with this enum.
            /// </summary>
            FACEBOOK,
            TWITTER,
            WINDOWSLIVE
        }
        /// <summary>
        /// One data object serves the whole manager and every worker it creates, so starting a new
        /// request overwrites the inputs of any request still running.
        /// </summary>
        private GALRALIO_SNS_Data _data;
        /// <summary>
        /// Reused for every request, so consecutive calls draw successive values from one sequence.
        /// </summary>
        private Random _random;

        /* Constructor */
        public GALRALIO_SNS_Mgr()
        {
            _data       = new GALRALIO_SNS_Data();
            _random     = new Random();
        }

        /* Public Methods */
        public string GALRALIO_SNS_Mgr_Cancel()
        {
            // Only raises the flag. The like request checks it before sending and again when its
            // response arrives, and the next request method that runs sets it back to true.
            _data.AllCancel = "cancel";
            return "success";
        }

        /// <summary>
        /// Intializing GALRALIO_SNS_Data instance.
        /// </summary>
        /// <returns>Return with success if succeed.</returns>
        public string GALRALIO_SNS_Mgr_Initial()
        {
            // Always returns success; the reset also clears the cancel flag to empty.
            _data.GALRALIO_SNS_Data_Initialize();
            return "success";
        }

        public string GALRALIO_SNS_Mgr_PostLike(string username,string password, string likemark,string feedid, string sessionkey,
            string sessionid)
        {
            //Input Param Check
            if (feedid.Equals("") || username.Equals("") || password.Equals("") || sessionkey.Equals("") || sessionid.Equals(""))
            {
                // An empty feed id, user name, password, session key or session id fails before
                // anything is stored. The like mark is not checked.
                return "fail";
            }

            //Creating Random Value.
            _data.RandomVal = Convert.ToString(_random.Next(1000, 9999));
            // Next(1000, 9999) yields 1000 to 9998, so the result is always ten digits; 4821
            // becomes 4821000000.
            _data.RandomVal += "000000";

            //Creating Time Stamp Value.
            TimeSpan sinceEpoch = DateTime.UtcNow - new DateTime(1970, 1, 1);
            // Convert.ToUInt64 rounds the double seconds to the nearest whole number, so 12.6
            // seconds past the epoch gives 13.
            _data.Time_Stamp = Convert.ToString(Convert.ToUInt64(sinceEpoch.TotalSeconds));
         
            //Setting Data.
            _data.LoginID = username;
            _data.Password = password;           
            // Writing true clears any earlier cancel, so a cancel only affects requests already
            // running when it was issued.
            _data.AllCancel = "true";
            _data.LikeMark = likemark;
            _data.FeedID = feedid;
            _data.SessionKey = sessionkey;
            _data.SessionID = sessionid;

            GALRALIO_SNS_Like like = new GALRALIO_SNS_Like(_data);
            // The returned bool is ignored, so a start failure is visible only as Connection Error
            // in PostLikeResult.
            like.GALRALIO_SNS_FB_Like();

            return "success";
        }


        public string GALRALIO_SNS_Mgr_PostPhotoCmt(string username, string password, string photoid, string feed,
            string sessionkey, string sessionid)
        {
            //Input Param Check
            if (photoid.Equals("") || username.Equals("") || password.Equals("") || sessionkey.Equals("")
                || sessionid.Equals(""))
            {
                return "fail";
            }

            //Creating Random Value.
            _data.RandomVal = Convert.ToString(_random.Next(1000, 9999));
            _data.RandomVal += "000000";

            //Creating Time Stamp Value.
            TimeSpan sinceEpoch = DateTime.UtcNow - new DateTime(1970, 1, 1);
            _data.Time_Stamp = Convert.ToString(Convert.ToUInt64(sinceEpoch.TotalSeconds));

            //Setting Data.
            _data.LoginID = username;
            _data.Password = password;
            _data.FeedValue = feed;
            _data.Type = GALRALIO_SNS_Type.Facebook;
            _data.AllCancel = "true";
            _data.PhotoID = photoid;
            _data.API_Type = 7; //POST Photo
            _data.SessionKey = sessionkey;
            _data.SessionID = sessionid;

            GALRALIO_SNS_Photo photo = new GALRALIO_SNS_Photo(_data);
            photo.GALRALIO_SNS_FB_PostPhotoCmt();         
            
            return "success";
        }

        public string GALRALIO_SNS_Mgr_PostCmt(string username, string password, int type, string feedid, string feed, string realName,
            string sessionkey, string sessionid)
        {
            //Input Param Check
            if (feedid.Equals("") || username.Equals("") || password.Equals("") || sessionkey.Equals("") 
                || sessionid.Equals(""))
            {
                return "fail";
            }

            //Creating Random Value.
            _data.RandomVal = Convert.ToString(_random.Next(1000, 9999));
            // Each request method draws a fresh random value and timestamp, so retrying the same
            // call stores different RandomVal and Time_Stamp values.
            _data.RandomVal += "000000";

            //Creating Time Stamp Value.
            TimeSpan sinceEpoch = DateTime.UtcNow - new DateTime(1970, 1, 1);
            _data.Time_Stamp = Convert.ToString(Convert.ToUInt64(sinceEpoch.TotalSeconds));

            //Setting Data.
            _data.LoginID = username;
            _data.Password = password;
            _data.Type = type;
            _data.FeedValue = feed;
            _data.AllCancel = "true";
            _data.FeedID = feedid;
            _data.API_Type = 6; //POST CMT
            _data.SessionKey = sessionkey;
            _data.SessionID = sessionid;

            GALRALIO_SNS_Comment comment = new GALRALIO_SNS_Comment(_data);

            // Any type other than the Facebook constant takes the Twitter branch.
            if (type == GALRALIO_SNS_Type.Facebook)
            {
                comment.GALRALIO_SNS_FB_PostCmt();
            }
            else //Twitter
            {
                // Only the Twitter branch needs a real name. An empty one fails after the inputs,
                // including the cancel flag, have already been written.
                if (realName.Equals(""))
                {
                    return "fail";
                }
                _data.RealName = realName;
                comment.GALRALIO_SNS_TW_PostCmt();
            }

            return "success";
        }

        public string GALRALIO_SNS_Mgr_GetCmt(string username, string password, int type, string feedid, int pagenum,string sessionkey,
            string sessionid)
        {
            //Input Param Check
            if (feedid.Equals("") || username.Equals("") || password.Equals("") || sessionkey.Equals("") 
                || sessionid.Equals(""))
            {
                return "fail";
            }

            //Creating Random Value.
            _data.RandomVal = Convert.ToString(_random.Next(1000, 9999));
            _data.RandomVal += "000000";

            //Creating Time Stamp Value.
            TimeSpan sinceEpoch = DateTime.UtcNow - new DateTime(1970, 1, 1);
            _data.Time_Stamp = Convert.ToString(Convert.ToUInt64(sinceEpoch.TotalSeconds));

            //Setting Data.
            _data.LoginID = username;
            _data.Password = password;
            _data.Type = type; // This restricts only for Facebook.
            _data.PageNum = pagenum;
            _data.AllCancel = "true";
            _data.FeedID = feedid;
            _data.API_Type = 5; //Get CMT
            _data.SessionKey = sessionkey;
            _data.SessionID = sessionid;

            GALRALIO_SNS_Comment comment = new GALRALIO_SNS_Comment(_data);
            // The Facebook fetch is called whatever type was passed.
            comment.GALRALIO_SNS_FB_GetCmt();

            return "success";
        }

        public string GALRALIO_SNS_Mgr_GetPhotoCmt(string username, string password, string photoid, int pagenum, string sessionkey,
            string sessionid)
        {
            //Input Param Check
            if (photoid.Equals("") || username.Equals("") || password.Equals("") || sessionkey.Equals("") 
                || sessionid.Equals(""))
            {
                return "fail";
            }
                        
            //Creating Random Value.
            _data.RandomVal = Convert.ToString(_random.Next(1000, 9999));
            _data.RandomVal += "000000";

            //Creating Time Stamp Value.
            TimeSpan sinceEpoch = DateTime.UtcNow - new DateTime(1970, 1, 1);
            _data.Time_Stamp = Convert.ToString(Convert.ToUInt64(sinceEpoch.TotalSeconds));

            //Setting Data.
            _data.LoginID = username;
            _data.Password = password;
            // The type is forced to Facebook here rather than taken from the caller.
            _data.Type = GALRALIO_SNS_Type.Facebook;
            _data.PageNum = pagenum;
            _data.AllCancel = "true";
            _data.PhotoID = photoid;
            _data.API_Type = 4; //Get Photo Cmt
            _data.SessionKey = sessionkey;
            _data.SessionID = sessionid;

            GALRALIO_SNS_Photo photo = new GALRALIO_SNS_Photo(_data);
            photo.GALRALIO_SNS_FB_GetPhotoCmt();

            return "success";
        }
                
        public string GALRALIO_SNS_Mgr_GetPhoto(string username, string password,string photoid, string sessionkey, string sessionid)
        {
            //Input Param Check
            if (photoid.Equals("") || username.Equals("") || password.Equals("") || sessionkey.Equals("") 
                || sessionid.Equals(""))
            {
                return "fail";
            }
            
            //Creating Random Value.
            _data.RandomVal = Convert.ToString(_random.Next(1000, 9999));
            _data.RandomVal += "000000";

            //Creating Time Stamp Value.
            TimeSpan sinceEpoch = DateTime.UtcNow - new DateTime(1970, 1, 1);
            _data.Time_Stamp = Convert.ToString(Convert.ToUInt64(sinceEpoch.TotalSeconds));

            //Setting Data.
            _data.LoginID = username;
            _data.Password = password;
            _data.Type = GALRALIO_SNS_Type.Facebook;
            _data.AllCancel = "true";
            _data.PhotoID = photoid;
            _data.API_Type = 3; // Get Photo
            _data.SessionKey = sessionkey;
            _data.SessionID = sessionid;
             
            GALRALIO_SNS_Photo photo = new GALRALIO_SNS_Photo(_data);
            photo.GALRALIO_SNS_FB_GetPhoto();
             
            return "success";
        }
        
        public string GALRALIO_SNS_Mgr_GetList(string username, string password, int type, int PageNum, string sessionkey,
            string sessionid)
        {
            //Input Param Check
            if (username.Equals("") || password.Equals("") || PageNum==0 || sessionkey.Equals("") 
                || sessionid.Equals(""))
            {
                // A page number of zero fails here, along with empty credentials or session
                // values.
                return "fail";
            }
            
            // The cancel flag is reset even when the type check below then returns fail.
            _data.AllCancel = "true";

            // Only codes 0, 1 and 2 are accepted; any other code returns fail without starting a
            // request.
            if ((type == 0) || (type == 1) || (type == 2))
            {
                //Creating Random Value.
                _data.RandomVal = Convert.ToString(_random.Next(1000, 9999));
                _data.RandomVal += "000000";

                //Creating Time Stamp Value.
                TimeSpan sinceEpoch = DateTime.UtcNow - new DateTime(1970, 1, 1);
                _data.Time_Stamp = Convert.ToString(Convert.ToUInt64(sinceEpoch.TotalSeconds));

                //Setting Data.
                _data.LoginID = username;
                _data.Password = password;
                _data.Type = type;
                _data.API_Type = 2;
                _data.PageNum = PageNum;
                _data.SessionKey = sessionkey;
                _data.SessionID = sessionid;
                GALRALIO_SNS_GetList getList = new GALRALIO_SNS_GetList(_data);

                // Facebook gets its own fetch, and every other accepted code uses the Twitter one.
                if (type == GALRALIO_SNS_Type.Facebook)
                {                    
                    getList.GALRALIO_SNS_FB_GetList();
                }
                else //Twitter
                {                   
                    getList.GALRALIO_SNS_TW_GetList();
                }
           }
            else
            {
                return "fail";
            }

            return "success";
        }
               
        public string GALRALIO_SNS_Mgr_Post(string username, string password, string userID, int type, string feed, string sessionkey, 
            string sessionid)
        {
            //Input Param Check
            if (username.Equals("") || password.Equals("") || feed.Equals("") || sessionkey.Equals("") 
                || sessionid.Equals(""))
            {
                // The feed text must be non-empty here, but userID is stored without any check.
                return "fail";
            }

            _data.AllCancel = "true";
            
            if ((type == 0) || (type == 1) || (type == 2))
            {
                //Creating Random Value.
                _data.RandomVal = Convert.ToString(_random.Next(1000, 9999));
                _data.RandomVal += "000000";

                //Creating Time Stamp Value.
                TimeSpan sinceEpoch = DateTime.UtcNow - new DateTime(1970, 1, 1);
                _data.Time_Stamp = Convert.ToString(Convert.ToUInt64(sinceEpoch.TotalSeconds));

                //Setting Data.
                _data.UserID = userID;
                _data.LoginID = username;
                _data.Password = password;
                _data.Type = type;
                _data.API_Type = 1;
                _data.FeedValue = feed;
                _data.SessionKey = sessionkey;
                _data.SessionID = sessionid;
                GALRALIO_SNS_Post post = new GALRALIO_SNS_Post(_data);

                // This branch tests for Twitter, so every other accepted code goes to the Facebook
                // post, the reverse of the list method's test.
                if (type == GALRALIO_SNS_Type.Twitter)
                {
                    post.GALRALIO_SNS_TW_Post();
                }
                else //Facebook
                {
                    post.GALRALIO_SNS_FB_Post();
                }
            }
            else
            {
                return "fail";
            }

            return "success";
        }

        public string GALRALIO_SNS_Mgr_Login(string username, string password, int type)
        {
            //Input Param Check
            if (username.Equals("") || password.Equals(""))
            {
                // Login needs only a user name and password. No session values are checked or set,
                // and no timestamp is generated.
                return "fail";
            }

            _data.AllCancel = "true";

            if ((type == 0) || (type == 1) || (type == 2))
            {   //Creating Random Value.
                _data.RandomVal = Convert.ToString(_random.Next(1000, 9999));
                _data.RandomVal += "000000";

                //Setting Data.
                _data.LoginID = username;
                _data.Password = password;
                _data.Type = type;
                _data.API_Type = 0;
                // Cleared so feed text from an earlier post is not carried into the activation.
                _data.FeedValue = string.Empty;
                GALRALIO_SNS_Auth auth = new GALRALIO_SNS_Auth(_data);
                auth.GALRALIO_SNS_Activate();
            }
            else
            {
                return "fail";
            }

            return "success";
        }

        public string GALRALIO_SNS_Mgr_Login_Result()
        {
            // Returns whatever the last worker stored, or empty if no result has arrived yet or
            // the data was reset.
            return _data.LoginResult;
        }

        public string GALRALIO_SNS_Mgr_Profile_Result()
        {
            return _data.GetProfileResult;
        }

        public string GALRALIO_SNS_Mgr_Post_Result()
        {
            return _data.PostResult;
        }

        public string GALRALIO_SNS_Mgr_GetList_Result()
        {
            return _data.GetListResult;
        }

        /// <summary>
        /// Reads GetPhotoResult, the status slot filled for GALRALIO_SNS_Mgr_GetPhoto.
        /// </summary>
        public string GALRALIO_SNS_Mgr_GetBigPhoto_Result()
        {
            return _data.GetPhotoResult;
        }

        public string GALRALIO_SNS_Mgr_GetPhotoCmt_Result()
        {
            return _data.GetPhotoCmtResult;
        }

        public string GALRALIO_SNS_Mgr_GetCmt_Result()
        {
            return _data.GetCmtResult;
        }

        public string GALRALIO_SNS_Mgr_PostPhotoCmt_Result()
        {
            return _data.PostPhotoCmtResult;
        }

        public string GALRALIO_SNS_Mgr_PostCmt_Result()
        {
            return _data.PostCmtResult;
        }

        /// <summary>
        /// The list accessors return the shared array references, or null after Initialize or
        /// before any list has been stored.
        /// </summary>
        public string[][] GALRALIO_SNS_Mgr_TWGetList()
        {
            return _data.TWGetList;
        }

        public string[][] GALRALIO_SNS_Mgr_FBGetList()
        {
            return _data.FBGetList;
        }

        public string[] GALRALIO_SNS_Mgr_FBGetPhotoBigURL()
        {
            return _data.FBGetPhoto;
        }

        public string[][] GALRALIO_SNS_Mgr_FBGetPhotoCmt()
        {
            return _data.FBGetPhotoCmt;
        }

        public string[][] GALRALIO_SNS_Mgr_GetCmt()
        {
            return _data.GetCmt;
        }

        /// <summary>
        /// Overloads the login method by signature: with no arguments it reads the stored Login
        /// array instead of starting a login.
        /// </summary>
        public string[] GALRALIO_SNS_Mgr_Login()
        {
            return _data.Login;
        }
    }
}
