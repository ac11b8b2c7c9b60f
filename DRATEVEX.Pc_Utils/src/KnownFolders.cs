using System;
using System.IO;

namespace DRATEVEX.Pc_Utils
{
    public enum KnownFolder
    {
        Downloads,
    }

    /// <summary>
    /// Paths of the user's known folders.
    /// </summary>
    public static class KnownFolders
    {
        public static string GetPath(KnownFolder folder)
        {
            // KnownFolder has a single member so far: the Downloads folder in the user's profile.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }
    }
}
