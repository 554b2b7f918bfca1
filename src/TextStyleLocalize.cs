/*
 * Applies a TextStyle asset to the sibling UI Text at Start and again on every language change.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextStyleLocalize : MonoBehaviour {
    public TextStyle textStyle;

    Text target;

	void Start ()
    {
        // A missing style is only logged; OnLocalize then leaves the text untouched.
        if (this.textStyle == null) {
            Debug.LogError("Text style is null", this.gameObject);
        }

        this.target = GetComponent<Text>();
        Localization.Instance.LanguageChanged += OnLocalize;
        OnLocalize();
	}

    void OnDestroy()
    {
        Localization.Instance.LanguageChanged -= OnLocalize;
    }
    
    void OnLocalize() {
        if (this.textStyle != null) {
            this.textStyle.ApplyStyle(this.target);
        }
    }
}
