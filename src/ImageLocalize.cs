/*
 * Sets a sibling Image's sprite to the current language's version of spriteName at Start and again
 * on every language change, optionally resizing the Image to the sprite's native size.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[DisallowMultipleComponent]
public class ImageLocalize : MonoBehaviour {
    public string spriteName;
    public bool nativeSize = true;

    Image target;

	void Start ()
    {
        this.target = GetComponent<Image>();
        Localization.Instance.LanguageChanged += OnLocalize;
        OnLocalize();
	}

    void OnDestroy()
    {
        Localization.Instance.LanguageChanged -= OnLocalize;
    }

    void OnLocalize() {
        if (string.IsNullOrEmpty(this.spriteName)) {
            Debug.LogWarning("SpriteName is null", this.gameObject);
            return;
        }
        var sprite = Localization.Instance.GetSprite(this.spriteName);
        // When no localized sprite is found, the current sprite is left in place.
        if (sprite == null) {
            return;
        }
        this.target.sprite = sprite;
        if (nativeSize) {
            this.target.SetNativeSize();
        }
    }
}
