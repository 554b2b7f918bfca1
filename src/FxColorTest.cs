/*
 * Publishes a colour key, a boolean event and a PlayFx command as a binding source named
 * "FxColorTest". Running PlayFx copies the inspector key into FxColorKey and then raises FxEvent
 * with true.
 */
using Gravity.DataBinding;
using UnityEngine;

public class FxColorTest : BindableMonoBehaviour
{
	public string key;

    private string fxColorKey;

    private BooleanEvent fxEvent = new BooleanEvent();


    public string FxColorKey
    {
        get { return fxColorKey; }
        set { SetProperty(ref fxColorKey, value, "FxColorKey"); }
    }

    public BooleanEvent FxEvent
    {
        get { return fxEvent; }
        set { SetProperty(ref fxEvent, value, "FxEvent"); }
    }

    public ICommand PlayFx { get; set; }
    
    void Start()
    {
        PlayFx = new RelayCommand(() => {
            // The key is assigned before the event fires, so anything reacting to the event can
            // read the new key.
            FxColorKey = key;
            FxEvent.Invoke(true);
        }, null);
        BindUtility.AddSource(this, "FxColorTest");
    }

    void OnDestroy()
    {
        // Unregisters the source that Start added.
        BindUtility.RemoveSource(this);
    }
}
