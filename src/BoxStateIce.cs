/*
 * Tracks a box freezing over several turns and shows it with two alpha tweens, a half-ice layer
 * and a full-ice layer. SetIce starts at step Half01 and fades the half layer in. Each SetNextTurn
 * then moves one step while the step is at most m_stepMax, and the Full step cross-fades from half
 * to full. IsFrozen becomes true once the step passes m_stepMax, and Reset on Awake and OnDisable
 * clears everything.
 */
using UnityEngine;

public class BoxStateIce : MonoBehaviour
{
	private enum Step
	{
		None = -1,

		Half01 = 0,
		Half02 = 1,
		Full = 2
	}

	private enum TweenStep
	{
		// Half -> Full
		ToHalf = 0,
		ToFull = 1
	}

	public TweenAlpha[] m_goTweenStep;

	private int m_iceTurnMax;
	public int iceTurnMax { get { return m_iceTurnMax; } }

	private int m_step;
	public int step { get { return m_step; } }
	private int m_stepMax;

	private bool m_isIced;

	
	private void Awake()
	{
		Reset();
	}

	private void OnDisable()
	{
		Reset();
	}

	public void Reset()
	{
		// Before SetIce the limit is Half02, but m_isIced is false, so IsFrozen stays false.
		m_stepMax = (int)Step.Half02;
		m_isIced = false;
		SetStep((int)Step.None);
	}

	/// <summary>
	/// Any step outside 0..2, including None, hides every tween object.
	/// </summary>
	public void SetStep(int step)
	{
		m_step = step;
		switch ((Step)step)
		{
			case Step.None:
				{
					for (int i=0; i< m_goTweenStep.Length; i++)
					{
						m_goTweenStep[i].gameObject.SetActive(false);
					}
					break;
				}
			case Step.Half01:
				{
					m_goTweenStep[(int)TweenStep.ToHalf].gameObject.SetActive(true);
					m_goTweenStep[(int)TweenStep.ToHalf].from = 0f;
					m_goTweenStep[(int)TweenStep.ToHalf].to = 1f;
					m_goTweenStep[(int)TweenStep.ToHalf].duration = 0.7f;
					m_goTweenStep[(int)TweenStep.ToHalf].enabled = true;
					m_goTweenStep[(int)TweenStep.ToHalf].ResetToBeginning();
					break;
				}
			case Step.Half02:
				{
					// none
					break;
				}
			case Step.Full:
				{
					// Full reuses the ToHalf tween in reverse (1 to 0) while ToFull fades in (0 to
					// 1), giving a 0.7 s cross-fade.
					m_goTweenStep[(int)TweenStep.ToHalf].gameObject.SetActive(true);
					m_goTweenStep[(int)TweenStep.ToHalf].from = 1f;
					m_goTweenStep[(int)TweenStep.ToHalf].to = 0f;
					m_goTweenStep[(int)TweenStep.ToHalf].duration = 0.7f;
					m_goTweenStep[(int)TweenStep.ToHalf].enabled = true;
					m_goTweenStep[(int)TweenStep.ToHalf].ResetToBeginning();

					m_goTweenStep[(int)TweenStep.ToFull].gameObject.SetActive(true);
					m_goTweenStep[(int)TweenStep.ToFull].from = 0f;
					m_goTweenStep[(int)TweenStep.ToFull].to = 1f;
					m_goTweenStep[(int)TweenStep.ToFull].duration = 0.7f;
					m_goTweenStep[(int)TweenStep.ToFull].enabled = true;
					m_goTweenStep[(int)TweenStep.ToFull].ResetToBeginning();
					break;
				}
			default:
				{
					for (int i = 0; i < m_goTweenStep.Length; i++)
					{
						m_goTweenStep[i].gameObject.SetActive(false);
					}
					break;
				}
		}
	}

	public void SetIce(int iceTurnMax)
	{
		m_isIced = true;
		m_iceTurnMax = iceTurnMax;
		m_stepMax = iceTurnMax;
		SetStep((int)Step.Half01);
	}

	/// <summary>
	/// With SetIce(1), the step goes 0 to 1 on the first turn and 1 to 2 (Full) on the second,
	/// where 2 &gt; 1 makes IsFrozen true and later calls no longer advance.
	/// </summary>
	public void SetNextTurn()
	{
		if (m_step <= m_stepMax)
		{
			SetStep(m_step + 1);
		}
	}

	public bool IsIced()
	{
		return m_isIced;
	}
	
	public bool IsFrozen()
	{
		if ((m_isIced) && m_step > m_stepMax)
		{
			return true;
		}

		return false;
	}

}
