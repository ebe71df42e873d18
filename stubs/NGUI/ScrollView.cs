// Stand-in for the NGUI UI library: panel, scroll view, spring, centring, drag forwarding and grid.
using UnityEngine;

public class UIPanel : UIRect
{
	protected float mAlpha = 1f;
	public int depth;
	// Clip rectangle: centre (x, y) and size (z, w) in panel space, moved by clipOffset while scrolling.
	public Vector4 baseClipRegion;
	public Vector2 clipOffset;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public float height { get { return baseClipRegion.w > 0f ? baseClipRegion.w : UIRoot.DEFAULT_HEIGHT; } }

	// The stand-in draws nothing, so there is no draw call to rebuild.
	public void SetDirty()
	{
	}
}

// Moves its panel along one axis: the content (child widgets) shifts, the clip region stays put.
public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical }

	public Movement movement = Movement.Horizontal;
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;
	UIPanel mPanel;
	bool mPressed;
	Vector2 mLastPos;

	public UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }

	Vector3 Axis(float f) { return movement == Movement.Horizontal ? new Vector3(f, 0f, 0f) : new Vector3(0f, f, 0f); }

	// Content extent and clip extent along the movement axis, in panel space; false without content.
	bool Extents(out float min, out float max, out float clipMin, out float clipMax)
	{
		bool h = movement == Movement.Horizontal;
		Vector4 cr = panel.baseClipRegion;
		float c = h ? cr.x + panel.clipOffset.x : cr.y + panel.clipOffset.y, half = (h ? cr.z : cr.w) * 0.5f;
		clipMin = c - half;
		clipMax = c + half;
		min = float.MaxValue;
		max = float.MinValue;
		foreach (UIWidget w in gameObject.GetComponentsInChildren<UIWidget>())
		{
			Vector4 d = w.drawingDimensions;
			Vector3 a = transform.InverseTransformPoint(w.transform.TransformPoint(new Vector3(d.x, d.y, 0f)));
			Vector3 b = transform.InverseTransformPoint(w.transform.TransformPoint(new Vector3(d.z, d.w, 0f)));
			min = Mathf.Min(min, Mathf.Min(h ? a.x : a.y, h ? b.x : b.y));
			max = Mathf.Max(max, Mathf.Max(h ? a.x : a.y, h ? b.x : b.y));
		}
		return min <= max;
	}

	void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		panel.clipOffset -= (Vector2)relative;
	}

	// 0 shows the start of the content (left / top), 1 its end (right / bottom).
	void SetDragAmount(float amount)
	{
		float min, max, clipMin, clipMax;
		if (!Extents(out min, out max, out clipMin, out clipMax)) return;
		float overflow = (max - min) - (clipMax - clipMin);
		MoveRelative(Axis(movement == Movement.Horizontal ? clipMin - min - amount * overflow : clipMax - max + amount * overflow));
	}

	public void ResetPosition()
	{
		SetDragAmount(0f);
	}

	// Places the content where the scroll bar of the movement axis points.
	public void UpdatePosition()
	{
		UIProgressBar bar = movement == Movement.Horizontal ? horizontalScrollBar : verticalScrollBar;
		if (bar != null) SetDragAmount(bar.value);
	}

	// Brings content that left the clip region back (content smaller than the clip aligns to its start).
	public bool RestrictWithinBounds(bool instant)
	{
		float min, max, clipMin, clipMax, offset = 0f;
		if (!Extents(out min, out max, out clipMin, out clipMax)) return false;
		bool fits = max - min <= clipMax - clipMin;
		if (movement == Movement.Horizontal)
		{
			if (fits || min > clipMin) offset = clipMin - min;
			else if (max < clipMax) offset = clipMax - max;
		}
		else
		{
			if (fits || max < clipMax) offset = clipMax - max;
			else if (min > clipMin) offset = clipMin - min;
		}
		if (Mathf.Abs(offset) < 0.001f) return false;
		if (instant) MoveRelative(Axis(offset));
		else SpringPanel.Begin(gameObject, transform.localPosition + Axis(offset), 8f);
		return true;
	}

	public void DisableSpring()
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
	}

	// On release the content snaps to the nearest centred child, or back within bounds.
	public void Press(bool pressed)
	{
		mPressed = pressed;
		if (pressed)
		{
			DisableSpring();
			if (UICamera.currentTouch != null) mLastPos = UICamera.currentTouch.pos;
			return;
		}
		UICenterOnChild center = GetComponentInChildren<UICenterOnChild>();
		if (center != null) center.Recenter();
		else RestrictWithinBounds(false);
	}

	// Follows the current touch; screen pixels become UI units through UIRoot.multiRatio.
	public void Drag()
	{
		if (!mPressed || UICamera.currentTouch == null) return;
		Vector2 delta = (UICamera.currentTouch.pos - mLastPos) * (1f / UIRoot.multiRatio);
		mLastPos = UICamera.currentTouch.pos;
		MoveRelative(Axis(movement == Movement.Horizontal ? delta.x : delta.y));
	}

	// A wheel step moves a quarter of the clip size per unit of delta.
	public void Scroll(float delta)
	{
		float min, max, clipMin, clipMax;
		if (!Extents(out min, out max, out clipMin, out clipMax)) return;
		MoveRelative(Axis(-delta * 0.25f * (clipMax - clipMin)));
		RestrictWithinBounds(true);
	}
}

// Eases the panel's local position to a target over time, moving the clip offset the other way.
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target;
	public float strength = 10f;
	public OnFinished onFinished;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		Vector3 before = transform.localPosition;
		Vector3 after = before + (target - before) * (1f - System.MathF.Exp(-strength * RealTime.deltaTime));
		bool done = (target - after).magnitude < 0.01f;
		if (done) after = target;
		transform.localPosition = after;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) panel.clipOffset -= (Vector2)(after - before);
		if (done)
		{
			enabled = false;
			if (onFinished != null) onFinished();
		}
	}
}

// On a scroll view's content parent: springs the panel so the active child nearest the clip centre is centred.
public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public OnCenterCallback onCenter;
	public float springStrength = 8f;
	GameObject mCenteredObject;

	public GameObject centeredObject { get { return mCenteredObject; } }

	public void Recenter()
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (sv == null || sv.panel == null) return;
		Transform pt = sv.panel.transform;
		Vector4 cr = sv.panel.baseClipRegion;
		Vector3 center = new Vector3(cr.x + sv.panel.clipOffset.x, cr.y + sv.panel.clipOffset.y, 0f);
		Transform best = null;
		float bestDist = float.MaxValue;
		foreach (Transform t in transform)
		{
			if (!t.gameObject.activeInHierarchy) continue;
			float dist = (pt.InverseTransformPoint(t.position) - center).magnitude;
			if (dist < bestDist) { bestDist = dist; best = t; }
		}
		if (best == null) return;
		Vector3 offset = pt.InverseTransformPoint(best.position) - center;
		if (sv.movement == UIScrollView.Movement.Horizontal) offset.y = 0f; else offset.x = 0f;
		offset.z = 0f;
		mCenteredObject = best.gameObject;
		SpringPanel.Begin(sv.panel.gameObject, pt.localPosition - offset, springStrength);
		if (onCenter != null) onCenter(mCenteredObject);
	}
}

// On a collider: forwards the NGUI touch messages to its scroll view.
public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void OnEnable()
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
	}

	void OnPress(bool pressed)
	{
		if (scrollView && NGUITools.GetActive(this)) scrollView.Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		if (scrollView && NGUITools.GetActive(this)) scrollView.Drag();
	}

	void OnScroll(float delta)
	{
		if (scrollView && NGUITools.GetActive(this)) scrollView.Scroll(delta);
	}
}

// Lays out its active children in cells from the top left, maxPerLine per row (Horizontal) or column (Vertical).
public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	// Set to lay out again on the next Update.
	public bool repositionNow;

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow) Reposition();
	}

	public virtual void Reposition()
	{
		repositionNow = false;
		int x = 0, y = 0;
		foreach (Transform t in transform)
		{
			if (!t.gameObject.activeSelf) continue;
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}
	}
}
