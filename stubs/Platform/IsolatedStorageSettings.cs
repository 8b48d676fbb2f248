// Stand-in for the phone's System.IO.IsolatedStorage.IsolatedStorageSettings: a plain in-memory store.
using System.Collections.Generic;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings : Dictionary<string, object>
    {
        private static readonly IsolatedStorageSettings applicationSettings = new IsolatedStorageSettings();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return applicationSettings; }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            lock (this)
            {
                object stored;
                bool found = base.TryGetValue(key, out stored) && stored is T;
                value = found ? (T)stored : default(T);
                return found;
            }
        }
    }
}
