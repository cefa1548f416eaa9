// Stand-in for the 2D Toolkit (tk2d) plug-in: sprites, sprite collections and the sprite animator.
// Nothing is drawn; sprite ids, names, colours and sizes are kept so the game can read them back.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
	public string name;
}

public class tk2dSpriteCollectionSize
{
	public float orthoSize = 1f;
	public float pixelsPerMeter = 100f;
	public float height = 640f;

	public static tk2dSpriteCollectionSize Explicit(float orthoSize, float targetHeight)
	{
		return new tk2dSpriteCollectionSize { orthoSize = orthoSize, height = targetHeight, pixelsPerMeter = targetHeight / (2f * orthoSize) };
	}

	public static tk2dSpriteCollectionSize PixelsPerMeter(float pixelsPerMeter)
	{
		return new tk2dSpriteCollectionSize { pixelsPerMeter = pixelsPerMeter };
	}
}

// The art is not here, so a collection learns its sprite names as the game asks for them.
public class tk2dSpriteCollectionData : MonoBehaviour
{
	public List<string> spriteNames = new List<string>();

	public int GetSpriteIdByName(string name)
	{
		int id = spriteNames.IndexOf(name);
		if (id < 0) { spriteNames.Add(name); id = spriteNames.Count - 1; }
		return id;
	}

	public string GetSpriteName(int id)
	{
		return id >= 0 && id < spriteNames.Count ? spriteNames[id] : null;
	}
}

public class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

	// Sprites without a collection share these names.
	static readonly List<string> sharedNames = new List<string>();

	private tk2dSpriteCollectionData collection;
	private int _spriteId;
	private string _spriteName = string.Empty;
	private Color _color = Color.white;
	private Vector3 _scale = Vector3.one;

	public tk2dSpriteCollectionData Collection { get { return collection; } }
	public Color color { get { return _color; } set { _color = value; } }
	public Vector3 scale { get { return _scale; } set { _scale = value; } }
	public tk2dSpriteDefinition CurrentSprite { get { return GetCurrentSpriteDef(); } }

	public int spriteId
	{
		get { return _spriteId; }
		set { SetSprite(value); }
	}

	public void SetSprite(int newSpriteId)
	{
		_spriteId = newSpriteId;
		_spriteName = (collection != null ? collection.GetSpriteName(newSpriteId) : (newSpriteId >= 0 && newSpriteId < sharedNames.Count ? sharedNames[newSpriteId] : null)) ?? string.Empty;
	}

	public bool SetSprite(string spriteName)
	{
		_spriteName = spriteName;
		_spriteId = collection != null ? collection.GetSpriteIdByName(spriteName) : SharedId(spriteName);
		return true;
	}

	public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
	{
		collection = newCollection;
		return SetSprite(spriteName);
	}

	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		collection = newCollection;
		SetSprite(newSpriteId);
	}

	static int SharedId(string name)
	{
		int id = sharedNames.IndexOf(name);
		if (id < 0) { sharedNames.Add(name); id = sharedNames.Count - 1; }
		return id;
	}

	public tk2dSpriteDefinition GetCurrentSpriteDef()
	{
		return new tk2dSpriteDefinition { name = _spriteName };
	}
}

public class tk2dSprite : tk2dBaseSprite
{
	// A new object holding a sprite made from the texture, with a collection object of its own.
	public static GameObject CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
	{
		GameObject data = new GameObject("SpriteFromTexture");
		tk2dSpriteCollectionData collection = data.AddComponent<tk2dSpriteCollectionData>();
		GameObject go = new GameObject("Sprite");
		go.AddComponent<tk2dSprite>().SetSprite(collection, texture != null ? texture.name : "Sprite");
		return go;
	}
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions = new Vector2(50f, 50f);
	public float borderLeft, borderRight, borderTop, borderBottom;
}

public class tk2dClippedSprite : tk2dBaseSprite
{
	public Rect ClipRect = new Rect(0f, 0f, 1f, 1f);
}

// Builds a sprite from a texture in the real plug-in; here it keeps the settings.
public class tk2dSpriteFromTexture : MonoBehaviour
{
	public Texture texture;
	public tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter;
	public tk2dSpriteCollectionSize spriteCollectionSize = new tk2dSpriteCollectionSize();

	public void ForceBuild() { }
	public void Clear() { texture = null; }
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public string CurrentClipName { get; private set; }
	public bool Playing { get; private set; }

	public void Play(string name) { CurrentClipName = name; Playing = true; }
	public void Stop() { Playing = false; }
	public void StopAndResetFrame() { Playing = false; }
}
