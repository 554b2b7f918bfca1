/*
 * Shows a web image on one UI Image. The placeholder sprite is shown first; then the image is
 * loaded from a disk cache file named after the URL's string hash if that file exists, or else
 * downloaded, saved there as PNG and shown. Awake registers the static instance and creates the
 * cache folder, which must exist before any write.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.IO;

public class AsyncImageDownload : MonoBehaviour
{

    public Image targetImage;
    public Sprite holderSprite;

    private bool enableDebug;

    public string ImageCachePath
    {
        get{
            return Application.persistentDataPath + "/ImageCache/";
        }
    }

    private static AsyncImageDownload instance = null;
    public static AsyncImageDownload Instance
    {
        get
        {
            if (!instance)
            {
                // Falls back to a scene search when no Awake has registered an instance yet or the
                // registered one was destroyed; the result can still be null, which is only
                // logged.
                instance = FindObjectOfType(typeof(AsyncImageDownload)) as AsyncImageDownload;

                if (!instance)
                {
                    Debug.Log("Can not find AsyncImageDownload instance");
                }
            }

            return instance;
        }
    }

    void Awake()
    {
        instance = this;

        if(!Directory.Exists(ImageCachePath))
        {
            Directory.CreateDirectory(ImageCachePath);
        }
    }

    void OnDestroy()
    {
        instance = null;
    }

    public void SetAsyncImage(string url)
    {
        if (enableDebug)
        {
            Debug.Log("SetAsyncImage Url: " + url);
        }
        targetImage.sprite = holderSprite;
        // The cache key is url.GetHashCode() written as text, so a hash of -123 means the file
        // ImageCachePath + "-123"; if that file is present, the image was saved earlier.
        if (!File.Exists(ImageCachePath + url.GetHashCode()))
        {
            StartCoroutine(DownloadImage(url));
        }
        else
        {
            StartCoroutine(LoadLocalImage(url));
        }
    }

    IEnumerator DownloadImage(string url)
    {
        if (enableDebug)
        {
            Debug.Log("DownloadImage Url: " + url);
        }
        WWW www = new WWW(url);
        yield return www;
        // On a download error the coroutine stops here: the placeholder stays on screen and
        // nothing is written to the cache.
        if (!string.IsNullOrEmpty(www.error))
        {
            yield break;
        }
        Texture2D texture = www.texture;
        var pngData = texture.EncodeToPNG();
        // The texture is re-encoded as PNG before writing, so that LoadLocalImage can decode the
        // cached file later.
        File.WriteAllBytes(ImageCachePath + url.GetHashCode(), pngData);
        // The sprite covers the whole texture, with its pivot at the bottom-left corner (0,0).
        Sprite mSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
        targetImage.sprite = mSprite;
        if (enableDebug)
        {
            Debug.Log("DownloadImage Success, file name: " + url.GetHashCode());
        }
    }

    IEnumerator LoadLocalImage(string url)
    {
        if (enableDebug)
        {
            Debug.Log("LoadLocalImage Url: " + url);
        }

        // The cached file is read through WWW with a file URL, so this path stays asynchronous
        // like the download path.
        string filePath = "file:///" + ImageCachePath + url.GetHashCode();
        WWW www = new WWW(filePath);
        yield return www;
        Texture2D texture = www.texture;
        Sprite mSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
        targetImage.sprite = mSprite;
        if (enableDebug)
        {
            Debug.Log("LoadLocalImage Success, file name: " + url.GetHashCode());
        }

    }

    [ContextMenu("TestSetImage")]
    public void TestSetImage()
    {
        SetAsyncImage("http://graph.facebook.com/100000000000000/picture");
    }
}
