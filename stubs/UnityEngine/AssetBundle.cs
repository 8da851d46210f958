// Stand-in for UnityEngine.AssetBundle, Caching and Hash128 (Unity engine): downloaded bundles kept as files in a version cache.
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    // A bundle is a placeholder named after its file; its scenes are the ones the host registered.
    public class AssetBundle : Object
    {
        internal AssetBundle(string url)
        {
            string path = url.Split('?')[0];
            name = path.Substring(path.LastIndexOf('/') + 1);
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    // The cache holds one file per (url without its query, version): <persistentDataPath>/cache/<url key>/<version>.
    // So IsVersionCached(url, v) finds what GetAssetBundle(url + "?" + v, v, crc) stored, and
    // ClearAllCachedVersions(url + "?" + i) drops version i, as the lobby's callers expect.
    public static class Caching
    {
        public static bool IsVersionCached(string url, int version)
        {
            return File.Exists(PathOf(url, (uint)version));
        }

        // A name with a numeric query ("url?3") clears that version; a plain url clears every version.
        public static bool ClearAllCachedVersions(string assetBundleName)
        {
            string[] parts = assetBundleName.Split('?');
            if (parts.Length > 1 && uint.TryParse(parts[1], out uint version))
            {
                File.Delete(PathOf(parts[0], version));
            }
            else if (Directory.Exists(DirOf(parts[0])))
            {
                Directory.Delete(DirOf(parts[0]), true);
            }
            return true;
        }

        internal static string PathOf(string url, uint version)
        {
            return Path.Combine(DirOf(url.Split('?')[0]), version.ToString());
        }

        private static string DirOf(string plainUrl)
        {
            string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(plainUrl))).Substring(0, 16);
            string file = plainUrl.Substring(plainUrl.LastIndexOf('/') + 1);
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                file = file.Replace(c, '_');
            }
            return Path.Combine(StandIn.Engine.PersistentDataPath, "cache", file + "_" + hash.ToLowerInvariant());
        }
    }

    public struct Hash128
    {
        private ulong u0;
        private ulong u1;

        // Up to 32 hex digits, first half then second half; anything that is not hex reads as zero.
        public static Hash128 Parse(string hashString)
        {
            string hex = (hashString ?? "").PadRight(32, '0').Substring(0, 32);
            Hash128 hash = new Hash128();
            ulong.TryParse(hex.Substring(0, 16), NumberStyles.HexNumber, null, out hash.u0);
            ulong.TryParse(hex.Substring(16), NumberStyles.HexNumber, null, out hash.u1);
            return hash;
        }
    }
}
