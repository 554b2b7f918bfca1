/*
 * Sets a Graphic's color from a data-context value in one of three ways, chosen by sourceType.
 * Color binds straight to the graphic's color property. Bool picks colors[0] for true and
 * colors[1] for false. Int uses the value as an index into colors. The binding is added to the
 * nearest data context in Start and removed in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Gravity.DataBinding
{
	public class ColorBinder : MonoBehaviour
	{
		public enum SourceType
		{
			Bool,
			Int,
			Color
		}

		public string sourcePath;

		public SourceType sourceType;

		public Graphic targetGraphic;

		public Color[] colors;

		private IBinding binding;
		private IDataContext dataContext;

		public bool BoolValue
		{
			set
			{
				if (value)
				{
					targetGraphic.color = colors[0];
				}
				else
				{
					targetGraphic.color = colors[1];
				}
			}
		}

		public int IntValue
		{
			set
			{
				// For example, with three colors the values 0 to 2 are valid and 3 throws.
				if (value < 0 || value >= colors.Length)
				{
					throw new ArgumentOutOfRangeException();
				}
				targetGraphic.color = colors[value];
			}
		}

		private void Start()
		{
			if (targetGraphic == null)
			{
				targetGraphic = GetComponent<Graphic>();
			}

			CreateBinding();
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

		private void CreateBinding()
		{
			// The binding target here is targetGraphic itself, which is why Start fills it in
			// before calling CreateBinding.
			if (sourceType == SourceType.Color)
			{
				binding = new Binding(sourcePath, targetGraphic, "color");
			}
			else if (sourceType == SourceType.Bool)
			{
				binding = new Binding(sourcePath, this, "BoolValue");
			}
			else if (sourceType == SourceType.Int)
			{
				binding = new Binding(sourcePath, this, "IntValue");
			}
		}
	}
}
