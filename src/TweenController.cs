/*
 * Groups NGUI tweens into an open and a close animation and drives each group as a unit.
 * TweenAnimList holds one array per tween kind (position, scale, alpha, color, rotation) and
 * applies each operation to every tween in every non-null array. TweenController owns one list for
 * opening and one for closing, and forwards each call after a null check. Playback first goes
 * through Reset, which disables the tweens and snaps the undelayed ones to their from value; the
 * tweens are then enabled and played forward. LateUpdate turns the play flag on either list into
 * one such playback and then clears the flag.
 */
using UnityEngine;

[System.Serializable]
public class TweenAnimList
{
	/// <summary>
	/// Polled by TweenController.LateUpdate: setting it to true plays this list once from the start
	/// on the next LateUpdate, and the flag is then cleared.
	/// </summary>
	public bool play=false;
	public string name;
	public TweenPosition[] tweenPositionList;
	public TweenScale[] tweenScaleList;
	public TweenAlpha[] tweenAlphaList;
	public TweenColor[] tweenColorList;
    public TweenRotation[] tweenRotationList;

    /// <summary>
    /// Stops all tweens and moves only the undelayed ones to their from value; a delayed tween
    /// keeps whatever value it shows now until its delay runs out after Play.
    /// </summary>
    public void Reset()
    {
        // Disabling comes first in all three reset methods because an enabled tweener rewrites its
        // value on every update, which would undo the value set next.
        Disable();
        SetDefaultValue();
    }

    /// <summary>
    /// Unlike Reset, this puts every tween at its from value whatever its delay.
    /// </summary>
    public void ResetStart()
    {
        Disable();
        SetStartValue();
    }

    /// <summary>
    /// Shows the finished state: every tween stopped at its to value, with rotations converted from
    /// Euler angles.
    /// </summary>
    public void ResetEnd()
    {
        Disable();
        SetEndValue();
    }

    /// <summary>
    /// Multiplies both ends of every scale tween, so repeated calls compound: two calls with 2
    /// leave from and to at four times their first values. Other tween kinds are left untouched.
    /// </summary>
    public void SetSize(float multiple)
    {
        if(tweenScaleList != null)
        {
            for(int i = 0; i < tweenScaleList.Length; ++i)
            {
                tweenScaleList[i].from *= multiple;
                tweenScaleList[i].to *= multiple;
            }
        }
    }

    /// <summary>
    /// Gives every tween of every kind the same duration and leaves delays as they are, so
    /// GetPlayingTime afterwards returns the new duration plus the largest delay.
    /// </summary>
    public void SetDuration(float time)
    {
        if(tweenPositionList != null)
        {
            for(int i = 0; i < tweenPositionList.Length; ++i)
            {
                tweenPositionList[i].duration = time;
            }
        }

        if(tweenScaleList != null)
        {
            for(int i = 0; i < tweenScaleList.Length; ++i)
            {
                tweenScaleList[i].duration = time;
            }
        }

        if(tweenAlphaList != null)
        {
            for(int i = 0; i < tweenAlphaList.Length; ++i)
            {
                tweenAlphaList[i].duration = time;
            }
        }

        if(tweenColorList != null)
        {
            for(int i = 0; i < tweenColorList.Length; ++i)
            {
                tweenColorList[i].duration = time;
            }
        }

        if(tweenRotationList != null)
        {
            for(int i = 0; i < tweenRotationList.Length; ++i)
            {
                tweenRotationList[i].duration = time;
            }
        }
    }

    /// <summary>
    /// Starts every tween: each is enabled, rewound with ResetForTweenController, then played
    /// forward. TweenController calls Reset before this, so undelayed tweens already sit at their
    /// from value when they start.
    /// </summary>
    public void Play()
    {
        if(tweenPositionList != null)
        {
            for(int i = 0; i < tweenPositionList.Length; ++i)
            {
                tweenPositionList[i].enabled = true;
                tweenPositionList[i].ResetForTweenController();
                tweenPositionList[i].PlayForward();
            }
        }

        if(tweenScaleList != null)
        {
            for(int i = 0; i < tweenScaleList.Length; ++i)
            {
                tweenScaleList[i].enabled = true;
                tweenScaleList[i].ResetForTweenController();
                tweenScaleList[i].PlayForward();
            }
        }

        if(tweenAlphaList != null)
        {
            for(int i = 0; i < tweenAlphaList.Length; ++i)
            {
                tweenAlphaList[i].enabled = true;
                tweenAlphaList[i].ResetForTweenController();
                tweenAlphaList[i].PlayForward();
            }
        }

        if(tweenColorList != null)
        {
            for(int i = 0; i < tweenColorList.Length; ++i)
            {
                tweenColorList[i].enabled = true;
                tweenColorList[i].ResetForTweenController();
                tweenColorList[i].PlayForward();
            }
        }

        if(tweenRotationList != null)
        {
            for(int i = 0; i < tweenRotationList.Length; ++i)
            {
                tweenRotationList[i].enabled = true;
                tweenRotationList[i].ResetForTweenController();
                tweenRotationList[i].PlayForward();
            }
        }
    }

    /// <summary>
    /// Only tweens with no delay are moved to from; a delayed tween keeps its present value.
    /// </summary>
    void SetDefaultValue()
    {
        if(tweenPositionList != null)
        {
            for(int i = 0; i < tweenPositionList.Length; ++i)
            {
                if(tweenPositionList[i].delay == 0)
                {
                    tweenPositionList[i].value = tweenPositionList[i].from;
                }
            }
        }

        if(tweenScaleList != null)
        {
            for(int i = 0; i < tweenScaleList.Length; ++i)
            {
                if(tweenScaleList[i].delay == 0)
                {
                    tweenScaleList[i].value = tweenScaleList[i].from;
                }
            }
        }

        if(tweenAlphaList != null)
        {
            for(int i = 0; i < tweenAlphaList.Length; ++i)
            {
                if(tweenAlphaList[i].delay == 0)
                {
                    tweenAlphaList[i].value = tweenAlphaList[i].from;
                }
            }
        }

        if(tweenColorList != null)
        {
            for(int i = 0; i < tweenColorList.Length; ++i)
            {
                if(tweenColorList[i].delay == 0)
                {
                    tweenColorList[i].value = tweenColorList[i].from;
                }
            }
        }

        if(tweenRotationList != null)
        {
            for(int i = 0; i < tweenRotationList.Length; ++i)
            {
                if(tweenRotationList[i].delay == 0)
                {
                    // Rotation tweens store from and to as Euler angles, so the value is built as
                    // a quaternion.
                    tweenRotationList[i].value = Quaternion.Euler(tweenRotationList[i].from);
                }
            }
        }
    }

    void SetStartValue()
    {
        if(tweenPositionList != null)
        {
            for(int i = 0; i < tweenPositionList.Length; ++i)
            {
                tweenPositionList[i].value = tweenPositionList[i].from;
            }
        }

        if(tweenScaleList != null)
        {
            for(int i = 0; i < tweenScaleList.Length; ++i)
            {
                tweenScaleList[i].value = tweenScaleList[i].from;
            }
        }

        if(tweenAlphaList != null)
        {
            for(int i = 0; i < tweenAlphaList.Length; ++i)
            {
                tweenAlphaList[i].value = tweenAlphaList[i].from;
            }
        }

        if(tweenColorList != null)
        {
            for(int i = 0; i < tweenColorList.Length; ++i)
            {
                tweenColorList[i].value = tweenColorList[i].from;
            }
        }

        if(tweenRotationList != null)
        {
            for(int i = 0; i < tweenRotationList.Length; ++i)
            {
                tweenRotationList[i].value = Quaternion.Euler(tweenRotationList[i].from);
            }
        }
    }

    void SetEndValue()
    {
        if(tweenPositionList != null)
        {
            for(int i = 0; i < tweenPositionList.Length; ++i)
            {
                tweenPositionList[i].value = tweenPositionList[i].to;
            }
        }

        if(tweenScaleList != null)
        {
            for(int i = 0; i < tweenScaleList.Length; ++i)
            {
                tweenScaleList[i].value = tweenScaleList[i].to;
            }
        }

        if(tweenAlphaList != null)
        {
            for(int i = 0; i < tweenAlphaList.Length; ++i)
            {
                tweenAlphaList[i].value = tweenAlphaList[i].to;
            }
        }

        if(tweenColorList != null)
        {
            for(int i = 0; i < tweenColorList.Length; ++i)
            {
                tweenColorList[i].value = tweenColorList[i].to;
            }
        }

        if(tweenRotationList != null)
        {
            for(int i = 0; i < tweenRotationList.Length; ++i)
            {
                tweenRotationList[i].value = Quaternion.Euler(tweenRotationList[i].to);
            }
        }
    }

    /// <summary>
    /// Stops every tween where it is without changing its value; IsPlaying returns false
    /// afterwards.
    /// </summary>
    public void Disable()
    {
        if(tweenPositionList != null)
        {
            for(int i = 0; i < tweenPositionList.Length; ++i)
            {
                tweenPositionList[i].enabled = false;
            }
        }

        if(tweenScaleList != null)
        {
            for(int i = 0; i < tweenScaleList.Length; ++i)
            {
                tweenScaleList[i].enabled = false;
            }
        }

        if(tweenAlphaList != null)
        {
            for(int i = 0; i < tweenAlphaList.Length; ++i)
            {
                tweenAlphaList[i].enabled = false;
            }
        }

        if(tweenColorList != null)
        {
            for(int i = 0; i < tweenColorList.Length; ++i)
            {
                tweenColorList[i].enabled = false;
            }
        }

        if(tweenRotationList != null)
        {
            for(int i = 0; i < tweenRotationList.Length; ++i)
            {
                tweenRotationList[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// Returns the largest delay plus duration over all tweens. For example, a position tween of
    /// 0.3 s with no delay and an alpha tween of 0.2 s after 0.25 s give 0.45. Null or empty arrays
    /// add nothing, so an empty list yields 0. The tween style is not read, so the result covers
    /// one pass.
    /// </summary>
    public float GetPlayingTime()
    {
        float time = 0;

        if(tweenPositionList != null)
        {
            for(int i = 0; i < tweenPositionList.Length; ++i)
            {
                time = Mathf.Max(tweenPositionList[i].duration+tweenPositionList[i].delay, time);
            }
        }

        if(tweenScaleList != null)
        {
            for(int i = 0; i < tweenScaleList.Length; ++i)
            {
                time = Mathf.Max(tweenScaleList[i].duration+tweenScaleList[i].delay, time);
            }
        }

        if(tweenAlphaList != null)
        {
            for(int i = 0; i < tweenAlphaList.Length; ++i)
            {
                time = Mathf.Max(tweenAlphaList[i].duration+tweenAlphaList[i].delay, time);
            }
        }

        if(tweenColorList != null)
        {
            for(int i = 0; i < tweenColorList.Length; ++i)
            {
                time = Mathf.Max(tweenColorList[i].duration+tweenColorList[i].delay, time);
            }
        }

        if(tweenRotationList != null)
        {
            for(int i = 0; i < tweenRotationList.Length; ++i)
            {
                time = Mathf.Max(tweenRotationList[i].duration+tweenRotationList[i].delay, time);
            }
        }

        return time;
    }

    /// <summary>
    /// Returns true as soon as any tween in any array is still enabled, checking position, scale,
    /// alpha, color, then rotation; a list with no tweens returns false.
    /// </summary>
    public bool IsPlaying()
    {
        if(tweenPositionList != null)
        {
            for(int i = 0; i < tweenPositionList.Length; ++i)
            {
                if(tweenPositionList[i].enabled)
                {
                    return true;
                }
            }
        }

        if(tweenScaleList != null)
        {
            for(int i = 0; i < tweenScaleList.Length; ++i)
            {
                if(tweenScaleList[i].enabled)
                {
                    return true;
                }
            }
        }

        if(tweenAlphaList != null)
        {
            for(int i = 0; i < tweenAlphaList.Length; ++i)
            {
                if(tweenAlphaList[i].enabled)
                {
                    return true;
                }
            }
        }

        if(tweenColorList != null)
        {
            for(int i = 0; i < tweenColorList.Length; ++i)
            {
                if(tweenColorList[i].enabled)
                {
                    return true;
                }
            }
        }

        if(tweenRotationList != null)
        {
            for(int i = 0; i < tweenRotationList.Length; ++i)
            {
                if(tweenRotationList[i].enabled)
                {
                    return true;
                }
            }
        }

        return false;
    }
}

/// <summary>
/// Each public method acts on one list and does nothing, or returns 0 or false, when that list is
/// null.
/// </summary>
public class TweenController : MonoBehaviour
{
	public TweenAnimList tweenOpenAnim;
	public TweenAnimList tweenCloseAnim;

	/// <summary>
	/// Both lists start out stopped, with undelayed tweens at their from values, before the first
	/// frame.
	/// </summary>
	void Awake()
	{
		ResetTweenOpenAnim();
		ResetTweenCloseAnim();
	}

    // 重置 open close ani
    public void Reset()
    {
        ResetTweenOpenAnim();
        ResetTweenCloseAnim();
    }

    // 设置 close 动画的Size扩展
    public void SetTweenCloseAnimScale(float multiple)
    {
		// Applies to the close list only, and compounds with earlier calls.
		if (tweenCloseAnim != null)
		{
			tweenCloseAnim.SetSize(multiple);
		}
    }

    // 设置 open 动画的Size扩展
    public void SetTweenOpenAnimScale(float multiple)
    {
		if (tweenOpenAnim != null)
		{
			tweenOpenAnim.SetSize(multiple);
		}
    }
    

    // 设置 close 动画的动画时间
    public void SetTweenCloseAnimDuration(float duration)
    {
		if (tweenCloseAnim != null)
		{
			tweenCloseAnim.SetDuration(duration);
		}
    }

    // 设置 open 動畫的動畫時間
    public void SetTweenOpenAnimDuration(float duration)
    {
		if (tweenOpenAnim != null)
		{
			tweenOpenAnim.SetDuration(duration);
		}
    }

	public void ResetTweenOpenAnim()
	{
		if (tweenOpenAnim != null)
		{
			tweenOpenAnim.Reset();
		}
	}

	public void ResetTweenCloseAnim()
	{
		if (tweenCloseAnim != null)
		{
			tweenCloseAnim.Reset();
		}
	}

	/// <summary>
	/// Reset runs before Play, so each open playback starts over from the from values even if the
	/// previous one is still running.
	/// </summary>
	public void PlayTweenOpenAnim()
	{
		if (tweenOpenAnim != null)
		{
			tweenOpenAnim.Reset();
			tweenOpenAnim.Play();
		}
	}

	public void PlayTweenCloseAnim()
	{
		if (tweenCloseAnim != null)
		{
			tweenCloseAnim.Reset();
			tweenCloseAnim.Play();
		}
	}

    // 获取 open 动画的播放时间
    public float GetPlayingTimeOpenAnim()
    {
        // Returns 0 when the open list is missing, the same as for a list with no tweens.
        if (tweenOpenAnim != null)
        {
            return tweenOpenAnim.GetPlayingTime();
        }
        
        return 0;
    }

    // 获取 close 动画的播放时间
	public float GetPlayingTimeCloseAnim()
	{
		if (tweenCloseAnim != null)
		{
			return tweenCloseAnim.GetPlayingTime();
		}

		return 0;
	}

	/// <summary>
	/// Checking the flags here, after every Update call, lets a flag set during this frame's Update
	/// start its animation in the same frame. Clearing the flag afterwards limits it to one
	/// playback.
	/// </summary>
	void LateUpdate()
	{
        // open 动画播放标识
		if (tweenOpenAnim!=null && tweenOpenAnim.play)
		{
			PlayTweenOpenAnim();
			tweenOpenAnim.play = false;
		}

        // close 动画播放标识
		if (tweenCloseAnim!=null && tweenCloseAnim.play)
		{
			PlayTweenCloseAnim();
			tweenCloseAnim.play = false;
         }
	}

	/// <summary>
	/// Puts every open tween at its from value, stopped, whatever its delay.
	/// </summary>
	public void SetStartOpenAni()
	{
		if (tweenOpenAnim != null)
		{
			tweenOpenAnim.ResetStart();
		}
	}

	public void SetStartCloseAni()
	{
		if (tweenCloseAnim != null)
		{
			tweenCloseAnim.ResetStart();
		}
	}

	/// <summary>
	/// Puts every open tween at its to value, stopped, which shows the opened state without
	/// animating.
	/// </summary>
	public void SetEndOpenAnim()
	{
		if (tweenOpenAnim != null)
		{
			tweenOpenAnim.ResetEnd();
		}
	}

	public void SetEndCloseAnim()
	{
		if (tweenCloseAnim != null)
		{
			tweenCloseAnim.ResetEnd();
		}
	}

    public void DisableOpenAnim()
    {
        if (tweenOpenAnim != null)
        {
            tweenOpenAnim.Disable();
        }
    }

    // 禁用 close 动画
    public void DisableCloseAnim()
    {
        if (tweenCloseAnim != null)
        {
            tweenCloseAnim.Disable();
        }
    }

    // 动画播放中
	public bool IsPlayingOpenAni()
	{
		// Stays true until every open tween component has been disabled.
		if (tweenOpenAnim != null)
		{
			return tweenOpenAnim.IsPlaying();
		}

		return false;
	}

	public bool IsPlayingCloseAni()
	{
		if (tweenCloseAnim != null)
		{
			return tweenCloseAnim.IsPlaying();
		}

		return false;
	}
}
