/*
 * Supplies device identity to the SDK. The unique ID is a GUID string generated on first read and
 * kept in the application's isolated storage settings, while phone number, operator name and
 * device model are returned as empty strings.
 */
using System;
using com.normenex.taldemex.client.sdk.common.oem.api;
using System.IO.IsolatedStorage;

namespace com.normenex.taldemex.client.sdk.oem
{
    public sealed class DeviceInfoOEM : DeviceInfo
    {
        private static readonly DeviceInfoOEM _instance = new DeviceInfoOEM();
        public DeviceInfoOEM() { }
        public static DeviceInfoOEM Instance { get { return _instance; } }
        private static string UNIQUEID_KEY = "normenex.uniqueid";

        public string UniqueID
        {
            get
            {
                // Every instance reads the same settings key, so both the Instance singleton and
                // separately constructed objects return the same ID once one exists. The first
                // read stores a new GUID in its standard hyphenated form.
                string uniqueid = null;
                IsolatedStorageSettings.ApplicationSettings.TryGetValue<String>(UNIQUEID_KEY, out uniqueid);
                if (uniqueid == null)
                {
                    uniqueid = Guid.NewGuid().ToString();
                    IsolatedStorageSettings.ApplicationSettings.Add(UNIQUEID_KEY, uniqueid);
                }

                return uniqueid;
            }
        }

        public String PhoneNumber
        {
            get { return ""; }
        }

        public String OperatorName
        {
            get { return ""; }
        }

        public String DeviceModel
        {
            get { return ""; }
        }
    }
}
