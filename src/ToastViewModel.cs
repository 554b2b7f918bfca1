/*
 * Shows short toast messages by setting bound text and invoking pop events that the view reacts
 * to, with a separate event to dismiss a toast early.
 */
using Gravity.DataBinding;
using UnityEngine;

public class ToastViewModel : BindableMonoBehaviour
{
    private const string BindingName = "ToastViewModel";
    private BooleanEvent generalPopEvent = new BooleanEvent();
    public BooleanEvent GeneralPopEvent
    {
        get { return generalPopEvent; }
        set { SetProperty(ref generalPopEvent, value); }
    }

    private string generalText;
    public string GeneralText
    {
        get { return generalText; }
        set { SetProperty(ref generalText, value); }
    }

    private BooleanEvent exitPopEvent = new BooleanEvent();
    public BooleanEvent ExitPopEvent
    {
        get { return exitPopEvent; }
        set { SetProperty(ref exitPopEvent, value); }
    }

    private void Start()
    {
        BindUtility.AddSource(this, BindingName);
    }

    private void OnDestroy()
    {
        BindUtility.RemoveSource(this);
    }

    /// <summary>
    /// Ignores null or empty text. The text is set before the event fires, so the view shows the
    /// new message.
    /// </summary>
    public void ShowGeneralText(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        GeneralText = text;
        generalPopEvent.Invoke(true);
    }

    public void ForceExitToast()
    {
        ExitPopEvent.Invoke(true);
    }
}
