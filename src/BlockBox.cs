/*
 * Models a block with a hit-point count (duration) that balls wear down, plus a temporary wall
 * state. Init sets the layer, hit points and Enable status. CollisionBall turns ball power into a
 * discount through GetDiscount. Discount then lowers the count, clamps it at zero, raises a
 * game-point event and, at zero, switches to DurationZero. That state plays the destroy effect,
 * hides the collider and UI and hands the box to the block list for removal. A wall only plays
 * effects when hit, and StartNextTurnEnd counts its turns down until the game slot turns it back
 * into a box.
 */
using UnityEngine;
using System.Collections;

public class BlockBox : Block
{
	/// <summary>
	/// Enable and Wall accept damage (see IsEnableDiscount); DurationZero is the destroyed state
	/// and ignores further discounts.
	/// </summary>
	public enum Status
	{
		Enable,
		DurationZero,
		Wall,
	}

	/// <summary>
	/// Selects which of the three wall particle effects ShowEffectWall and StopEffectWall act on.
	/// </summary>
	public enum WallEffect
	{
		Create,
		Hit,
		Destroy,
	}

	/// <summary>
	/// Set by the SetStatus* methods; CollisionBall, ShowEffectHit, IsWall and IsEnableDiscount
	/// branch on it.
	/// </summary>
	protected BlockBox.Status m_status;

	public Collider2D m_collider;
	public GameObject m_goShowUI;
	public GameObject m_goBg;
	public UIImageLabel m_goDuration;

	/// <summary>
	/// Starting hit points, kept apart from m_duration so DiscountByPercent takes a share of the
	/// original value rather than of what remains.
	/// </summary>
	protected int m_initDuration;
	protected int m_duration;

	protected TweenController m_ballHitTween;
	/// <summary>
	/// The hit tween scales the background up to 106% over 0.01 s, then back to 100% over another
	/// 0.01 s after an equal delay.
	/// </summary>
	protected const float m_hitScale = 1.06f;
	protected const float m_hitStartDuration = 0.01f;
	protected const float m_hitEndDuration = 0.01f;

	protected Const.SoundType m_ballHitSound = Const.SoundType.BoxHit;

	private EffectParticle m_effectElectricHit;
	private EffectParticle m_effectElectricShork;

	private EffectParticle m_effectWallCreate;
	private EffectParticle m_effectWallHit;
	private EffectParticle m_effectWallDestroy;
	public Animator m_goWallHitAni;
	/// <summary>
	/// Turns left before a wall reverts: set in SetStatusWall, decremented in StartNextTurnEnd,
	/// reset to 0 in Init.
	/// </summary>
	private int m_wallTurnCount;

	public int initDuration { get { return m_initDuration; } }
	public int duration { get { return m_duration; } }
	public int wallTurnCount
	{
		get { return m_wallTurnCount; }
		set { m_wallTurnCount = value; }
	}

	/// <summary>
	/// When set, for example from the Inspector, the next LateUpdate clears it and plays the hit
	/// effect once.
	/// </summary>
	public bool testShowHit = false;

	protected override void Awake()
	{
		base.Awake();

		// Reuses a TweenController already on the background if there is one; otherwise builds one
		// from two disabled TweenScale steps, the second delayed by the first's duration so they
		// play as grow-then-shrink.
		if(m_goBg != null)
		{
			m_ballHitTween = m_goBg.gameObject.GetComponent<TweenController>();
			if(m_ballHitTween==null)
			{
				TweenScale t1 = m_goBg.gameObject.AddComponent<TweenScale>();
				t1.duration = m_hitStartDuration;
				t1.from = new Vector3(1f,1f,1f);
				t1.to = new Vector3(m_hitScale,m_hitScale,m_hitScale);
				t1.enabled = false;

				TweenScale t2 = m_goBg.gameObject.AddComponent<TweenScale>();
				t2.delay = m_hitStartDuration;
				t2.duration = m_hitEndDuration;
				t2.from = new Vector3(m_hitScale,m_hitScale,m_hitScale);
				t2.to = new Vector3(1f,1f,1f);
				t2.enabled = false;

				m_ballHitTween = m_goBg.gameObject.AddComponent<TweenController>();
				m_ballHitTween.tweenOpenAnim = new TweenAnimList();
				m_ballHitTween.tweenOpenAnim.tweenScaleList = new TweenScale[2];
				m_ballHitTween.tweenOpenAnim.tweenScaleList[0] = t1;
				m_ballHitTween.tweenOpenAnim.tweenScaleList[1] = t2;
			}
		}

		// The wall hit animator stays hidden until a wall's create effect has finished playing.
		if(m_goWallHitAni!=null)
		{
			m_goWallHitAni.gameObject.SetActive(false);
		}
	}

	protected virtual void LateUpdate()
	{
		if(testShowHit)
		{
			testShowHit = false;
			ShowEffectHit();
		}
	}

	/// <summary>
	/// Dispatches to the virtual per-status method so subclasses can extend each transition;
	/// Discount uses it to destroy a box at zero.
	/// </summary>
	public void SetStatus(BlockBox.Status status)
	{
		switch(status)
		{
		case BlockBox.Status.Enable:			SetStatusEnable();			break;
		case BlockBox.Status.DurationZero:		SetStatusDurationZero();	break;
		case BlockBox.Status.Wall:				SetStatusWall();			break;
		default:	Debug.LogError("[BlockBox] Invalid Status : "+status);		break;
		}
	}

	public virtual void SetStatusWall()
	{
		m_status = BlockBox.Status.Wall;

		if(m_collider != null)	{ m_collider.gameObject.SetActive(true); }
		if(m_goShowUI != null)	{ m_goShowUI.SetActive(true); }

		// CreateWallEffect runs first so ShowEffectWall has loaded effects to play; a null effect
		// makes the coroutine do nothing.
		CreateWallEffect();
		ShowEffectWall(BlockBox.WallEffect.Create);

		if(m_blockList != null) // 테스트 씬에서 오류 피하기 위해
		{
			// A skill parameter of 2 sets the count to 3, so the wall reverts at the third
			// StartNextTurnEnd, where --m_wallTurnCount reaches 0.
			m_wallTurnCount = m_blockList.GetSkillParam(Const.SkillType.Wall, 1, 1) + 1;
		}
	}

	public virtual void SetStatusEnable()
	{
		m_status = BlockBox.Status.Enable;

		if(m_collider != null)	{ m_collider.gameObject.SetActive(true); }
		if(m_goShowUI != null)	{ m_goShowUI.SetActive(true); }
	}

	public virtual void SetStatusDurationZero()
	{
		m_status = BlockBox.Status.DurationZero;

		ShowEffectDestroy();

		// Hiding the collider stops further ball contacts with the destroyed box.
		if (m_collider != null) { m_collider.gameObject.SetActive(false); }
		if (m_goShowUI != null) { m_goShowUI.SetActive(false); }

		if (m_effectElectricHit != null) { m_effectElectricHit.Stop(); m_effectElectricHit.gameObject.SetActive(false); }
		if(m_effectElectricShork!=null) { m_effectElectricShork.Stop(); m_effectElectricShork.gameObject.SetActive(false); }

		// Removal is handed to the block list last, after all local cleanup.
		m_blockList.DestroyBox(this);
	}

	public virtual void ShowEffectDestroy()
	{
		// Plays the destroy particle held in the inherited m_effectDestory field when it is set.
		if (m_effectDestory != null)
		{
			m_effectDestory.gameObject.SetActive(true);
			m_effectDestory.Play();
		}
	}

	/// <summary>
	/// Sets both the starting and current hit points; SetDuration alone changes only the current
	/// value, as LoadFromParam does.
	/// </summary>
	public void InitDuration(int duration)
	{
		m_initDuration = duration;
		SetDuration(duration);
	}

	public void SetDuration(int duration)
	{
		m_duration = duration;
		SetDurationUI();
	}

	/// <summary>
	/// Virtual so subclasses can show the count differently; the base writes the number into the
	/// label when one is assigned.
	/// </summary>
	protected virtual void SetDurationUI()
	{
		if(m_goDuration != null)
		{
			m_goDuration.text = m_duration.ToString();
		}
	}

	public void DiscountByPercent(int percent)
	{
		// Integer percent of the starting hit points with a minimum of 1: initDuration 45 at 10%
		// gives 450/100 = 4, while initDuration 5 at 10% gives 50/100 = 0, raised to 1.
		int discount = (m_initDuration*percent)/100;
		if(discount<=0)
		{
			discount = 1;
		}

		Discount(discount, false);
	}

	/// <summary>
	/// Shorthand for the full overload with sharePair true and electric false.
	/// </summary>
	public void Discount(int discount, bool ballHit)
	{
		Discount( discount, ballHit, true, false );
	}

	public virtual void Discount(int discount, bool ballHit, bool sharePair, bool electric)
	{
		// Discounts are ignored in DurationZero, so a destroyed box is not scored again or passed
		// to DestroyBox a second time.
		if( !IsEnableDiscount() )
		{
			return;
		}

		// hp 감소.
		m_duration -= discount;
		// Clamped so overkill, such as 3 hit points taking 5, leaves 0 rather than -2 and the
		// label never shows a negative count.
		if(m_duration<0)
		{
			m_duration = 0;
		}
		SetDuration(m_duration);
		// A point event is raised for every accepted discount, including the one that brings the
		// box to zero.
		m_blockList.gameSlot.AddGamePointEvent( GameStage.GamePointEvent.BoxHit );


		// 0이 되면 파괴
		if(m_duration==0)
		{
			SetStatus(BlockBox.Status.DurationZero);
		}

		// 상처 이펙트
		if(electric)
		{
			if(m_effectElectricShork!=null)
			{
				m_effectElectricShork.gameObject.SetActive(true);
				m_effectElectricShork.Play();
			}			
		}		
	}

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

		// A layer of -1 leaves the collider's layer unchanged (see InitLayer).
		int layerBox = m_blockList.gameSlot.GetLayerBlock();
		InitLayer( layerBox );

		// Hit points are set before status Enable; then any wall effects left from an earlier use
		// of this object are stopped and the wall count is cleared, so a reused box starts as a
		// plain box.
		InitDuration(initDuration);
		SetStatus(BlockBox.Status.Enable);
		StopEffectWall();

		m_wallTurnCount = 0;
	}

	protected virtual void InitLayer( int layerBox )
	{
		if( layerBox != -1 )
		{
			m_collider.gameObject.layer = layerBox;
		}
	}

	public override void LoadFromParam(int[] param)
	{
		base.LoadFromParam(param);

		// Reads the current hit points at the cursor the base left in the shared array, then
		// advances it; SaveToParam writes the same slot, so the two orders must match, and
		// m_initDuration is not restored.
		SetDuration(param[m_paramIdx]);
		m_paramIdx++;
	}

	public override void SaveToParam(int[] param)
	{
		base.SaveToParam(param);

		param[m_paramIdx] = m_duration;
		m_paramIdx++;
	}

	public override bool IsUsed()
	{
		// A box with zero hit points counts as used whatever the base check says.
		if(m_duration==0)
		{
			return true;
		}
		return base.IsUsed();
	}

	/// <summary>
	/// Hook that turns ball power into damage; the base uses power unchanged, so a ball of power 3
	/// removes 3 hit points.
	/// </summary>
	protected virtual int GetDiscount(int ballPower)
	{
		return ballPower;
	}

	public virtual void CollisionBall(Ball ball)
	{
		// 벽인 경우 처리
		if(m_status==BlockBox.Status.Wall)
		{
			// A wall takes no damage from balls; it only plays the hit effect, and the ball's
			// ignore-block mark is left as it was.
			ShowEffectHit();
			return;
		}

		// 밸런스 수정 을 위한 데미지 공식.
		int discount = GetDiscount( ball.power );

		// hp 감소
		Discount(discount, true);

		// 사운드
		if(m_duration>0)
		{
			// Only the local player's slot plays the hit sound, and the check above skips it when
			// this hit destroyed the box.
			if( m_blockList.gameSlot.isMySelf )
			{
				SoundManager.Inst.PlaySfx(m_ballHitSound);
			}
		}

		// 이펙트
		ShowEffectHit();

		// 스킬 시전
		if( ball.currSkillType != Const.SkillType.None )
		{
			// The same discount is passed on so the skill can reuse the hit's damage.
			SetSkillBall(ball, discount);
		}

		// 한번 충돌 시 계속 충돌 처리를 하는 것 방지.
		if( IsIgnoreBlock() )
		{
			ball.CollideIgnoreBlock();
		}
		else
		{
			ball.ResetCollideIgnoreBlock();
		}
	}

	/// <summary>
	/// Runs after the normal hit: Electric plays a hit effect and has the block list spread
	/// electric damage from this position; ClaymoreBall finishes the box, hides the ball and
	/// triggers an area blast at the ball's position.
	/// </summary>
	protected void SetSkillBall(Ball ball, int discount)
	{
		if(ball.currSkillType == Const.SkillType.Electric)
		{
			if (m_effectElectricHit != null)
			{
				// The electric hit plays for 0.8 s on a surviving box and 0.2 s on one this hit
				// destroyed.
				float playingTime = 0.8f;
				if (m_duration==0)
				{
					playingTime = 0.2f;
				}
				else
				{
					playingTime = 0.8f;
				}

				m_effectElectricHit.m_playingTime = playingTime;
				m_effectElectricHit.gameObject.SetActive(true);
				m_effectElectricHit.Play();
			}
			
			int paramDiscount = ball.currSkillData.GetParam(0);
			m_blockList.SetBlockElectric(this.posInBlockList, paramDiscount, discount);
		}
		else if(ball.currSkillType == Const.SkillType.ClaymoreBall)
		{
            if (m_duration > 0)
			{
                // The remaining hit points are discounted in full, so the box reaches zero and is
                // destroyed.
                Discount(m_duration, false);
			}
			ball.gameObject.SetActive(false);

			Vector3 ballPos = ball.trans.position;
			// Blast power is a percentage of the initial ball count: 20 balls with parameter 0 at
			// 50 give 20*50/100 = 10, truncated by integer division.
			int power = m_blockList.GetInitBallCount() * ball.currSkillData.GetParam(0) / 100;
			// Parameters 2 and 3 give the range and ball count passed to CollideClaymoreBall.
			int paramRange = ball.currSkillData.GetParam(2);
			int paramBallCount = ball.currSkillData.GetParam(3);
			m_blockList.CollideClaymoreBall(ballPos, paramRange, power, paramBallCount);
		}
	}

	/// <summary>
	/// Hook for subclasses; the base does nothing.
	/// </summary>
	public virtual void TriggerBall(Ball ball)
	{
	}

	public bool IsWall()
	{
		if(m_status==BlockBox.Status.Wall)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// A wall counts as damageable here: ball hits on a wall never reach Discount because
	/// CollisionBall returns first, but other callers of Discount still lower a wall's hit points.
	/// </summary>
	public virtual bool IsEnableDiscount()
	{
		if(m_status==Status.Enable || m_status==Status.Wall)
		{
			return true;
		}

		return false;
	}

	public override void StartNextTurnEnd()
	{
		base.StartNextTurnEnd();

		// Destroyed boxes skip the wall countdown.
		if(m_duration==0)
		{
			return;
		}

		// A wall counts down its turns, then is a box again.
		if(IsWall() && --m_wallTurnCount<=0)
		{
			// The game slot performs the revert, then the wall destroy effect plays.
			m_blockList.gameSlot.SetWallBox(this, false);
			ShowEffectWall(BlockBox.WallEffect.Destroy);
		}
	}

	public virtual void CreateWallEffect()
	{
		// Loads the three wall effects only when none is loaded yet; later walls on the same
		// object reuse them.
		if(m_effectWallCreate==null&&m_effectWallHit==null&&m_effectWallDestroy==null)
		{
			Const.Inst.LoadEffect(Const.EffectType.SkillWallCreate,  m_effectParent, m_blockList.effectDepth, out m_effectWallCreate);
			Const.Inst.LoadEffect(Const.EffectType.SkillWallHit,     m_effectParent, m_blockList.effectDepth, out m_effectWallHit);
			Const.Inst.LoadEffect(Const.EffectType.SkillWallDestroy, m_effectParent, m_blockList.effectDepth, out m_effectWallDestroy);
		}
	}

	/// <summary>
	/// Stops and hides every wall effect and the hit animator; Init calls it so a reused box shows
	/// no leftover wall visuals.
	/// </summary>
	private void StopEffectWall()
	{
		if(m_effectWallCreate!=null)
		{
			m_effectWallCreate.Stop();
			m_effectWallCreate.gameObject.SetActive(false);
		}

		if(m_effectWallHit!=null)
		{
			m_effectWallHit.Stop();
			m_effectWallHit.gameObject.SetActive(false);
		}

		if(m_effectWallDestroy!=null)
		{
			m_effectWallDestroy.Stop();
			m_effectWallDestroy.gameObject.SetActive(false);
		}

		if(m_goWallHitAni!=null)
		{
			m_goWallHitAni.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Until this runs, the electric fields stay null and the electric hit and shock steps skip
	/// their effects.
	/// </summary>
	public void CreateElectricEffect()
	{
		if( m_effectElectricHit == null )
		{
			// 한번만 로딩할 것이기 때문에 effect controller 를 사용하지 않음.
			Const.Inst.LoadEffect(
				Const.EffectType.BoxElectricHit,
				m_effectParent,
				m_blockList.effectDepth, out m_effectElectricHit );
		}
		if( m_effectElectricShork == null )
		{
			// 한번만 로딩할 것이기 때문에 effect controller 를 사용하지 않음.
			Const.Inst.LoadEffect(
				Const.EffectType.BoxElectricShock,
				m_effectParent,
				m_blockList.effectDepth, out m_effectElectricShork );
		}
	}

	/// <summary>
	/// Uses the same type-to-field mapping as ShowEffectWall; an unknown value logs an error and
	/// stops nothing.
	/// </summary>
	public virtual void StopEffectWall(BlockBox.WallEffect wallEffectType)
	{
		EffectParticle effect;
		if(wallEffectType == WallEffect.Create)
		{
			effect = m_effectWallCreate;
		}
		else if(wallEffectType == WallEffect.Hit)
		{
			effect = m_effectWallHit;
		}
		else if(wallEffectType == WallEffect.Destroy)
		{
			effect = m_effectWallDestroy;
		}
		else
		{
			Debug.LogError(string.Format("wallEffectType is overflow."));
			effect = null;
		}

		if(effect!=null)
		{
			effect.Stop();
			effect.gameObject.SetActive(false);
		}
	}

    /// <summary>
    /// Plays one wall effect to completion, polling IsPlaying each frame, then stops and hides it.
    /// Create reveals the hit animator afterwards; Hit restarts the animator clip from time 0, then
    /// disables it and resets its local position; Destroy hides the animator first. A null effect
    /// ends the coroutine at once.
    /// </summary>
    private IEnumerator CoShowEffectWall(EffectParticle effect, BlockBox.WallEffect wallEffectType)
    {
		if(effect!=null)
		{
			if(wallEffectType==WallEffect.Create)
			{
				effect.gameObject.SetActive(true);
                effect.Play();

				while (effect.IsPlaying())
				{
					yield return null;
				}

				StopEffectWall(wallEffectType);

				if(m_goWallHitAni!=null)
				{
					m_goWallHitAni.gameObject.SetActive(true);
				}
			}
			else if(wallEffectType==WallEffect.Hit)
			{
				if( m_goWallHitAni != null )
				{
					m_goWallHitAni.enabled = true;
					m_goWallHitAni.Play("Ani_skill_41_wall_hit", -1, 0f);
				}

				effect.gameObject.SetActive(true);
                effect.Play();
                
                while(effect.IsPlaying())
                {
                    yield return null;
                }

				StopEffectWall(wallEffectType);

				m_goWallHitAni.enabled = false;
				m_goWallHitAni.transform.localPosition = Vector3.zero;
			}
			else if(wallEffectType==WallEffect.Destroy)
			{
				if(m_goWallHitAni!=null)
				{
					m_goWallHitAni.gameObject.SetActive(false);
				}

				effect.gameObject.SetActive(true);
                effect.Play();

				while (effect.IsPlaying())
				{
					yield return null;
				}

				StopEffectWall(wallEffectType);
			}
		}

		yield return null;
    }

	/// <summary>
	/// Maps the effect type to its loaded particle and starts CoShowEffectWall with it; an unknown
	/// type logs an error and starts nothing.
	/// </summary>
	public virtual void ShowEffectWall(BlockBox.WallEffect wallEffectType)
	{
		EffectParticle effect;
		if(wallEffectType == WallEffect.Create)
		{
			effect = m_effectWallCreate;
		}
		else if(wallEffectType == WallEffect.Hit)
		{
			effect = m_effectWallHit;
		}
		else if(wallEffectType == WallEffect.Destroy)
		{
			effect = m_effectWallDestroy;
		}
		else
		{
			Debug.LogError(string.Format("wallEffectType is overflow."));
			return;
		}


		StopCoroutine("CoShowEffectWall");
        StartCoroutine(CoShowEffectWall(effect, wallEffectType));
	}

	/// <summary>
	/// Every hit pulses the background scale; a wall also plays the wall hit effect.
	/// </summary>
	public virtual void ShowEffectHit()
	{
		if(m_ballHitTween!=null)
		{
			m_ballHitTween.PlayTweenOpenAnim();
		}

		if(m_status==BlockBox.Status.Wall)
		{
			ShowEffectWall(BlockBox.WallEffect.Hit);
		}
	}

	public virtual void SetEnableDiscount()
	{
	}

	public override void ShowEffectGrinder()
	{
		// Hides the hit-point label and effect parent before the base grinder effect;
		// StopEffectGrinder shows them again in the same order before its base call.
		if(m_goDuration!=null)
		{
			m_goDuration.gameObject.SetActive(false);
		}

		if(m_effectParent!=null)
		{
			m_effectParent.gameObject.SetActive(false);
		}

		base.ShowEffectGrinder();
	}

	public override void StopEffectGrinder()
	{
		if(m_goDuration!=null)
		{
			m_goDuration.gameObject.SetActive(true);
		}

		if(m_effectParent!=null)
		{
			m_effectParent.gameObject.SetActive(true);
		}

		base.StopEffectGrinder();
	}
}
