// Stand-in for the NGUI UI library: UITweener and the tweens, with a minimal AnimationCurve.
using System.Collections.Generic;
using UnityEngine;

public struct Keyframe
{
	public float time, value, inTangent, outTangent;
	public Keyframe(float time, float value, float inTangent, float outTangent)
	{
		this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
	}
}

// Hermite curve through its keys, held flat before the first and after the last.
public class AnimationCurve
{
	public Keyframe[] keys;
	public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

	public float Evaluate(float t)
	{
		if (keys == null || keys.Length == 0) return 0f;
		if (t <= keys[0].time) return keys[0].value;
		for (int i = 1; i < keys.Length; ++i)
		{
			Keyframe a = keys[i - 1], b = keys[i];
			if (t > b.time) continue;
			float dt = b.time - a.time, s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
				+ (3f * s2 - 2f * s3) * b.value + (s3 - s2) * dt * b.inTangent;
		}
		return keys[keys.Length - 1].value;
	}
}

public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, Loop, PingPong }

	// The tween whose onFinished callbacks are running.
	public static UITweener current;

	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
	public Style style = Style.Once;
	public bool ignoreTimeScale = true;
	public float delay = 0f;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mStarted;
	float mStartTime;
	float mDirection = 1f;
	float mFactor;

	protected virtual void Start() { Update(); }

	protected void Update()
	{
		float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
		float time = ignoreTimeScale ? RealTime.time : Time.time;
		if (!mStarted)
		{
			delta = 0f;
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime) return;

		mFactor += (duration > 0f ? delta / duration : 1000f) * mDirection;
		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= System.MathF.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f) { mFactor = 1f - (mFactor - System.MathF.Floor(mFactor)); mDirection = -mDirection; }
			else if (mFactor < 0f) { mFactor = -mFactor; mFactor -= System.MathF.Floor(mFactor); mDirection = -mDirection; }
		}

		if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			if (current != this)
			{
				UITweener before = current;
				current = this;
				EventDelegate.Execute(onFinished);
				current = before;
			}
		}
		else Sample(mFactor, false);
	}

	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		// Only the curve shapes the factor here, and NGUI's UITweener first eases the factor by
		// its method setting (Linear, EaseIn and so on), which this stub has no field for.
		OnUpdate(animationCurve != null ? animationCurve.Evaluate(val) : val, isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	public void AddOnFinished(EventDelegate.Callback del) { EventDelegate.Add(onFinished, del); }

	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		enabled = true;
		Update();
	}

	// Back to the start of the current direction, with the start value applied.
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mDirection < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	// Project addition for TweenController: restarts the timer and factor for a forward play
	// without applying a value, so a delayed tween keeps its value until its delay has passed.
	public void ResetForTweenController()
	{
		mStarted = false;
		mDirection = 1f;
		mFactor = 0f;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from, to;
	public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }
	protected override void OnUpdate(float f, bool isFinished) { value = from + (to - from) * f; }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one, to = Vector3.one;
	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }
	protected override void OnUpdate(float f, bool isFinished) { value = from + (to - from) * f; }
}

// from and to are Euler angles.
public class TweenRotation : UITweener
{
	public Vector3 from, to;
	public Quaternion value { get { return transform.localRotation; } set { transform.localRotation = value; } }
	protected override void OnUpdate(float f, bool isFinished) { value = Quaternion.Euler(from + (to - from) * f); }
}

public class TweenAlpha : UITweener
{
	public float from = 1f, to = 1f;
	UIRect mRect;

	UIRect rect { get { if (mRect == null) mRect = GetComponent<UIRect>(); return mRect; } }

	public float value
	{
		// With no UIRect on the object, the value reads 0 and writes are dropped, while NGUI's
		// TweenAlpha can also drive a SpriteRenderer or a renderer's material.
		get { return rect != null ? rect.alpha : 0f; }
		set { if (rect != null) rect.alpha = value; }
	}

	protected override void OnUpdate(float f, bool isFinished) { value = from + (to - from) * f; }
}

public class TweenColor : UITweener
{
	public Color from = Color.white, to = Color.white;
	UIWidget mWidget;

	UIWidget widget { get { if (mWidget == null) mWidget = GetComponent<UIWidget>(); return mWidget; } }

	public Color value
	{
		get { return widget != null ? widget.color : Color.white; }
		set { if (widget != null) widget.color = value; }
	}

	protected override void OnUpdate(float f, bool isFinished) { value = Color.Lerp(from, to, f); }
}

public class TweenFill : UITweener
{
	public float from = 1f, to = 1f;
	UIBasicSprite mSprite;

	UIBasicSprite sprite { get { if (mSprite == null) mSprite = GetComponent<UIBasicSprite>(); return mSprite; } }

	public float value
	{
		get { return sprite != null ? sprite.fillAmount : 0f; }
		set { if (sprite != null) sprite.fillAmount = value; }
	}

	protected override void OnUpdate(float f, bool isFinished) { value = from + (to - from) * f; }
}
