/*
 * Binds sourcePath in the nearest data context to the MaterialName property of the sibling
 * BookModelMaterial, so that data drives the model's material. The binding is added in Start and
 * removed on destroy.
 */
using UnityEngine;
using Gravity.DataBinding;
public class BookModelMaterialBinder : MonoBehaviour 
{
	public string sourcePath;

	BookModelMaterial target;
	IBinding binding;
	IDataContext dataContext;

	void Start()
	{
		CreateBinding();

		dataContext = BindingUtility.FindDataContext(transform);
		if(dataContext == null) {
			Debug.LogError("Failed to find DataContext", gameObject);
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

	void CreateBinding()
	{
		target = GetComponent<BookModelMaterial>();
		binding = new Binding(sourcePath, target, "MaterialName");
	}
}
