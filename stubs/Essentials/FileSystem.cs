// Stand-in for Xamarin.Essentials' FileSystem: the app's data folder under the user's local application data.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>
        /// The folder SelviMex in the user's local application data (on Linux $XDG_DATA_HOME,
        /// else ~/.local/share), created when first asked for.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SelviMex");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
