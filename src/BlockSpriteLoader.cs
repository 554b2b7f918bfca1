/*
 * At Start, looks up the named value converter and converts spriteName into the renderer's Sprite,
 * so the sprite is chosen by name at runtime. The InitComponent menu command records the current
 * sprite's name and clears the sprite.
 */
using UnityEngine;
using Gravity.DataBinding;

public class BlockSpriteLoader : MonoBehaviour
{
	public string spriteName;
	public string valueConverterName;

	public SpriteRenderer spriteRender;

	// Use this for initialization
	void Start ()
	{
		if(spriteRender == null)
		{
			spriteRender = GetComponent<SpriteRenderer>();
		}

		IValueConverter valueConverter = ValueConverterProvider.Instance.GetValueConverter (valueConverterName);

		// The as cast leaves the sprite null if the converter returns anything other than a
		// Sprite.
		spriteRender.sprite = valueConverter.Convert(spriteName, typeof(Sprite)) as Sprite;
	}

	[ContextMenu("InitComponent")]
	void InitComponent()
	{
		spriteRender = GetComponent<SpriteRenderer>();

		if(spriteRender && spriteRender.sprite != null)
		{
			spriteName = spriteRender.sprite.name;
			spriteRender.sprite = null;
		}
	}
}
