// Stands in for the Unity engine: Resources (text assets read from EngineHost.ResourcesPath, prefabs the host
// registered, a blank placeholder for any other asset), the asset classes and WWW.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(GameObject))
            {
                return EngineHost.prefabs.TryGetValue(path, out GameObject prefab) ? prefab : null;
            }
            if (systemTypeInstance == typeof(TextAsset))
            {
                foreach (string extension in new[] { ".json", ".txt", ".bytes" })
                {
                    string file = Path.Combine(EngineHost.ResourcesPath, path + extension);
                    if (File.Exists(file))
                    {
                        return new TextAsset(File.ReadAllText(file), File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                    }
                }
                return null;
            }
            // Unity returns null when no asset lies at the path; here a new instance of the type
            // is made for any path.
            var asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
            asset.name = Path.GetFileName(path);
            if (asset is ScriptableObject)
            {
                EngineHost.FillDefaults(asset, 0);
                EngineHost.Call(asset, "Awake");
                EngineHost.Call(asset, "OnEnable");
            }
            return asset;
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The request is done at once, whereas Unity finishes loading on a later frame.
            return new ResourceRequest { asset = Load(path, type), isDone = true, progress = 1 };
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true, progress = 1 };
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        internal TextAsset(string text, byte[] bytes)
        {
            this.text = text;
            data = bytes;
        }

        public string text { get; }

        public byte[] bytes
        {
            get { return data; }
        }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public int width;
        public int height;
        public FilterMode filterMode;
    }

    public class Texture2D : Texture
    {
        public byte[] EncodeToPNG()
        {
            // No bytes are returned, whereas Unity encodes the texture's pixels as PNG.
            return Array.Empty<byte>();
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public bool Create()
        {
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Bounds bounds;
        public Vector4 border;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { name = "", bounds = new Bounds { size = new Vector3(rect.width / 100f, rect.height / 100f) } };
        }
    }

    public class Material : Object
    {
        public Texture mainTexture;

        public void SetTextureOffset(string name, Vector2 value)
        {
        }

        public void SetTextureScale(string name, Vector2 value)
        {
        }

        public void SetVector(string name, Vector4 value)
        {
        }
    }

    public sealed class AudioClip : Object
    {
    }

    public class Font : Object
    {
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class AssetBundleManifest : Object
    {
    }

    // Nothing is downloaded: the request is done at once with a blank texture.
    public class WWW : CustomYieldInstruction
    {
        public WWW(string url)
        {
        }

        public override bool keepWaiting
        {
            get { return false; }
        }

        public Texture2D texture
        {
            get { return new Texture2D(); }
        }

        public string error
        {
            get { return null; }
        }
    }
}
