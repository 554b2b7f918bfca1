/*
 * Connects a HorizontalScrollSnap on the same GameObject to the nearest data context, pushing its
 * current page out through up to two bindings. Start subscribes to the snap's change-end and
 * page-changed events, builds a Binding targeting CurrentPage for each non-empty path, and
 * registers both with the context. OnDestroy removes the listeners and bindings. Each event
 * handler calls UpdateSource on its own binding: sourcePath is written when a swipe settles, and
 * changeSourcePath whenever the selected page changes.
 */
using Gravity.DataBinding;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI.Extensions;

public class HorizontalScrollSnapBinder : MonoBehaviour {
    /// <summary>
    /// The setter is empty, so a value a binding writes into CurrentPage has no effect; the page
    /// comes only from the scroll snap.
    /// </summary>
    public int CurrentPage { get { return scrollSnap.CurrentPage; } set { } }

    public string sourcePath;
    public string changeSourcePath;
    private HorizontalScrollSnap scrollSnap;
    private Binding binding;
    private Binding changeBinding;
    private IDataContext dataContext;

    private void Start () {
        scrollSnap = GetComponent<HorizontalScrollSnap> ();
        scrollSnap.OnSelectionChangeEndEvent.AddListener (OnSelectionPageChangeEnd);
        scrollSnap.OnSelectionPageChangedEvent.AddListener (OnSelectionPageChanged);

        // An empty path leaves its binding null, and the matching handler then returns without
        // updating anything.
        if (!string.IsNullOrEmpty(sourcePath)) {
            binding = new Binding (sourcePath, this, "CurrentPage");
        }

        if (!string.IsNullOrEmpty(changeSourcePath)) {
            changeBinding = new Binding (changeSourcePath, this, "CurrentPage");
        }

        dataContext = BindingUtility.FindDataContext (transform);
        if (dataContext == null) {
            Debug.LogError ("Failed to find DataContext", gameObject);
        } else {
            dataContext.AddBinding (binding);
            dataContext.AddBinding (changeBinding);
        }
    }

    private void OnDestroy () {
        // scrollSnap is still null here if Start never ran.
        if (scrollSnap != null) {
            scrollSnap.OnSelectionChangeEndEvent.RemoveListener (OnSelectionPageChangeEnd);
            scrollSnap.OnSelectionPageChangedEvent.RemoveListener (OnSelectionPageChanged);
        }

        if (dataContext != null) {
            dataContext.RemoveBinding (binding);
            dataContext.RemoveBinding (changeBinding);
        }
    }

    private void OnSelectionPageChangeEnd (int current) {
        if (binding == null) {
            return;
        }
        binding.UpdateSource ();
    }

    private void OnSelectionPageChanged (int current) {
        if (changeBinding == null) {
            return;
        }
        changeBinding.UpdateSource ();
    }
}
