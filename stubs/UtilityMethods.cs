// Stand-ins for the maker's small helpers: the upload name of a file, and the embedded browser's
// cookie setting.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;

namespace PluginCommon.Utils
{
    public static class UtilityMethods
    {
        /// <summary>
        /// The file's name without its extension; the caller adds the format's extension
        /// </summary>
        public static string GetUploadFileName(string path) => Path.GetFileNameWithoutExtension(path);
    }
}

namespace OutputUtils
{
    public static class UtilityMethods
    {
        private const int InternetOptionSuppressBehavior = 81;
        private const int InternetSuppressCookiePersist = 3;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, ref int lpBuffer, int dwBufferLength);

        /// <summary>
        /// Keeps the window's embedded browser from writing sign-in cookies to disk
        /// </summary>
        public static void SuppressCookiePersistence(Window window)
        {
            var option = InternetSuppressCookiePersist;
            InternetSetOption(IntPtr.Zero, InternetOptionSuppressBehavior, ref option, sizeof(int));
        }
    }
}
