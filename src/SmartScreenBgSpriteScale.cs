using UnityEngine;

public class SmartScreenBgSpriteScale : MonoBehaviour
{
	public SpriteRenderer target;
	public Camera targetCamera;

	public Vector2 scaleOffset = new Vector2(0.03f, 0.03f);

	void Awake()
	{
		if (target == null)
		{
			target = GetComponent<SpriteRenderer>();
		}

		if (targetCamera == null)
		{
			targetCamera = Camera.main;
		}

		if (targetCamera.orthographic)
		{
			float spriteShortSide = targetCamera.orthographicSize * 2;
			Vector2 screenSize = new Vector2(targetCamera.aspect * spriteShortSide, spriteShortSide);
			Vector2 spriteSize = target.sprite.bounds.size;

			// These two ratios compare screen size to sprite size per axis; the larger one makes the
			// sprite cover the whole screen.
			float w_f_c = screenSize.x / spriteSize.x;
			float c_f_w = screenSize.y / spriteSize.y;

			Vector2 localScale = transform.localScale;
			localScale *= w_f_c > c_f_w ? w_f_c : c_f_w;
			// scaleOffset is added after multiplying, as a fixed extra margin.
			transform.localScale = localScale + scaleOffset;
		}
	}
}
