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

			// These two ratios are reciprocals, so the larger is at least 1; a 10x5 sprite at 16:9
			// gives 0.889 and 1.125, so it scales by 1.125.
			float w_f_c = spriteSize.y * targetCamera.aspect / spriteSize.x;
			float c_f_w = spriteSize.x / targetCamera.aspect / spriteSize.y;

			Vector2 localScale = transform.localScale;
			localScale *= w_f_c > c_f_w ? w_f_c : c_f_w;
			// scaleOffset is added after multiplying, as a fixed extra margin.
			transform.localScale = localScale + scaleOffset;
		}
	}
}
