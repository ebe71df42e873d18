/*
 * Paired black and white holes that create themselves over successive IsEndNextTurnEnd calls and
 * then link to each other. Awake picks the default effect by special type. Init reads four csv
 * params (target block key, position type, two position values), checks the target block info, and
 * clears pair and flag state. The first IsEndNextTurnEnd after Init starts
 * CreateMySelfAndPairHole, which plays effects and then either marks itself created or converts a
 * found cell into the partner hole. A blackhole moves a hit ball to its partner. Disabling either
 * hole marks both used and disables the partner, with m_isUsed stopping the chain from looping.
 */
using UnityEngine;
using System.Collections;

public partial class BlockBoxHole : BlockBoxSpecial
{
	/// <summary>
	/// Link to the partner hole; set by CreatePairHole, SetTargetHole or LoadFromParam, and cleared
	/// in Init and OnDisable.
	/// </summary>
	BlockBoxHole m_pairHole;
	public BlockBoxHole pairHole
	{
		get { return m_pairHole; }
	}

	int m_paramTargetBlockInfoKey;
	int m_paramTargetPosType;
	int m_paramTargetPosParam00;
	int m_paramTargetPosParam01;

	bool m_isCreated = false;
	public bool isCreated
	{
		get { return m_isCreated; }
		set { m_isCreated = value; }
	}

	bool m_isCreating = false;
	bool m_isUsed = false;

	EffectParticle m_goEffectCreate;

	protected Const.EffectType m_effectDefault;
	EffectParticle m_goEffectDefault;

	CSVBlockInfo m_targetCSVBlockInfo;

	/// <summary>
	/// Selects how TryGetPairHolePos reads the two position params, as the inline comments give.
	/// </summary>
	enum TargetPosType
	{
		YMinMax = 0,	// param00 ~ param01
		XYPos = 1,	// param00 : x, param01 : y
	}
	/// <summary>
	/// Runs before base.Awake so the default effect type is chosen first; an unknown type only logs
	/// and leaves m_effectDefault unchanged.
	/// </summary>
	protected override void Awake()
	{
		// effect 세팅은 factory에서 가능하나 구조가 굳이 복잡해질필요없으므로 객체클래스에서 알아서 처리
		if(m_specialType == Const.BoxSpecialType.Blackhole)
		{
			m_effectDefault = Const.EffectType.BoxHoleBlackDefault;
		}
		else if(m_specialType == Const.BoxSpecialType.Whitehole)
		{
			m_effectDefault = Const.EffectType.BoxHoleWhiteDefault;
		}
		else
		{
			Debug.LogError("[BlockBoxHole] Invalid SpecialType : " + m_specialType);
		}

		base.Awake();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Set before notifying the partner. Trace: A disables and marks used, then B.SetUsed
		// disables B, and B's OnDisable calls A.SetUsed, which returns at once because A is
		// already used.
		m_isUsed = true;
		if(m_pairHole != null)
		{
			m_pairHole.SetUsed();
			m_pairHole = null;
		}
	}
	public override void SetStatusDurationZero()
	{
		// 블랙홀의 상태이상 기능을 무력화시킨다.
	}
	public void SetUsed()
	{
		if(!m_isUsed)
		{
			m_isUsed = true;
			gameObject.SetActive(false);
			if(m_blockList != null)
			{
				// Releases the board cell under this hole; the list is indexed [row, column].
				m_blockList.list[(int)m_posInBlockList.y, (int)m_posInBlockList.x].Release();
			}
		}
	}
	public override bool IsUsed()
	{
		return m_isUsed;
	}
	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

		if(m_goEffectDefault == null)
		{
			Const.Inst.LoadEffect(m_effectDefault, m_effectParent, m_blockList.effectDepth, out m_goEffectDefault);
		}
		if(m_goEffectCreate == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.BoxHoleCreate, m_effectParent, m_blockList.effectDepth, out m_goEffectCreate);
		}
		
		m_goEffectDefault.gameObject.SetActive(false);
		m_goEffectCreate.gameObject.SetActive(false);

		m_paramTargetBlockInfoKey = m_csvBlockInfo.param[0].Data;
		m_paramTargetPosType = m_csvBlockInfo.param[1].Data;
		m_paramTargetPosParam00 = m_csvBlockInfo.param[2].Data;
		m_paramTargetPosParam01 = m_csvBlockInfo.param[3].Data;

		// Only logs on failure. A missing key leaves m_targetCSVBlockInfo null, which
		// CreateMySelfAndPairHole checks before creating a pair. The target must be a BoxSpecial
		// with blockIndex 11 for a blackhole or 10 for a whitehole.
		CheckTargetBlockInfo();

		m_pairHole = null;
		m_isCreated = false;
		m_isCreating = false;
		m_isUsed = false;

		m_goShowUI.SetActive(false);
	}
	void CheckTargetBlockInfo()
	{
		if(!CSVManager.Inst.blockInfo.TryGetValue(m_paramTargetBlockInfoKey, out m_targetCSVBlockInfo))
		{
			Debug.LogError("[BlockBoxHole] Invalid target block info key : " + m_paramTargetBlockInfoKey);
			return;
		}
		if(m_targetCSVBlockInfo.blockType != (int)Const.BlockType.BoxSpecial)
		{
			Debug.LogError("[BlockBoxHole] target block info is not BlockType.BoxSpecial, key : " + m_paramTargetBlockInfoKey);
			return;
		}
		if(m_specialType == Const.BoxSpecialType.Blackhole)
		{
			if(m_targetCSVBlockInfo.blockIndex != 11)
			{
				Debug.LogError("[BlockBoxHole] target block info is not BlockType.BoxSpecial, key : " + m_paramTargetBlockInfoKey);
				return;
			}
		}
		else if(m_specialType == Const.BoxSpecialType.Whitehole)
		{
			if(m_targetCSVBlockInfo.blockIndex != 10)
			{
				Debug.LogError("[BlockBoxHole] target block info is not BlockType.BoxSpecial, key : " + m_paramTargetBlockInfoKey);
				return;
			}
		}
	}
	/// <summary>
	/// Timeline: 0.5 s wait, create effect, 0.5 s, then UI and default effect. A hole that already
	/// has a partner waits 0.2 s more and marks itself created. A hole without one creates the
	/// partner, which then runs this sequence itself.
	/// </summary>
	IEnumerator CreateMySelfAndPairHole()
	{
		// wait create motion
		yield return new WaitForSeconds(0.5f);

		m_goEffectCreate.gameObject.SetActive(true);
		m_goEffectCreate.Play();
		SoundManager.Inst.PlaySfx(Const.SoundType.BoxHoleCreate);

		yield return new WaitForSeconds(0.5f);
		m_goShowUI.SetActive(true);

		m_goEffectDefault.gameObject.SetActive(true);
		m_goEffectDefault.Play();

		if(m_pairHole != null)
		{
			yield return new WaitForSeconds(0.2f);
			m_isCreated = true;
		}
		else
		{
			// Without valid target info no partner can be made, so this hole disables itself
			// instead.
			if(m_targetCSVBlockInfo == null)
			{
				Debug.LogError("[BlockBoxHole] Invalid targetCSVBlockInfo : " + m_paramTargetBlockInfoKey);
				gameObject.SetActive(false);
				yield break;
			}
			CreatePairHole(m_targetCSVBlockInfo);
		}
	}

	public override void LoadFromParam(int[] param)
	{
		base.LoadFromParam(param);
		// Reads column then row, the order SaveToParam writes. The loaded hole shows at once and
		// skips the creation sequence.
		int x = param[m_paramIdx]; m_paramIdx++;
		int y = param[m_paramIdx]; m_paramIdx++;
		BlockInfo bltmp = m_blockList.list[y, x];
		m_pairHole = (BlockBoxHole)bltmp.block;

		if(m_pairHole == null)
		{
			Debug.LogError(string.Format("[BlockBoxHole] Invalid BlockBoxHole ({0},{1})", x, y));
		}
		m_goShowUI.SetActive(true);

		m_goEffectDefault.gameObject.SetActive(true);
		m_goEffectDefault.Play();

		m_isCreated = true;
	}
	public override void SaveToParam(int[] param)
	{
		base.SaveToParam(param);
		if(m_pairHole != null)
		{
			// Stores the partner's column then row after the base fields.
			param[m_paramIdx] = (int)m_pairHole.posInBlockList.x; m_paramIdx++;
			param[m_paramIdx] = (int)m_pairHole.posInBlockList.y; m_paramIdx++;
		}
	}

	public override bool IsEndNextTurnEnd()
	{
		// 홀이 다쓰고도 한턴을 기다렸다가 사라진다. 페어홀이랑 같은 타이밍으로 사라져야함.
		if(m_isUsed)
		{
			return base.IsEndNextTurnEnd();
		}
		// First call after Init starts creation and returns false. Later calls return false until
		// both this hole and its partner are created, then defer to the base. A used hole defers
		// at once.
		if(m_isCreated && m_pairHole && m_pairHole.isCreated)
		{
			return base.IsEndNextTurnEnd();
		}
		else if(!m_isCreating)
		{
			SetCreating();
			return false;
		}
		return false;
	}
	public void SetCreating()
	{
		m_isCreating = true;
		StartCoroutine("CreateMySelfAndPairHole");
	}
	void CreatePairHole(CSVBlockInfo targetCSVBlockInfo)
	{
		Vector2 posInBlockList = Vector2.zero;
		if(TryGetPairHolePos(m_blockList, m_paramTargetPosType,
			m_paramTargetPosParam00, m_paramTargetPosParam01, out posInBlockList))
		{
			int x = (int)posInBlockList.x;
			int y = (int)posInBlockList.y;
			
			// The partner takes this hole's initial and current durations.
			Block newBlock = m_blockList.ChangeBlock(x, y, targetCSVBlockInfo, m_initDuration, m_duration, true);
			m_pairHole = (BlockBoxHole)newBlock;

			if(m_pairHole == null)
			{
				Debug.Log("[BlockBoxHole] Invalid target block info key : " + m_paramTargetBlockInfoKey);
				gameObject.SetActive(false);
				return;
			}

			// Giving the partner this hole as its pair before SetCreating makes its coroutine take
			// the already-paired branch, so it does not spawn another hole.
			m_pairHole.SetTargetHole(this);
			m_pairHole.SetCreating();
			m_isCreated = true;
		}
		else
		{
			Debug.LogError("[BlockBoxHole] Cannot Find Blank");
			gameObject.SetActive(false);
		}
	}
	public override void TriggerBall(Ball ball)
	{
		base.TriggerBall(ball);

		if(m_specialType == Const.BoxSpecialType.Blackhole && m_pairHole != null)
		{
			Vector3 worldPos = m_pairHole.transform.position;
			Vector2 localPos = ball.transform.parent.InverseTransformPoint(worldPos);
			// Example: partner at local (244, -366) places the ball at (301, -423) in its parent's
			// space.
			localPos.x = localPos.x + 57;
			localPos.y = localPos.y - 57;
			ball.CollideBlackhole();
			ball.transform.localPosition = localPos;
		}
	}
	public override bool IsEnableDiscount()
	{
		return false;
	}
	public void SetTargetHole(BlockBoxHole pairHole)
	{
		m_pairHole = pairHole;
	}
	public override bool PlayCreateTween(float duration, bool forward)
	{
		// 블랙홀 흰홀의 드랍을 추가로 Tween 진행
		if(!forward)
		{
			if(!base.PlayCreateTween(duration, forward))
			{
				return false;
			}
			if(m_pairHole)
			{
				return m_pairHole.PlayCreateTween(duration, forward);
			}
		}
		return false;
	}
}
