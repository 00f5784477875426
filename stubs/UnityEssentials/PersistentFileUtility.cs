// Stand-in for UnityEssentials' PersistentFileUtility (paths under the application's data folders).
using System.IO;
using UnityEngine;

namespace UnityEssentials
{
    public static class PersistentFileUtility
    {
        public enum FileLocation
        {
            /// Application.persistentDataPath
            Persistent,
            /// Application.temporaryCachePath
            Temp
        }

        private static string GetRootPath(FileLocation location) =>
            location == FileLocation.Temp ? Application.temporaryCachePath : Application.persistentDataPath;

        public static string GetFullPath(FileLocation location, string relativePath) =>
            Path.GetFullPath(Path.Combine(GetRootPath(location), relativePath));

        /// The full path in the default (persistent) location.
        public static string GetDefaultFullPath(string relativePath) =>
            GetFullPath(FileLocation.Persistent, relativePath);
    }
}
