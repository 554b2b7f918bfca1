// Stands in for AssetBundles.AssetBundleManager (Unity's AssetBundleManager sample): nothing is downloaded; the
// bundles are the folders of the local Resources folder (bundle "data/common" is Resources/Data/Common, its
// folder names matched without case), and their assets are loaded with Resources.Load.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace AssetBundles
{
    public class AssetBundleManager
    {
        public enum LogMode
        {
            All,
            JustErrors
        }

        public static LogMode logMode = LogMode.All;

        /// <summary>
        /// The Resources folder once Initialize has found it.
        /// </summary>
        public static DirectoryInfo AssetBundleManifestObject { get; private set; }

        public static void SetSourceAssetBundleURL(string absolutePath)
        {
        }

        public static void SetDevelopmentAssetBundleServer()
        {
        }

        public static void Reset()
        {
            AssetBundleManifestObject = null;
        }

        public static AssetBundleLoadAssetOperation Initialize()
        {
            var resources = new DirectoryInfo(EngineHost.ResourcesPath);
            AssetBundleManifestObject = resources.Exists ? resources : null;
            return new AssetBundleLoadAssetOperation(null);
        }

        /// <summary>
        /// The operation's asset is null when the bundle folder or the asset is missing.
        /// </summary>
        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            var folder = new DirectoryInfo(EngineHost.ResourcesPath);
            var path = string.Empty;
            foreach (var part in assetBundleName.Split('/'))
            {
                folder = folder.Exists ? folder.GetDirectories().FirstOrDefault(d => string.Equals(d.Name, part, StringComparison.OrdinalIgnoreCase)) : null;
                if (folder == null)
                {
                    return new AssetBundleLoadAssetOperation(null);
                }
                path += folder.Name + "/";
            }
            return new AssetBundleLoadAssetOperation(Resources.Load(path + assetName, type));
        }
    }
}
