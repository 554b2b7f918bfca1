/*
 * Shows a bound value in a sibling UI Text, formatted with the current localization culture. Start
 * builds the bindings, registers them with the data context found from this transform, and
 * subscribes to language changes; OnDestroy undoes both. Bound values reach SetText through the
 * write-only Text property, and a language change pushes the value again so the new culture's
 * number and date formats apply.
 */
using System.Collections.Generic;
using Gravity.DataBinding;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class CultureTextBinder : MonoBehaviour
{
    public string textSourcePath;
    public string textFormatString;
    public string colorSourcePath;

    private Text target;
    private Binding textBinding;
    private List<IBinding> bindingList;

    private IDataContext dataContext;

    public object Text { set { SetText(value); } }

    void Start()
    {
        // Must run before AddBinding, since it creates bindingList.
        CreateBinding();
        dataContext = BindingUtility.FindDataContext(this.transform);
        if (dataContext == null) {
            Debug.LogError("Failed to find DataContext", this.gameObject);
        } else {
            dataContext.AddBinding(bindingList);
        }
        Localization.Instance.LanguageChanged += OnLocalize;
    }

    void OnDestroy()
    {
        if (dataContext != null) {
            dataContext.RemoveBinding(bindingList);
        }
        Localization.Instance.LanguageChanged -= OnLocalize;
    }

    void CreateBinding()
    {
        this.target = GetComponent<Text>();
        this.bindingList = new List<IBinding>();

        // Targets this component's Text property rather than the UI Text, so every value passes
        // through SetText's formatting.
        this.textBinding = new Binding(textSourcePath, this, "Text");
        this.bindingList.Add(this.textBinding);

        // The color binding is optional and goes straight to the UI Text's color.
        if (!string.IsNullOrEmpty(this.colorSourcePath)){
            Binding colorBinding = new Binding(colorSourcePath, this.target, "color");
            this.bindingList.Add(colorBinding);
        }
    }

    void SetText(object value)
    {
        // Without a format string the value is written as "{0}", and a null value clears the text.
        // With a format such as "{0:N1}", 1234.5 under de-DE gives "1.234,5".
        if (string.IsNullOrEmpty(this.textFormatString)) {
            if (value == null) {
                this.target.text = null;
            } else {
                this.target.text = string.Format(
                    Localization.Instance.CurrentCulture, "{0}", value);
            }
        } else {
            this.target.text = string.Format(
                Localization.Instance.CurrentCulture, this.textFormatString, value);
        }
    }

    void OnLocalize()
    {
        if (!this.textBinding.IsBinded) {
            return;
        }
        this.textBinding.UpdateTarget();
    }
}
