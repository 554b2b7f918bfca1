/*
 * Draws sprites over quad tags embedded in a UI Text, using pooled Image children. When the Text
 * rebuilds its mesh, ModifyMesh reads the vertex stream and matches the tags in the text. For each
 * tag it records the character index, the sprite name, the offset, and the quad's size and centre,
 * then marks the effect dirty. On the next Update it returns the previous images to a per-sprite
 * pool and places one image per tag. Nothing runs outside play mode or before Start has called
 * Init.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class EmojiEffect : BaseMeshEffect
{
	public SpriteTable spriteTable;
	public Vector2 pivotOffset;

	public bool useFontColor;
	public bool enableDebug;

	private bool initFlag = false;
	private bool dirtyFlag = false;
	
	/// <summary>
	/// Font size captured at Init. With it, scale is the current size divided by this one, so text
	/// at 28 that started at 14 gives 2 and doubles the offsets.
	/// </summary>
	private int refFontSize;
	private float scale;

	private Text target;
	private List<TagItem> tagList;
	private List<UIVertex> vboList;
	/// <summary>
	/// Images from the previous tag list. ModifyMesh only queues them here; Update returns them to
	/// the pool before it places the new ones.
	/// </summary>
	private List<Image> pendingList;
	/// <summary>
	/// Per-sprite queues of inactive images. CreateImage adds a queue before any image of that
	/// sprite exists, so ReleaseImage's lookup finds it.
	/// </summary>
	private Dictionary<Sprite, Queue<Image>> imagePool;

	protected override void Start()
	{
		if (!Application.isPlaying)
		{
			return;
		}

		Init();
	}

	protected override void OnDestroy()
	{
		if (!initFlag)
		{
			return;
		}

		UnInit();
	}

	void Update()
	{
		if (!Application.isPlaying || !initFlag)
		{
			return;
		}
		
		// Only ModifyMesh sets the flag, so images are rebuilt once per mesh change rather than
		// every frame.
		if (!dirtyFlag)
		{
			return;
		}

		if (enableDebug)
		{
			Debug.Log("Update");
		}

		foreach (var item in pendingList)
		{
			ReleaseImage(item);
		}
		pendingList.Clear();


		foreach (var item in tagList)
		{
			item.image = CreateImage(item.spriteName);
			if (item.image == null)
			{
				continue;
			}

			// The tag offset and pivotOffset are summed and then scaled. For example, (2,0) plus
			// (0,1) at scale 2 gives (4,2), which is added to the quad centre.
			var offset = (item.offset + (Vector3) pivotOffset) * scale;
			item.image.rectTransform.anchoredPosition = item.position + offset;
			// Size is not scaled, because it is measured from the current quad vertices and
			// already follows the font size.
			item.image.rectTransform.sizeDelta = item.size;
			
			if (useFontColor)
			{
				item.image.color = target.color;
			}
			else
			{
				// White leaves the sprite's own colours; only the text's alpha carries over.
				Color color = Color.white;
				color.a = target.color.a;
				item.image.color = color;
			}
		}

		dirtyFlag = false;
	}
	
	public override void ModifyMesh(VertexHelper vh)
	{
		if (!Application.isPlaying || !initFlag)
		{
			return;
		}

		if (enableDebug)
		{
			Debug.Log("ModifyMesh");
		}
		
		vboList.Clear();
		
		// The stream is a triangle list with six vertices per character, which UpdateTagList
		// indexes into.
		vh.GetUIVertexStream(vboList);

		UpdateTagList(target.text, vboList.Count);

		scale = (float) target.fontSize/refFontSize;

		dirtyFlag = true;
	}

	void Init()
	{
		if (enableDebug)
		{
			Debug.Log("Init");
		}

		// Set first, so OnDestroy will call UnInit even if the rest of Init stops early.
		initFlag = true;

		target = graphic as Text;
		if (target == null)
		{
			Debug.LogError("Target graphic is not Text");
		}

		refFontSize = target.fontSize;

		scale = 1;

		tagList = new List<TagItem>();
		vboList = new List<UIVertex>();
		pendingList = new List<Image>();
		imagePool = new Dictionary<Sprite, Queue<Image>>();
	}

	void UnInit()
	{
		if (enableDebug)
		{
			Debug.Log("UnInit");
		}

		initFlag = false;
		
		// Images from the last build and from the pending list go back into the pool, so the loop
		// below destroys all of them.
		foreach (var item in tagList)
		{
			ReleaseImage(item.image);
		}
		
		foreach (var item in pendingList)
		{
			ReleaseImage(item);
		}

		tagList.Clear();
		pendingList.Clear();

		foreach (var item in imagePool)
		{
			var q = item.Value;
			foreach (var m in q)
			{
				Destroy(m.gameObject);
			}
		}

		imagePool.Clear();
	}
	
	void UpdateTagList(string text, int maxCount)
	{
		// Old images are only queued; null entries from failed sprite lookups are also queued, and
		// ReleaseImage ignores them.
		foreach (var item in tagList)
		{
			pendingList.Add(item.image);
		}
		
		tagList.Clear();
		var matches = TagRegex.Matches(text);
		foreach (Match m in matches)
		{
			// m.Index is where the color tag opens, so adding its length gives the index of the
			// quad's own character. This treats every text character, markup included, as owning
			// six vertices.
			int index = m.Index + TagOffset;
			int i = index*IndexNumberPerChar;
			// A tag whose first vertex falls at or past the stream's end is skipped.
			if (i >= maxCount)
			{
				continue;
			}
			
			var group = m.Groups["name"];
			string name1 = group.Value;

			var x = 0.0f;
			group = m.Groups["offsetx"];
			if (group.Success)
			{
				x = float.Parse(group.Value, CultureInfo.InvariantCulture);
			}

			var y = 0.0f;
			group = m.Groups["offsety"];
			if (group.Success)
			{
				y = float.Parse(group.Value, CultureInfo.InvariantCulture);
			}

			var tagItem = new TagItem();
			tagItem.charIndex = index;
			tagItem.spriteName = name1;
			tagItem.offset = new Vector3(x, y);
			tagList.Add(tagItem);
		}

		foreach (var item in tagList)
		{
			// For charIndex 20, i is 120: width runs from vertex 120 to 121, height from 120 to
			// 124, and the centre is the midpoint of opposite corners 120 and 122.
			var i = item.charIndex * IndexNumberPerChar;

			var width = Vector3.Distance(vboList[i].position, vboList[i + 1].position);
			var height = Vector3.Distance(vboList[i].position, vboList[i + 4].position);
			item.size = new Vector2(width, height);

			item.position = (vboList[i].position + vboList[i + 2].position)/2;
		}
	}

	Image CreateImage(string spriteName)
	{
		Sprite sprite = spriteTable.GetSprite(spriteName);
		if (sprite == null)
		{		
			Debug.LogError("Invalid sprite name " + spriteName, gameObject);
			return null;
		}
		
		Queue<Image> q;
		// A queue is created on a sprite's first use, which keeps ReleaseImage's pool lookup
		// valid.
		if (!imagePool.TryGetValue(sprite, out q))
		{
			q = new Queue<Image>();
			imagePool.Add(sprite, q);
		}
		
		// A pooled image already shows this sprite because queues are per sprite; it only needs
		// reactivating.
		if (q.Count > 0)
		{
			var im = q.Dequeue();
			im.gameObject.SetActive(true);
			return im;
		}
		
		var image = CreateDefaultImage();
		image.sprite = sprite;
		image.name = string.Format("Emoji_{0}", sprite.name);
		return image;
	}

	Image CreateDefaultImage()
	{
		var go = DefaultControls.CreateImage(new DefaultControls.Resources());
		go.layer = this.gameObject.layer;
		// Passing false keeps the image's local values, so its anchored position is set in this
		// Text's local space.
		go.transform.SetParent(this.transform, false);
		Image image = go.GetComponent<Image>();
		image.preserveAspect = true;

		// Emoji images do not receive pointer raycasts.
		image.raycastTarget = false;
		return image;
	}

	void ReleaseImage(Image image)
	{
		if (image == null)
		{
			return;
		}

		var q = imagePool[image.sprite];
		q.Enqueue(image);

		// The image is deactivated rather than destroyed so CreateImage can reuse it.
		image.gameObject.SetActive(false);
	}

	//  emoji的标签语法
	private static Regex TagRegex = new Regex(@"<color=""\#00000000""><quad\sname=(?<name>[\w-]+)(\ssize=(?<size>[+-\.\d]+))?(\soffsetx=(?<offsetx>[+-\.\d]+))?(\soffsety=(?<offsety>[+-\.\d]+))?\s/></color>");
	
	// 标签的开始字符偏移
	static readonly int TagOffset = "<color=\"#00000000\">".Length;
	
	// 一个字符占用的顶点个数
	const int IndexNumberPerChar = 6;

	/// <summary>
	/// One tag occurrence. UpdateTagList fills the index, name, offset, size and position; Update
	/// assigns the image.
	/// </summary>
	public class TagItem
	{
		public int charIndex;
		public Vector3 position;
		public Vector2 size;
		public Vector3 offset;
		public string spriteName;
		public Image image;
	}
}
