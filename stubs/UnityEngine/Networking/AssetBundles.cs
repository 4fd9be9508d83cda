// Stand-in for Unity's asset bundles, Hash128 and Caching (not Unity): bundles are cached under
// persistentDataPath by name and hash; a cached name+hash is served from disk without the network.
using System;
using System.IO;
using System.Linq;
using UnityEngine.Networking;

namespace UnityEngine
{
    public struct Hash128
    {
        private readonly uint m_u0, m_u1, m_u2, m_u3;
        public Hash128(uint u0, uint u1, uint u2, uint u3) { (m_u0, m_u1, m_u2, m_u3) = (u0, u1, u2, u3); }
        public override string ToString() =>
            string.Concat(new[] { m_u0, m_u1, m_u2, m_u3 }.Select(u => Convert.ToHexString(BitConverter.GetBytes(u)).ToLowerInvariant()));
    }

    /// <summary>
    /// This bundle type has no members and never holds assets, while Unity's AssetBundle offers
    /// calls such as LoadAsset and Unload.
    /// </summary>
    public sealed class AssetBundle : Object { }

    public static class Caching
    {
        internal static string Folder(string bundleName) => Path.Combine(Application.persistentDataPath, "UnityCache", bundleName);

        public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash)
        {
            string folder = Folder(assetBundleName);
            if (!Directory.Exists(folder)) return true;
            foreach (string version in Directory.GetDirectories(folder).Where(d => Path.GetFileName(d) != hash.ToString())) Directory.Delete(version, true);
            return true;
        }
    }
}

namespace UnityEngine.Networking
{
    public static class UnityWebRequestAssetBundle
    {
        /// <summary>
        /// The crc argument is ignored here, while Unity rejects a downloaded bundle whose CRC does
        /// not match a nonzero crc.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc) =>
            new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAssetBundle(uri, hash) };
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private readonly string m_name, m_file;
        private bool m_fromCache;
        private AssetBundle m_bundle;

        internal DownloadHandlerAssetBundle(string url, Hash128 hash)
        {
            m_name = Path.GetFileName(url.Split('?')[0]);
            m_file = Path.Combine(Caching.Folder(m_name), hash.ToString(), "__data");
        }

        internal string CachedFile() => (m_fromCache = File.Exists(m_file)) ? m_file : null;

        internal override string Process(byte[] body)
        {
            if (!m_fromCache)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(m_file));
                File.WriteAllBytes(m_file, body);
            }
            m_bundle = new AssetBundle { name = m_name };
            return null;
        }

        public static AssetBundle GetContent(UnityWebRequest www) => ((DownloadHandlerAssetBundle)www.downloadHandler).m_bundle;
    }
}
