/*
 * Acts as the view factory for a CollectionBinding on sourcePath, creating and releasing one child
 * GameObject per item under container. With usePool set, items come from and return to a shared
 * pool for itemPrefab; otherwise they are instantiated and destroyed. A named collection view,
 * when given, is set up on the binding before it is registered with the nearest data context.
 */
using UnityEngine;
using Gravity.Framework;
using UnityEngine.SceneManagement;

namespace Gravity.DataBinding
{
	public class ContainerControlBinder : MonoBehaviour, IViewFactory
	{
		public string sourcePath;

		public GameObject itemPrefab;
		public Transform container;

		public string collectionViewName;

		public bool usePool;

		private IBinding binding;
		private IDataContext dataContext;

		private ViewPool viewPool;

		/// <summary>
		/// Only ever grows, giving each created item a distinct name suffix; for example, prefab
		/// Row yields Row 0, Row 1 and so on.
		/// </summary>
		private int viewIndex;

		private void Start()
		{
			CreateBinding();
			if (usePool)
			{
				viewPool = ViewPoolManager.Instance.GetPool(itemPrefab);
			}
			dataContext = BindingUtility.FindDataContext(transform);
			if (dataContext == null)
			{
				Debug.LogError("Failed to find DataContext", gameObject);
				return;
			}
			dataContext.AddBinding(binding);
		}

		private void OnDestroy()
		{
			if (dataContext != null)
			{
				dataContext.RemoveBinding(binding);
			}
		}
	
		public void CreateBinding()
		{
			CollectionBinding collectionBinding = new CollectionBinding(sourcePath, this);
			if (!string.IsNullOrEmpty(collectionViewName))
			{
				collectionBinding.InitCollectionView(collectionViewName);
			}
			binding = collectionBinding;
		}

		public GameObject CreateViewItem()
		{
			GameObject go = null;
			if (viewPool != null)
			{
				go = viewPool.GetViewItem();
			}
			else
			{
				go = GameObject.Instantiate(itemPrefab);

				
				// Instantiated copies keep the prefab's active state, so an inactive prefab would
				// produce inactive items without this step.
				if (!go.activeSelf)
				{
					go.SetActive(true);
				}
			}
			go.name = string.Format("{0} {1}", itemPrefab.name, viewIndex++);
			// Passing false keeps the prefab's local position, rotation and scale instead of
			// preserving world values.
			go.transform.SetParent(container, false);

			return go;
		}

		/// <summary>
		/// Releases through the pool when one exists, otherwise destroys the object.
		/// </summary>
		public void ReleaseViewItem(GameObject viewItem)
		{
			if (viewPool != null)
			{
				viewPool.ReleaseViewItem(viewItem);
			}
			else
			{
				Destroy(viewItem);
			}
		}
	}
}
