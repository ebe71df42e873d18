/*
 * Base grid block that subclasses extend. It holds the parent BlockList, CSV info and grid
 * position. In Awake it adds its own tween components for the create or release animation and for
 * moves. It offers virtual hooks for the turn-end phases, item use and saving, which return
 * neutral defaults here. It also manages per-skill targeting effects and a lazily built grinder
 * shrink tween.
 */
using UnityEngine;

//블록 기본 class
public class Block : MonoBehaviour
{
	/// <summary>
	/// Lets blocks take part in separate turn-end stages. Every block uses StepNormal unless a
	/// subclass overrides GetTurnEndStep.
	/// </summary>
	public enum TurnEndStep
	{
		None = -1,
		StepNormal = 0,
		StepCannon = 1,
		StepDragon = 2,
		StepPoisonFog = 3,
		Max = 4,
	}

	protected BlockList		m_blockList = null;                                         // 부모 배열
	protected CSVBlockInfo m_csvBlockInfo = null;
	protected Vector2		m_posInBlockList = new Vector2();                           // 어레이 상 X, Y위치
	UITweener[] m_tween = null;
	protected Const.EffectType m_effectDestroyType = Const.EffectType.None;

	public GameObject m_effectParent;
	protected EffectParticle m_effectDestory = null;    // 파괴 이펙트
	protected int m_paramIdx = 0;

	protected TweenPosition m_moveTweenPosition = null;					// 이동 트윈
	protected EffectParticle m_effectAngryTargeting =null;
	protected EffectParticle m_effectGravityTargeting = null;

	/// <summary>
	/// Horizontal offset, in local units, that the create or release animation slides across.
	/// </summary>
	private const float MOVE_TWEEN_LENGTH = 57f;

	private TweenScale m_createTweenScale = null;
	private TweenPosition m_createTweenPosition = null;

	private TweenScale m_grinderTween = null;
	private float m_grinderTweenDuration = 0.15f;

	public GameObject m_UIParent;


	//Property
	public BlockList blockList
	{
		get { return m_blockList; }
	}
	public CSVBlockInfo csvBlockInfo
	{
		get { return m_csvBlockInfo; }
	}
	public Vector2 posInBlockList
	{
		get { return m_posInBlockList; }
	}

	public UITweener[] tween
	{
		get { return m_tween; }
		set { m_tween = value; }
	}

	/// <summary>
	/// The tweens are added here so the tween methods can use them without creating them.
	/// IsPlayingCreateTween and IsPlayingMoveTween read them with no null check.
	/// </summary>
	protected virtual void Awake()
	{
		InitCreateTween();
		InitMoveTween();
	}

	/// <summary>
	/// Resets the grinder shrink so a reused block comes back at full scale.
	/// </summary>
	protected virtual void OnDisable()
	{
		StopEffectGrinder();
	}

	/// <summary>
	/// Blocks are reused, so leftover create tweens are switched off. The destroy effect is loaded
	/// at most once, and only if m_effectDestroyType is set to something other than None. The move
	/// tween takes the gravity dummy curve when one exists.
	/// </summary>
	public virtual void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
		m_blockList = blockList;
		m_csvBlockInfo = csv;
		m_posInBlockList.x = x;
		m_posInBlockList.y = y;

		if (m_createTweenScale != null)
		{
			m_createTweenScale.enabled = false;
		}
		if (m_createTweenPosition != null)
		{
			m_createTweenPosition.enabled = false;
		}

		if (m_effectDestroyType != Const.EffectType.None)
		{
			if (m_effectDestory == null)
			{
				Const.Inst.LoadEffect(m_effectDestroyType, m_effectParent, m_blockList.effectDepth, out m_effectDestory);
			}
		}

		if (m_effectDestory)
		{
			m_effectDestory.gameObject.SetActive(false);
		}

		if(m_blockList.m_goTweenSkillGravityDummy != null)
			m_moveTweenPosition.animationCurve = m_blockList.m_goTweenSkillGravityDummy.animationCurve;
	}

	public virtual void LoadFromParam(int[] param)
	{
		m_paramIdx = 0;
	}

	public virtual void SaveToParam(int[] param)
	{
		m_paramIdx = 0;
	}

	//턴 종료시 ui의 변환,업데이트... 같은 기능을 다시 정의하게됩니다.
	public virtual void StartTurnEnd()
	{
	}

	/// <summary>
	/// Turn-end work counts as finished only when there is no destroy effect or it has stopped
	/// playing.
	/// </summary>
	public virtual bool IsEndTurnEnd()
	{
		if (m_effectDestory != null && m_effectDestory.IsPlaying())
		{
			return false;
		}
		return true;
	}

	//턴 종료시 처리 순서를 변경하기위해 추가 됩니다. default로 normal을 리턴합니다.
	public virtual TurnEndStep GetTurnEndStep()
	{
		return TurnEndStep.StepNormal;
	}

	//Turnend가 끝난후 ui의 변환,업데이트... 같은 기능을 다시 정의하게됩니다.
	public virtual void StartNextTurnEnd()
	{
	}

	public virtual bool IsEndNextTurnEnd()
	{
		return true;
	}

	//새로운 라인이 추가 되었을때 라인을 이동 시킴.
	public virtual void UpdateNextTurn(int x, int y, bool firstTurn)
	{
		m_posInBlockList.x = x;
		m_posInBlockList.y = y;
	}

	//라인 이동
	public void SetPosInBlockList(int x, int y)
	{
		m_posInBlockList.x = x;
		m_posInBlockList.y = y;
	}

	//상자의 사용 여부 ( 상자일경우만 )
	public virtual bool IsUsed()
	{
		return false;
	}

	//해당 포지션에 블록이 있는지 확인
	public bool IsSelfPosInBlockList(Vector2 posInBlockList)
	{
		if (m_posInBlockList.x == posInBlockList.x
			&& m_posInBlockList.y == posInBlockList.y)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the row at which the block is released: 9 when box counting applies, otherwise 8.
	/// For example, y of 8 releases a normal block but not a counted one.
	/// </summary>
	public bool IsReleaseY(int y)
	{
		if (Const.Inst.IsEnableBoxCount(m_csvBlockInfo, this))
		{
			return (y >= 9);
		}
		else
		{
			return (y >= 8);
		}
	}


#region CreateAnimation

	private void InitCreateTween()
	{
		m_createTweenScale = gameObject.AddComponent<TweenScale>();
		m_createTweenScale.enabled = false;
		m_createTweenPosition = gameObject.AddComponent<TweenPosition>();
		m_createTweenPosition.enabled = false;
	}

	private void InitMoveTween()
	{
		m_moveTweenPosition = gameObject.AddComponent<TweenPosition>();
		m_moveTweenPosition.enabled = false;
	}

	//아이템 사용시 사용된 블록(빈칸처리될 블록) 애니메이션 실행
	public virtual bool IsPlayReleaseUsedBlock()
	{
		return false;
	}

	//아이템 사용시 사용된 블록(빈칸처리될 블록) 애니메이션 실행
	public virtual void PlayReleaseUsedBlock()
	{
	}

	public virtual bool IsPlayingReleaseBlockByPosY()
	{
		return IsPlayingCreateTween();
	}

	//바닥에 닿았을때 애니메이션 실행
	public virtual void PlayReleaseBlockByPosY(float duration, bool forward)
	{
		PlayCreateTween(duration, forward);
	}

	/// <summary>
	/// Forward grows the x scale from 0 to 1 while sliding in from 57 units right of the current
	/// spot. Backward does the reverse. It returns false and changes nothing while either create
	/// tween is still enabled.
	/// </summary>
	public virtual bool PlayCreateTween(float duration, bool forward)
	{
		if (m_createTweenScale == null)
		{
			Debug.LogError("[Block] Invalid CreateTweenScale");
			return false;
		}

		if (m_createTweenPosition == null)
		{
			Debug.LogError("[Block] Invalid CreateTweenPosition");
			return false;
		}

		if (IsPlayingCreateTween())
		{
			return false;
		}
		if (forward)
		{
			m_createTweenScale.from = new Vector3(0, 1, 1);
			m_createTweenScale.to = new Vector3(1, 1, 1);
		}
		else
		{
			m_createTweenScale.from = new Vector3(1, 1, 1);
			m_createTweenScale.to = new Vector3(0, 1, 1);
		}
		m_createTweenScale.duration = duration;
		m_createTweenScale.enabled = true;
		m_createTweenScale.ResetToBeginning();

		// The start point is read at call time. A block at local (100,0) going forward moves from
		// (157,0) to (100,0).
		Vector3 from = transform.localPosition;
		if (forward)
		{
			m_createTweenPosition.from = from + new Vector3(MOVE_TWEEN_LENGTH, 0, 0);
			m_createTweenPosition.to = from;
		}
		else
		{
			m_createTweenPosition.from = from;
			m_createTweenPosition.to = from + new Vector3(MOVE_TWEEN_LENGTH, 0, 0);
		}
		m_createTweenPosition.duration = duration;
		m_createTweenPosition.ResetToBeginning();
		m_createTweenPosition.enabled = true;
		return true;
	}

	/// <summary>
	/// A create tween counts as playing while either of its two tween components is enabled.
	/// </summary>
	public bool IsPlayingCreateTween()
	{
		if (m_createTweenPosition.enabled || m_createTweenScale.enabled)
		{
			return true;
		}
		return false;
	}

	public virtual bool IsIgnoreBlock()
	{
		return false;
	}

#endregion

#region AngerTargeting
	/// <summary>
	/// Loads at most one hidden effect per skill type, either Gravity or Angry. Other types do
	/// nothing.
	/// </summary>
	public void LoadTargetingEffect(Const.SkillType skilltype)
	{
		if (skilltype == Const.SkillType.Gravity)
		{
			if (m_effectGravityTargeting != null)
			{
				return;
			}

			Const.Inst.LoadEffect(Const.EffectType.SkillGravityTarget, m_effectParent, m_blockList.effectDepth, out m_effectGravityTargeting);

			m_effectGravityTargeting.gameObject.SetActive(false);
		}
		else if (skilltype == Const.SkillType.Angry)
		{
			if (m_effectAngryTargeting != null)
			{
				return;
			}

			Const.Inst.LoadEffect(Const.EffectType.SkillTargetAttackedBlocks, m_effectParent, m_blockList.effectDepth, out m_effectAngryTargeting);

			m_effectAngryTargeting.gameObject.SetActive(false);
		}
		else
		{
		}
	}

	/// <summary>
	/// The Angry targeting effect turns itself off 1.5 seconds after it is shown.
	/// </summary>
	private System.Collections.IEnumerator CoStopAngryTargeting()
	{
		yield return new WaitForSeconds(1.5f);
		StopTargetingEffect(Const.SkillType.Angry);
	}

	public void ShowTargetingEffect(Const.SkillType skilltype)
	{
		if (skilltype == Const.SkillType.Gravity)
		{
			if (m_effectGravityTargeting == null)
			{
				LoadTargetingEffect(skilltype);
			}

			m_effectGravityTargeting.gameObject.SetActive(true);
			m_effectGravityTargeting.Play();
		}
		else if (skilltype == Const.SkillType.Angry)
		{
            if (m_effectAngryTargeting == null)
            {
                LoadTargetingEffect(skilltype);
            }

            m_effectAngryTargeting.gameObject.SetActive(true);
			m_effectAngryTargeting.Play();

			// Stopping first restarts the 1.5-second countdown on each repeat show.
			StopCoroutine("CoStopAngryTargeting");
			StartCoroutine("CoStopAngryTargeting");
		}
		else
		{
		}
	}

	public void StopTargetingEffect(Const.SkillType skilltype)
	{
		if (skilltype == Const.SkillType.Gravity)
		{
			if (m_effectGravityTargeting == null)
			{
				return;
			}

			m_effectGravityTargeting.Stop();
			m_effectGravityTargeting.gameObject.SetActive(false);
		}
		else if (skilltype == Const.SkillType.Angry)
		{
			if (m_effectAngryTargeting == null)
			{
				return;
			}

			m_effectAngryTargeting.Stop();
			m_effectAngryTargeting.gameObject.SetActive(false);
		}
		else
		{
		}
	}

	public bool IsPlayingTargetingEffect(Const.SkillType skilltype)
	{
		if (skilltype == Const.SkillType.Gravity)
		{
			if (m_effectGravityTargeting.IsPlaying())
			{
				return true;
			}
		}
		else if (skilltype == Const.SkillType.Angry)
		{
			if (m_effectAngryTargeting.IsPlaying())
			{
				return true;
			}
		}
		else
		{
		}

		return false;
	}
#endregion

#region MoveAnimation

	/// <summary>
	/// Moves from the current local position to the target over the given duration. It refuses,
	/// returning false, while a move is already under way.
	/// </summary>
	public virtual bool PlayMoveTween(Vector2 to, float duration)
	{
		if (m_moveTweenPosition == null)
		{
			Debug.LogError("[Block] Invalid moveTweenPosition");
			return false;
		}

		if (IsPlayingMoveTween())
		{
			return false;
		}

		Vector3 from = transform.localPosition;
		m_moveTweenPosition.from = from;
		m_moveTweenPosition.to = to;
		m_moveTweenPosition.duration = duration;
		m_moveTweenPosition.ResetToBeginning();
		m_moveTweenPosition.enabled = true;
		return true;
	}

	public bool IsPlayingMoveTween()
	{
		if (m_moveTweenPosition.enabled)
		{
			return true;
		}
		return false;
	}

#endregion

#region Grinder
	//그라인더 이펙트
	public virtual void ShowEffectGrinder()
	{
		// The grinder tween is built on first use, on the UI parent. It shrinks x and y from 1 to
		// 0 over 0.15 seconds.
		if (m_grinderTween == null && m_UIParent != null)
		{
			m_grinderTween = m_UIParent.gameObject.AddComponent<TweenScale>();
			m_grinderTween.duration = m_grinderTweenDuration;
			m_grinderTween.from = new Vector3(1.0f, 1.0f, 1.0f);
			m_grinderTween.to = new Vector3(0.0f, 0.0f, 1.0f);
			m_grinderTween.enabled = false;
		}

		m_grinderTween.enabled = true;
		m_grinderTween.ResetToBeginning();
	}

	public virtual bool IsPlayingGrinder()
	{
		if (m_grinderTween.enabled)
		{
			return true;
		}
		return false;
	}

	//그라인더 이펙트
	public virtual void StopEffectGrinder()
	{
		// Restores full scale so the block shows normally after being reused.
		if (m_grinderTween != null)
		{
			m_grinderTween.enabled = false;
			m_grinderTween.transform.localScale = new Vector3(1, 1, 1);
		}
	}
#endregion
}
