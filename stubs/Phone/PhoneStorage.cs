// Stand-in for the phone's storage: the one data folder under which the phone keeps what an app
// stores (its files, caches, relative Realm paths, Xamarin.Forms' isolated store). The host sets it;
// by default it is $HOME/.field.
using System;
using System.IO;

namespace Stubs.Phone
{
    public static class PhoneStorage
    {
        private static string dataFolder;

        /// <summary>The folder (created on first use). Set it before the app starts.</summary>
        public static string DataFolder
        {
            get
            {
                var folder = dataFolder ?? Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".field");
                Directory.CreateDirectory(folder);
                return folder;
            }
            set => dataFolder = string.IsNullOrEmpty(value) ? null : Path.GetFullPath(value);
        }
    }
}
