/*
 * Acts as the view factory for a collection binding on sourcePath. Instead of creating views, it
 * hands out pre-placed items from the sibling ContainerPreprocess, which RequireComponent keeps
 * present, and moves them under container. ResetViewItem refills that component's free pool from
 * its configured items.
 */
using UnityEngine;
using Gravity.DataBinding;

[RequireComponent(typeof(ContainerPreprocess))]
public class ConstantContainerControlBinder : MonoBehaviour, IViewFactory 
{
	public string sourcePath;
	public Transform container;
	
	IBinding binding;
	IDataContext dataContext;

    private ContainerPreprocess preprocess;

	/// <summary>
	/// preprocess must be set before any CreateViewItem call, because that method dereferences it
	/// without a check.
	/// </summary>
	void Start()
	{
        preprocess = GetComponent<ContainerPreprocess>();
        if (preprocess == null)
        {
            Debug.LogError("preprocess is null");
        }
        CreateBinding();

		dataContext = BindingUtility.FindDataContext(transform);
		if(dataContext == null) {
			Debug.LogError("Failed to find DataContext");
			return;
		}
		dataContext.AddBinding(binding);
	}

	void OnDestroy()
	{
		if(dataContext != null) {
			dataContext.RemoveBinding(binding);
		}
	}

	public void CreateBinding() {
		binding = new CollectionBinding(sourcePath, this);
	}

	public GameObject CreateViewItem() {
		GameObject instance = null;

        // Returns null once all slots are used.
        instance = preprocess.GetViewItem();
        if (instance == null)
        {
            Debug.LogError("No free view slot in ContainerPreprocess");
            return null;
        }
        
        // worldPositionStays is false, so the item keeps its local position, rotation and scale
        // relative to the new parent rather than its world placement.
        instance.transform.SetParent(container, false);

        return instance;
	}

	public void ReleaseViewItem(GameObject viewItem) {		
	}

    public void ResetViewItem()
    {
        preprocess.ResetViewItems();
    }
}
