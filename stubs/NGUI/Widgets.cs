// Stand-in for the NGUI UI library: widgets (sprite, label, texture), atlas, button, input and progress bar.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	protected Color mColor = Color.white;
	protected Pivot mPivot = Pivot.Center;
	protected int mWidth = 100;
	protected int mHeight = 100;
	protected int mDepth;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
	public int width { get { return mWidth; } set { mWidth = value; } }
	public int height { get { return mHeight; } set { mHeight = value; } }

	public void SetDimensions(int w, int h)
	{
		mWidth = w;
		mHeight = h;
	}

	// Local rectangle (left, bottom, right, top) around the pivot.
	public Vector4 drawingDimensions
	{
		get
		{
			float px = (int)mPivot % 3 * 0.5f, py = 1f - (int)mPivot / 3 * 0.5f;
			float x0 = -px * mWidth, y0 = -py * mHeight;
			return new Vector4(x0, y0, x0 + mWidth, y0 + mHeight);
		}
	}
}

public class UIBasicSprite : UIWidget
{
	protected float mFillAmount = 1f;
	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

[System.Serializable]
public class UISpriteData
{
	public string name;
	public int width;
	public int height;
}

public class UIAtlas : MonoBehaviour
{
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	// The atlases' art is not shipped: a sprite the atlas does not hold is added as a blank placeholder.
	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		foreach (UISpriteData sd in spriteList) if (sd.name == name) return sd;
		UISpriteData blank = new UISpriteData { name = name, width = 32, height = 32 };
		spriteList.Add(blank);
		return blank;
	}
}

public class UIFont : MonoBehaviour
{
}

public class UISprite : UIBasicSprite
{
	public UIAtlas atlas;
	public string spriteName;

	public UISpriteData GetAtlasSprite()
	{
		return atlas != null ? atlas.GetSprite(spriteName) : null;
	}

	// Sizes the widget to its sprite's size in the atlas.
	public void MakePixelPerfect()
	{
		UISpriteData sd = GetAtlasSprite();
		if (sd != null) SetDimensions(sd.width, sd.height);
	}
}

public class UITexture : UIBasicSprite
{
	public Texture mainTexture;
}

public class UILabel : UIWidget
{
	public int fontSize = 16;
	protected string mText = "";

	public string text { get { return mText; } set { mText = value ?? ""; } }
	public string processedText { get { return mText; } }

	// Estimated: wide (CJK) characters count one font size, others half, per line.
	public Vector2 printedSize
	{
		get
		{
			float widest = 0f;
			string[] lines = mText.Split('\n');
			foreach (string line in lines)
			{
				float w = 0f;
				foreach (char c in line) w += c >= 0x2E80 ? 1f : 0.5f;
				widest = Mathf.Max(widest, w);
			}
			return new Vector2(widest * fontSize, lines.Length * fontSize);
		}
	}

	// Project additions: the text comes from the label's ExLocalize component (added when missing),
	// which keeps the key and the parameters and renders them again on OnLocalize / OnEnable.
	ExLocalize localize
	{
		get
		{
			ExLocalize loc = GetComponent<ExLocalize>();
			return loc != null ? loc : gameObject.AddComponent<ExLocalize>();
		}
	}

	public void SetKey(string key)
	{
		localize.SetKey(key);
	}

	public void SetParam(params object[] args)
	{
		object[] p = new object[6];
		if (args != null)	// a notice without parameters passes null
			System.Array.Copy(args, p, Mathf.Min(args.Length, p.Length));
		localize.SetParam(p[0], p[1], p[2], p[3], p[4], p[5]);
	}
}

public class UIButtonColor : MonoBehaviour
{
	public GameObject tweenTarget;
	protected Color mDefaultColor = Color.white;
	bool mInit;

	// Set: becomes the target widget's normal colour.
	public Color defaultColor
	{
		get { Init(); return mDefaultColor; }
		set { Init(); mDefaultColor = value; ApplyColor(); }
	}

	protected UIWidget targetWidget { get { return tweenTarget != null ? tweenTarget.GetComponent<UIWidget>() : null; } }

	protected void Init()
	{
		if (mInit) return;
		mInit = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		UIWidget w = targetWidget;
		if (w != null) mDefaultColor = w.color;
	}

	protected virtual void ApplyColor()
	{
		UIWidget w = targetWidget;
		if (w != null) w.color = mDefaultColor;
	}
}

public class UIButton : UIButtonColor
{
	public Color disabledColor = Color.gray;
	bool mEnabled = true;

	// A disabled button shows disabledColor.
	public bool isEnabled
	{
		get { return enabled && mEnabled; }
		set { Init(); mEnabled = value; ApplyColor(); }
	}

	protected override void ApplyColor()
	{
		UIWidget w = targetWidget;
		if (w != null) w.color = mEnabled ? mDefaultColor : disabledColor;
	}
}

public class UIInput : MonoBehaviour
{
	public UILabel label;
	// PlayerPrefs key SaveValue stores the value under, and Start restores it from.
	public string savedAs;
	protected string mValue = "";
	protected string mDefaultText = "";

	// Shown by the label while the value is empty.
	public string defaultText { get { return mDefaultText; } set { mDefaultText = value; UpdateLabel(); } }
	public string value { get { return mValue; } set { Set(value, true); } }

	void Awake()
	{
		if (label != null) mDefaultText = label.text;
	}

	void Start()
	{
		if (!string.IsNullOrEmpty(savedAs)) value = PlayerPrefs.GetString(savedAs, mValue);
	}

	// No change callbacks are registered in the stand-in, so notify has nothing to call.
	public void Set(string value, bool notify)
	{
		mValue = value ?? "";
		UpdateLabel();
	}

	public void SaveValue()
	{
		if (!string.IsNullOrEmpty(savedAs)) PlayerPrefs.SetString(savedAs, mValue);
	}

	void UpdateLabel()
	{
		if (label != null) label.text = string.IsNullOrEmpty(mValue) ? mDefaultText : mValue;
	}
}

public class UIProgressBar : MonoBehaviour
{
	protected float mValue = 1f;
	public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}
