/*
 * Runs the in-game skill card hand: it fans out the skill slots, opens and closes them with a
 * tween, and lets the local player drag a card upward to use it. A slot reports press, drag and
 * release here through SetPressSkillCard, SetDragSkillCard and SetNoPressSkillCard. While a card
 * is held, m_pressedSkillCardIndex names its slot, the slot hides its own card and a separate
 * pressed-card copy follows the pointer. Releasing above a height threshold starts the
 * UpdateUseSkill coroutine, which hands the skill to the GameSlot; releasing below it sends the
 * card back to its slot. Init must run before input arrives, because it caches the transforms and
 * creates the pressed-card copy.
 */
using UnityEngine;
using System.Collections;

public class GameSkillList : MonoBehaviour {

	private GameSlot m_gameSlot;
	/// <summary>
	/// Slot components, indexed the same way as the skill data passed to Init; a slot counts as
	/// used up once its GameObject is inactive.
	/// </summary>
	public GameSkillSlot[] m_goGameSkillSlot;
	/// <summary>
	/// Set from outside through SetWaiting; while true, presses from the local player are ignored.
	/// </summary>
	private bool m_waiting;
	
	/// <summary> 게임 스킬 온오프 shake 시간 (TweenPosition 사용) </summary>
	const float GameSkillOnOffDuration = 0.075f;
	/// <summary> 게임 스킬 사용 시, Shape 회전 시간 (TweenRotation 사용) </summary>
	const float GameSkillUseRotDuration = 0.3f;
	/// <summary>
	/// True while the hand is open. The first press only opens it, and cards can be picked only
	/// while it is open.
	/// </summary>
	private bool m_isGameSkillOn;
	
	public TweenPosition	m_goGameSkillOnOffPos;
	private Transform m_trans;

	public GameObject		m_goPressedMove;
	Transform m_transParentPressedMove;
	public GameObject		m_goPressedSkillCardMovePos;
	Transform m_transPressedSkillCardMovePos;

	public GameObject		m_parentPressedSkillCard;
	public GameObject		m_prefabPressedSkillCard;
	SkillCard m_pressedSkillCard;

	public GameObject		m_goPressedSkillCardUseDisable;
	public GameObject		m_goPressedSkillCardUseEnable;
	public EffectParticle	m_goPressedSkillCardUseEnableEffect;
	
	/// <summary> 스킬 전투 진입 체크해야하는 최소 Y 위치 </summary>
	const float PressedSkillCardEnablePosY = 1370f;
	
	/// <summary>
	/// True from the start of UpdateUseSkill until just before its final short wait; it blocks new
	/// presses during that time.
	/// </summary>
	bool m_isUpdateUseSkill;

	public TweenController	m_goPressedSkillCardTween;
	public TweenPosition	m_goPressedSkillCardPos;
	public EffectParticle	m_goEffectPressedSkillCardUsing;

	public GameObject		m_goTooltipDisableSkillSpecial;
	public GameObject[]		m_goTooltipDisableSkillSpecialArrow;
	/// <summary>
	/// Time.time at which the stage-mode tooltip hides itself; 0 means no timer is running.
	/// </summary>
	float m_tooltipDisableSkillSpecialTime;
	
	bool m_isLocked;
	
	/// <summary>
	/// Z tilts for a closed hand, picked through GameSkillRotationIdx so that the visible cards fan
	/// out symmetrically.
	/// </summary>
	Vector3[] GameSkillRotationOff = new Vector3[] {
		new Vector3(0f, 0f, 6.5f),
		new Vector3(0f, 0f, 3.25f),
		new Vector3(0f, 0f, 0f),
		new Vector3(0f, 0f, -3.25f),
		new Vector3(0f, 0f, -6.5f),
	};
	/// <summary>
	/// Same layout as GameSkillRotationOff but with a wider spread, used while the hand is open.
	/// </summary>
	Vector3[] GameSkillRotationOn = new Vector3[] {
		new Vector3(0f, 0f, 9.5f),
		new Vector3(0f, 0f, 4.75f),
		new Vector3(0f, 0f, 0f),
		new Vector3(0f, 0f, -4.75f),
		new Vector3(0f, 0f, -9.5f)
	};
	/// <summary>
	/// Row n-1 lists which tilt each of n visible slots takes; for example, two visible slots use
	/// row 1, which gives tilts 6.5 and 0 when closed.
	/// </summary>
	int[,] GameSkillRotationIdx = new int[,] {
		{ 0, -1, -1 },
		{ 0, 2, -1 },
		{ 0, 2, 4 }
	};
	/// <summary>
	/// Bounds in this object's local space that the dragged card is clamped to; the use threshold
	/// of 1370 lies inside the y range.
	/// </summary>
	Vector2 m_pressedSkillCardPosMin = new Vector2(-261f, 1102f);
	Vector2 m_pressedSkillCardPosMax = new Vector2(338f, 2148f);

	/// <summary>
	/// Local positions of the hand root when closed and open, used as the ends of the open/close
	/// position tween.
	/// </summary>
	Vector3 GameSkillPosOff = new Vector3(292f, -1149f, 0f);
	Vector3 GameSkillPosOn = new Vector3(393f, -947f, 0f);
	
	Vector3 GameSkillScaleOff = new Vector3(1f, 1f, 1f);
	Vector3 GameSkillScaleOn = new Vector3(1.3f, 1.3f, 1f);

	/// <summary>
	/// -1 means no card is held; any other value is the index of the held slot.
	/// </summary>
	int m_pressedSkillCardIndex = -1;
	float TooltipDisableSkillSpecial = 2.0f;

	public GameSlot gameSlot
	{
		get { return m_gameSlot; }
	}
	
	/// <summary>
	/// 스킬 슬롯 온오프 상태를 가져온다.
	/// </summary>
	/// <returns><c>true</c> if this instance is game skill on; otherwise, <c>false</c>.</returns>
	public bool isGameSkillOn
	{
		get { return m_isGameSkillOn; }
	}

	public bool isUpdateUseSkill
	{
		get { return m_isUpdateUseSkill; }
	}

	public bool isLocked
	{
		get { return m_isLocked; }
	}
	
	/// <summary>
	/// Expects skillDataList and isEnabled to hold at least SkillData.MaxSkillCount entries. Each
	/// slot is reactivated before it is set up, and the pressed-card copy is created only once and
	/// then reused on later calls.
	/// </summary>
	public void Init(GameSlot gameSlot, SkillData[] skillDataList, bool[] isEnabled)
	{
		if (m_trans == null)
		{
			m_trans = transform;
		}
		
		if (m_transParentPressedMove == null)
		{
			m_transParentPressedMove = m_goPressedMove.transform;
		}
		if (m_transPressedSkillCardMovePos == null)
		{
			m_transPressedSkillCardMovePos = m_goPressedSkillCardMovePos.transform;
		}

		// Init SkillSlots
		m_gameSlot = gameSlot;
		for (int i = 0; i < SkillData.MaxSkillCount; i++)
		{

			// Always uses the last row of the index table, so slot i takes column i and starts at
			// the closed tilt for a full hand.
			int totalIndex = 3;
			int arr = GameSkillRotationIdx[totalIndex - 1, i];
			
			ResetGameSkillSlot(i);
			m_goGameSkillSlot[i].Init(this, i, skillDataList[i], isEnabled[i],
									  GameSkillRotationOff[arr]);
		}
		
		// Reset
		m_pressedSkillCardIndex = -1;
		if (m_goPressedMove != null && m_pressedSkillCard == null)
		{
			GameObject go = NGUITools.AddChild(m_parentPressedSkillCard, m_prefabPressedSkillCard);
			NGUITools.SetLayer(go, m_parentPressedSkillCard.layer);
			m_pressedSkillCard = go.GetComponent<SkillCard>();
		}
		m_goPressedMove.SetActive(false);
		m_transParentPressedMove.localRotation = Quaternion.identity;
		
		// Clears any leftover state from a previous round: the tween, the hand position, a running
		// use coroutine and the tooltip.
		m_goPressedSkillCardTween.Reset();

		InitGameSkillOnOff();
		
		m_isUpdateUseSkill = false;
		m_goEffectPressedSkillCardUsing.gameObject.SetActive(false);
		// The use coroutine is started by name, so it must also be stopped by name.
		StopCoroutine("UpdateUseSkill");
		
		ResetTooltipInStageMode();
		SetLock(false);
	}
	
	public void SetWaiting(bool waiting)
	{
		m_waiting = waiting;
	}
	
	public void SetLock(bool isLocked)
	{
		m_isLocked = isLocked;
		for (int i = 0; i < m_goGameSkillSlot.Length; i++)
		{
			m_goGameSkillSlot[i].SetLock(isLocked);
		}
	}
	
	/// <summary>
	/// Runs after the frame's input so that the enable/disable visuals match the card's latest
	/// dragged position.
	/// </summary>
	void LateUpdate()
	{
		if (m_gameSlot == null)
		{
			return;
		}
		
		// check SkillCard Using Effect
		if(!m_gameSlot.IsEnableUseSkill() && m_pressedSkillCardIndex != -1)
		{
			// If the game stops allowing skills while a card is held, the card is returned to its
			// slot and the hand is closed.
			ResetPressSkillCard();
		}
		
		if (m_pressedSkillCardIndex != -1)
		{
			// The same 1370 threshold decides whether a release uses the card in
			// SetNoPressSkillCard, so this preview matches what a release would do.
			if (m_transPressedSkillCardMovePos.localPosition.y >= PressedSkillCardEnablePosY)
			{
				m_goPressedSkillCardUseDisable.gameObject.SetActive(false);
				m_goPressedSkillCardUseEnable.gameObject.SetActive(true);
				
				m_goPressedSkillCardUseEnableEffect.gameObject.SetActive(true);
				m_goPressedSkillCardUseEnableEffect.Play();
			}
			else
			{
				m_goPressedSkillCardUseEnableEffect.Stop();
				m_goPressedSkillCardUseEnableEffect.gameObject.SetActive(false);
				
				m_goPressedSkillCardUseDisable.gameObject.SetActive(true);
				m_goPressedSkillCardUseEnable.gameObject.SetActive(false);
			}
		}
		
		// The zero check keeps this from firing when no tooltip timer is running.
		if (m_tooltipDisableSkillSpecialTime > 0f && Time.time > m_tooltipDisableSkillSpecialTime)
		{
			ResetTooltipInStageMode();
		}
	}

	/// <summary>
	/// 눌린 스킬 카드 원위치.
	/// </summary>
	public void ResetPressSkillCard()
	{
		// Safe to call with no card held; in that case it only hides the pressed copy and closes
		// the hand.
		m_goPressedMove.SetActive(false);
		if (m_pressedSkillCardIndex != -1)
		{
			// The slot animates its card back from the pressed copy's current world position.
			m_goGameSkillSlot[m_pressedSkillCardIndex].CancelAndMoveBack(m_transPressedSkillCardMovePos.position);
			m_pressedSkillCardIndex = -1;
		}
		
		// 스킬 OnOff 리셋 (닫힘)
		SetGameSkillOff();
	}

	/// <summary>
	/// 놓음
	/// </summary>
	/// <param name="index"></param>
	public void SetNoPressSkillCard(int index)
	{
		// Ignores releases from any slot other than the held one. Both branches end with the index
		// cleared, so a new card can be pressed at once.
		if (m_pressedSkillCardIndex == index)
		{
			if (m_goPressedSkillCardMovePos != null)
			{
				// 사용 가능
				if (m_transPressedSkillCardMovePos.localPosition.y >= PressedSkillCardEnablePosY)
				{
					// The pressed copy stays visible here; UpdateUseSkill hides it at the end of
					// its sequence.
					StopCoroutine("UpdateUseSkill");
					StartCoroutine("UpdateUseSkill", m_pressedSkillCardIndex);
				}
				else
				// 사용 불가능
				{
					m_goPressedMove.SetActive(false);
					m_goGameSkillSlot[m_pressedSkillCardIndex].CancelAndMoveBack(m_transPressedSkillCardMovePos.position);
					
					StopCoroutine("CoShowTutorialSkillUsing");
					// After a cancelled drag, the usage tutorial hint is shown again after 0.2
					// seconds.
					StartCoroutine("CoShowTutorialSkillUsing", 0.2f);
				}
			}
			m_pressedSkillCardIndex = -1;
		}
	}

	/// <summary>
	/// 드레그 이벤트
	/// </summary>
	/// <param name="index"></param>
	/// <param name="worldPos"></param>
	public void SetDragSkillCard(int index, Vector3 worldPos)
	{
		// Drag events are accepted only while the hand is open and only from the slot that is
		// being held.
		if (m_isGameSkillOn == false || m_pressedSkillCardIndex == -1)
		{
			return;
		}
		if (m_pressedSkillCardIndex != index)
		{
			return;
		}
		
		SetPressedMove(worldPos);
	}

	/// <summary>
	/// 누름
	/// </summary>
	/// <param name="index"></param>
	/// <param name="worldPos"></param>
	public void SetPressSkillCard(int index, Vector3 worldPos)
	{
		// 게임 진행중에는 관전 모드가 있으므로 체크함
		if (m_gameSlot != null)
		{
			// When spectating another player, a press only opens or closes the hand and never
			// picks a card.
			if (m_gameSlot.isMySelf == false)
			{
				ChangeGameSkillOnOff();
				return;
			}
		}

		// 대기 중에는 조작 불가
		if (m_waiting || m_isUpdateUseSkill || m_gameSlot == null)
		{
			return;
		}
		
		if (m_gameSlot.IsEnableUseSkill() == false)
		{
			return;
		}
		
		if (m_isLocked)
		{
			return;
		}

		// The first valid press only opens the hand; a later press is needed to pick a card.
		if (m_isGameSkillOn == false)
		{
			ChangeGameSkillOnOff();
			return;
		}
		
		// 다른 카드 선택하지 않은 경우만 가능
		if (m_pressedSkillCardIndex == -1)
		{
			// Disable 상태인 SkillCard가 눌림 (하이라이트 상태는 그냥 하이라이트임)
			if (m_goGameSkillSlot[index].isEnabled == false)
			{
				SkillData skillData = m_goGameSkillSlot[index].initSkillData;
				
				// Turns the slot index into its position among the visible slots by skipping used
				// slots before it; for example, index 2 with slot 0 used gives position 1, which
				// picks the tooltip arrow.
				int totalIndex = index;
				for (int i = 0; i < index; i++)
				{
					if (IsUsedGameSkillSlot(i))
					{
						totalIndex--;
					}
				}

				// 스테이지/도전 모드에서는 완전 스킬 슬롯 사용 불가능
				if (totalIndex >= 0 && totalIndex < SkillData.MaxSkillCount)
				{
					if (GameStage.Inst.gameMode == GameMode.Stage && skillData.csv.isLockedInStageMode)
					{
						ShowTooltipInStageMode(totalIndex);
					}
				}
				
				return;
			}
			
			ResetTooltipInStageMode();
		
			// Cancels any pending tutorial hint so it does not appear during the drag.
			m_pressedSkillCardIndex = index;
			StopCoroutine("CoShowTutorialSkillUsing");
			if (m_gameSlot != null)
			{
				m_gameSlot.SetEnableTutorialSkillUsing(false);
			}
			
			// 카드 선택됨
			m_goGameSkillSlot[index].Select();
			if (m_goPressedSkillCardMovePos != null)
			{
				m_goPressedMove.SetActive(true);
				
				// The pressed copy always gets layer index 3 and a count of 0, so it shows no
				// stack indicator.
				int totalIndex = 3;
				SkillData skillData = GetSkillData(index);
				
				m_pressedSkillCard.Init(skillData, SkillCard.State.GameSkillSlot,
										true, IsByCopySkill(index),
										0, totalIndex);

				// Opens the pressed-copy animation, then snaps the copy to the touch point right
				// away.
				m_goPressedSkillCardTween.PlayTweenOpenAnim();
				
				SetPressedMove(worldPos);
			}
		}
	}

	/// <summary>
	/// 스킬 슬롯 회전 업데이트
	/// </summary>
	void UpdateSkillSlotRotation(float duration)
	{
		// Counts the visible slots first, because the row of the index table depends on that
		// count; the second pass then fills that row's columns in slot order.
		int totalIndex = 0;
		for (int i = 0; i < SkillData.MaxSkillCount; i++)
		{
			if (IsUsedGameSkillSlot(i))
			{
				continue;
			}
			
			totalIndex++;
		}
		
		int count = 0;
		for (int i = 0; i < SkillData.MaxSkillCount; i++)
		{
			if (IsUsedGameSkillSlot(i))
			{
				continue;
			}

			// If every slot is used up, this line is never reached, so a row index of -1 cannot
			// occur. Three visible slots read row 2, which gives tilts of 9.5, 0 and -9.5 when the
			// hand is open.
			int arr = GameSkillRotationIdx[totalIndex - 1, count];
			m_goGameSkillSlot[i].Rotate(m_isGameSkillOn ? GameSkillRotationOn[arr] : GameSkillRotationOff[arr], duration);
			count++;
		}
	}
	
	/// <summary>
	/// Used skill index.
	/// </summary>
	/// <returns><c>true</c>, if game skill slot was used, <c>false</c> otherwise.</returns>
	public bool IsUsedGameSkillSlot(int index)
	{
		// Indices outside the valid range count as used, so callers simply skip them.
		if (index < 0 || index >= SkillData.MaxSkillCount)
		{
			return true;
		}
		
		// Only the slot's own active flag is checked, so a slot counts as usable even if a parent
		// object is inactive.
		return m_goGameSkillSlot[index].gameObject.activeSelf == false;
	}
	
	/// <summary>
	/// Reset gameSkillSlot
	/// </summary>
	/// <param name="index">Index.</param>
	public void ResetGameSkillSlot(int index)
	{
		if (index < 0 || index >= SkillData.MaxSkillCount)
		{
			return;
		}
		
		m_goGameSkillSlot[index].gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Use gameSkillSlot
	/// </summary>
	/// <param name="index">Index.</param>
	public void UseGameSkillSlot(int index, bool showSkillRotation)
	{
		if (index < 0 || index >= SkillData.MaxSkillCount)
		{
			return;
		}
		
		// Lowers the remaining count first; the slot is hidden only once that count reaches zero.
		m_goGameSkillSlot[index].DiscountSkillCard();
		if (m_goGameSkillSlot[index].gameCount == 0)
		{
			m_goGameSkillSlot[index].gameObject.SetActive(false);
		}
		
		if (showSkillRotation)
		{
			// Re-fans the remaining cards, then closes the hand.
			UpdateSkillSlotRotation(GameSkillUseRotDuration);
			SetGameSkillOff();
		}
		
		// Every slot learns the skill that was just used, so copy-skill slots can take it over.
		for (int i = 0; i < m_goGameSkillSlot.Length; i++)
		{
			m_goGameSkillSlot[i].SetLastSkill(m_goGameSkillSlot[index].currSkillData);
		}
	}

	/// <summary>
	/// 스킬카드 타입 정보 가져오기
	/// </summary>
	/// <returns>The skill type.</returns>
	/// <param name="index">Index.</param>
	public SkillData GetSkillData(int index)
	{
		if (index < 0 || index >= SkillData.MaxSkillCount)
		{
			return null;
		}
		
		return m_goGameSkillSlot[index].currSkillData;
	}
	
	/// <summary>
	/// 해당 인덱스가 카피스킬에서 온 스킬카드인지 체크
	/// </summary>
	bool IsByCopySkill(int index)
	{
		if (index < 0 || index >= SkillData.MaxSkillCount)
		{
			return false;
		}

		// True only for a slot that started as a copy skill and now holds a different, copied
		// skill.
		if (m_goGameSkillSlot[index].initSkillData.skillType != Const.SkillType.CopySkill)
		{
			return false;
		}

		if (m_goGameSkillSlot[index].currSkillData.skillType == Const.SkillType.CopySkill)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// 스킬 카드 사용 코루틴
	/// </summary>
	/// <returns>The use skill.</returns>
	IEnumerator UpdateUseSkill(int index)
	{
		// Setting this first blocks new presses for the whole use sequence.
		m_isUpdateUseSkill = true;
		
		// 자신의 대기 시간 리셋
		GameStage.Inst.ResetWaitInputTime();
		GameStage.Inst.ResetWaitInputBallShotTime();
		
		// Effect 연출
		yield return new WaitForSeconds(0.2f);
		m_goEffectPressedSkillCardUsing.gameObject.SetActive(true);
		m_goEffectPressedSkillCardUsing.Play();
		
		SoundManager.Inst.PlaySfx(Const.SoundType.SkillcardUse);
		yield return new WaitForSeconds(0.5f);
		
		// Use SkillCard
		if (m_gameSlot != null)
		{
			// The skill is queued and then fired, using the slot's current data, which for a copy
			// slot is the copied skill.
			m_gameSlot.AddUseSkillList(index, GetSkillData(index));
			m_gameSlot.UseSkillList();
		}
		
		// Close
		m_goPressedSkillCardPos.from = m_transPressedSkillCardMovePos.localPosition;
		m_goPressedSkillCardTween.PlayTweenCloseAnim();
		
		// Cleared before the last short wait, so input opens again while the effect is still
		// fading.
		m_isUpdateUseSkill = false;
		yield return new WaitForSeconds(0.1f);
		
		m_goEffectPressedSkillCardUsing.Stop();
		m_goEffectPressedSkillCardUsing.gameObject.SetActive(false);
		m_goPressedMove.SetActive(false);
	}

	void SetPressedMove(Vector3 worldPos)
	{
		// Converts the pointer into this object's local space and clamps each axis on its own; for
		// example, local (400, 1000) becomes (338, 1102).
		Vector3 localPos = m_trans.InverseTransformPoint(worldPos);
		Vector3 oriPos = m_transPressedSkillCardMovePos.localPosition;
		
		if (localPos.x < m_pressedSkillCardPosMin.x)
		{
			localPos.x = m_pressedSkillCardPosMin.x;
		}
		else if (localPos.x > m_pressedSkillCardPosMax.x)
		{
			localPos.x = m_pressedSkillCardPosMax.x;
		}
		
		if (localPos.y < m_pressedSkillCardPosMin.y)
		{
			localPos.y = m_pressedSkillCardPosMin.y;
		}
		else if (localPos.y > m_pressedSkillCardPosMax.y)
		{
			localPos.y = m_pressedSkillCardPosMax.y;
		}

		if (m_goPressedSkillCardMovePos != null)
		{
			m_transPressedSkillCardMovePos.localPosition = localPos;
		}
	}

	/// <summary>
	/// 스킬 온 오프 상태 초기화
	/// </summary>
	public void InitGameSkillOnOff()
	{
		// Resets to the closed state with no animation: the position and scale are snapped rather
		// than tweened.
		m_isGameSkillOn = false;
		if (m_goGameSkillOnOffPos == null)
		{
			return;
		}
		
		m_goGameSkillOnOffPos.transform.localPosition = GameSkillPosOff;
		
		for (int i = 0; i < SkillData.MaxSkillCount; i++)
		{
			m_goGameSkillSlot[i].InitScale(GameSkillScaleOff);
		}
	}

	/// <summary>
	/// 스킬 온 오프 변경 호출 함수
	/// </summary>
	public void ChangeGameSkillOnOff()
	{
		// Every toggle plays the touch sound, whether it opens or closes the hand.
		m_isGameSkillOn = !m_isGameSkillOn;
		
		SoundManager.Inst.PlaySfx(Const.SoundType.SkillcardTouch);

		if (m_isGameSkillOn)
		{
			m_goGameSkillOnOffPos.from = GameSkillPosOff;
			m_goGameSkillOnOffPos.to = GameSkillPosOn;
			m_goGameSkillOnOffPos.duration = GameSkillOnOffDuration;
			m_goGameSkillOnOffPos.enabled = true;
			m_goGameSkillOnOffPos.ResetToBeginning ();
			
			// 스킬 슬롯 확대
			for (int i = 0; i < SkillData.MaxSkillCount; i++)
			{
				m_goGameSkillSlot[i].PlayScale(GameSkillScaleOff, GameSkillScaleOn, GameSkillOnOffDuration);
			}

			UpdateSkillSlotRotation(GameSkillOnOffDuration);

			StopCoroutine("CoShowTutorialSkillUsing");
			// The tutorial hint is delayed by the open tween's duration, so it appears only after
			// the hand has finished opening.
			StartCoroutine("CoShowTutorialSkillUsing", GameSkillOnOffDuration);
			
			if (m_gameSlot != null)
			{
				m_gameSlot.SetEnableTutorialSkillEffect(false);
			}
		}
		else
		{
			m_goGameSkillOnOffPos.from = GameSkillPosOn;
			m_goGameSkillOnOffPos.to = GameSkillPosOff;
			m_goGameSkillOnOffPos.duration = GameSkillOnOffDuration;
			m_goGameSkillOnOffPos.enabled = true;
			m_goGameSkillOnOffPos.ResetToBeginning ();
			
			// 스킬 슬롯 축소
			for (int i = 0; i < SkillData.MaxSkillCount; i++)
			{
				m_goGameSkillSlot[i].PlayScale(GameSkillScaleOn, GameSkillScaleOff, GameSkillOnOffDuration);
			}

			UpdateSkillSlotRotation(GameSkillOnOffDuration);

			StopCoroutine("CoShowTutorialSkillUsing");
			if (m_gameSlot != null)
			{
				m_gameSlot.SetEnableTutorialSkillUsing(false);
			}
		}
	}

	/// <summary>
	/// 게임스킬 닫음 위치로 세팅하고 선택 중이던 스킬을 끔
	/// </summary>
	public void SetGameSkillOff()
	{
		// Does nothing if the hand is already closed, so it can never open the hand by accident.
		if (m_isGameSkillOn)
		{
			// Tooltip
			ResetTooltipInStageMode();
			
			ChangeGameSkillOnOff();
		}
	}
	
	IEnumerator CoShowTutorialSkillUsing(float delay)
	{
		yield return new WaitForSeconds(delay);
		if (m_gameSlot != null)
		{
			m_gameSlot.SetEnableTutorialSkillUsing(true);
		}
	}
	
	void ShowTooltipInStageMode(int index)
	{
		// Tooltip
		if (m_goTooltipDisableSkillSpecial != null)
		{
			m_goTooltipDisableSkillSpecial.gameObject.SetActive(true);
			
			// Check Arrow
			for (int i = 0; i < m_goTooltipDisableSkillSpecialArrow.Length; i++)
			{
				// Only the arrow whose index matches the visible-slot position is shown; all the
				// others are hidden.
				m_goTooltipDisableSkillSpecialArrow[i].SetActive(index == i);
			}
			
			// The tooltip hides itself 2 seconds later through LateUpdate.
			m_tooltipDisableSkillSpecialTime = Time.time + TooltipDisableSkillSpecial;
		}		
	}
	
	void ResetTooltipInStageMode()
	{
		// Tooltip
		if (m_goTooltipDisableSkillSpecial != null)
		{
			m_goTooltipDisableSkillSpecial.gameObject.SetActive(false);
			// Resetting the time to zero also stops the LateUpdate expiry check.
			m_tooltipDisableSkillSpecialTime = 0f;
		}
	}
	
	
	/// <summary>
	/// 선택된 스킬 카드를 가져온다.
	/// 카드가 선택되지 않았다면 null.
	/// </summary>
	public SkillCard GetPressedSkillCard()
	{
		// The pressed-copy object exists even when no card is held, so the held index decides
		// whether it is returned.
		if (m_pressedSkillCardIndex == -1)
		{
			return null;
		}
		
		return m_pressedSkillCard;
	}
}
