/*
 * Plays the opening sequence for one card of a pack. Each State from MoveIn to MoveOut has a tween
 * in m_goTweenState at the enum's integer value. A caller moves the card through the states with
 * SetState, which restarts the CoUpdateTween coroutine; isPlaying reports whether that coroutine
 * is still running. The Open state runs UpdateSkillCard, which flips the card, animates the count
 * gauge toward the next level and then counts up coins. The two gauge sound handles are kept in
 * fields so that OnDisable can stop them if the object is turned off mid-animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SkillCardPackShowCard : MonoBehaviour 
{
	//////////////////////////////////////////////////////////////////////////////////////////
	// defines

	public enum State
	{
		/// <summary>
		/// None is -1 so that MoveIn is 0 and the states line up with m_goTweenState indexes. Max
		/// (5) is the number of real states.
		/// </summary>
		None = -1,
		MoveIn,
		MoveCenter,
		WaitInput,
		Open,
		MoveOut,

		Max
	}



	//////////////////////////////////////////////////////////////////////////////////////////
	// data
	private State m_state = State.MoveIn;
	public TweenController[] m_goTweenState;

	private CardPackResultData m_data;
	private SkillData m_skillData;

	public GameObject m_goCardBack;
	public GameObject m_goCardFront;

	public GameObject m_parentSkillCard;
	public GameObject m_prefabSkillCard;
	private SkillCard m_skillCard;

	private const float ShowCardMoveInDelay = 0.5f;
	public UISprite m_goCountGauge;
	public GameObject m_goCountMax;
	public GameObject m_goCount;
	public UILabel m_goCountNum;
	public TweenController m_goTweenAddCardCount;
	public UILabel m_goAddCardCount;

	public GameObject m_goAddCoin;
	public UILabel m_goAddCoinCount;

	public GameObject m_goGauge;
	public GameObject m_goAddCount;

	public const int InGameDepthDiff = 10;

	private int m_index;
	private int m_countMax;
	public UIWidget[] m_goDepthList = null;

	private List<int> m_initDepthList = new List<int>();

	/// <summary>
	/// For each index the card waits this much longer before moving in. Index 3, for example, waits
	/// 0.45 s.
	/// </summary>
	private const float WaitMoveInTimeDiff = 0.15f;
	/// <summary>
	/// The x offset per index that fans the cards out. Index 3, for example, moves to x = -123.
	/// </summary>
	private const float PosMoveInPosDiff = -41f;

	public TweenController[] m_goTweenWaitInput = null;
	public TweenController[] m_goTweenOpen = null;
	public TweenController m_goTweenFrontGauge;

	/// <summary>
	/// While this is true, the grade wait and open effects are not hidden by Init, Open or MoveOut.
	/// OnDisable resets it to false.
	/// </summary>
	private bool m_isGetSkillCard = false;
	private bool m_isPlaying = false;

	/// <summary>
	/// A value of -1 means no gauge sound is playing. Any other value is the handle that StopSfx
	/// needs.
	/// </summary>
	private int m_soundIdxSkillGauge = -1;
	private int m_soundIdxCoinGauge = -1;

	//////////////////////////////////////////////////////////////////////////////////////////
	// property

	public State state
	{
		get { return m_state; }
	}

	public SkillData skillData
	{
		get { return m_skillData; }
	}

	public bool isGetSkillCard
	{
		get { return m_isGetSkillCard; }
		set { m_isGetSkillCard = value; }
	}

	public bool isPlaying
	{
		get { return m_isPlaying; }
	}



	//////////////////////////////////////////////////////////////////////////////////////////
	// init

    private void Awake()
    {
		if (m_goTweenState.Length != (int)State.Max)
            Debug.LogError(string.Format("[SkillCardPackShowCard] Error m_goTweenState.Length != (int)State.Max"
                , m_goTweenState.Length, (int)State.Max));

        GameObject goSkillCard = NGUITools.AddChild(m_parentSkillCard, m_prefabSkillCard);
        NGUITools.SetLayer(goSkillCard, m_parentSkillCard.layer);
        m_skillCard = goSkillCard.GetComponent<SkillCard>();

        for (int i = 0; i < m_goDepthList.Length; ++i)
            m_initDepthList.Add(m_goDepthList[i].depth);
		
    }

	/// <summary>
    /// 삭제 또는 꺼진 상태로 처리시 스킬카드 사운드 처리
    /// </summary>
    private void OnDisable()
    {
        if (m_soundIdxSkillGauge != -1)
        {
            SoundManager.Inst.StopSfx(m_soundIdxSkillGauge);
            m_soundIdxSkillGauge = -1;
        }

        if (m_soundIdxCoinGauge != -1)
        {
            SoundManager.Inst.StopSfx(m_soundIdxCoinGauge);
            m_soundIdxCoinGauge = -1;
        }

        m_isGetSkillCard = false;
    }

	private void InitDepth(int layerIndex)
    {
        for (int i = 0; i < m_goDepthList.Length; ++i)
        {
            m_goDepthList[i].depth = m_initDepthList[i] + layerIndex* InGameDepthDiff;
        }
    }

	public void Init(CardPackResultData data, SkillData skillData, int index, int countMax)
	{
		m_index = index;
		m_countMax = countMax;
		// Later cards sit lower. Index 0 gets layer 6 and index 5 gets layer 1, so the first card
		// draws on top.
		int layerIndex = 6 - index;
		InitDepth(layerIndex);
		// MoveIn ends and MoveCenter starts at the same fanned offset, so the card continues from
		// where it stopped.
		m_goTweenState [(int)State.MoveIn].tweenOpenAnim.tweenPositionList [0].to = new Vector3(index * PosMoveInPosDiff, 0, 0);
		m_goTweenState [(int)State.MoveCenter].tweenOpenAnim.tweenPositionList [0].from = new Vector3(index * PosMoveInPosDiff, 0, 0);

		m_data = data;
		m_skillData = skillData;

		m_skillCard.Init(skillData, SkillCard.State.PageSkill, true, false, 0, layerIndex);

		// Resets the MoveIn tween to its starting pose, ready for SetState(MoveIn).
		m_goTweenState[(int)State.MoveIn].ResetTweenOpenAnim();

		m_goAddCardCount.SetParam(data.resultCount);

		// Hides every grade effect unless the caller asked to keep them.
		if(m_isGetSkillCard == false){
			for(int i = 0; i < m_goTweenWaitInput.Length; ++i){
				m_goTweenWaitInput[i].gameObject.SetActive(false);
			}
			for(int i = 0; i < m_goTweenOpen.Length; ++i){
				m_goTweenOpen[i].gameObject.SetActive(false);
			}
		}
	}



	//////////////////////////////////////////////////////////////////////////////////////////
	// update
	public void SetState(State state)
	{
		m_state = state;

		// Stopping by name ends any sequence still running, so only one state animates at a time.
		// The new run sets isPlaying again.
		StopCoroutine("CoUpdateTween");
		StartCoroutine("CoUpdateTween", state);
	}

	private IEnumerator CoUpdateTween(State state)
	{
		m_isPlaying = true;
		switch (state) {
		case State.MoveIn:
		{
			m_goCardBack.SetActive(true);
			m_goCardFront.SetActive(false);

			// The delay grows with the card's index, so cards arrive one after another.
			yield return new WaitForSeconds(m_index * WaitMoveInTimeDiff);
			ShowTween(m_state);

			yield return new WaitForSeconds(0.25f);
		}			
			break;
		case State.MoveCenter:
		{
			ShowTween(m_state);
			yield return new WaitForSeconds(ShowCardMoveInDelay);
		}
			break;
		case State.WaitInput:
		{
			// The grade is used as an index into both effect arrays, so each array needs an entry
			// for every grade.
			m_goTweenWaitInput[m_skillData.grade].gameObject.SetActive(true);
			m_goTweenWaitInput[m_skillData.grade].PlayTweenOpenAnim();

			ShowTween(m_state);
			yield return new WaitForSeconds(ShowCardMoveInDelay);
		}
			break;
		case State.Open:
			{
				ShowTween(m_state);
                SoundManager.Inst.PlaySfx(Const.SoundType.SkillcardFilp);

				// 스킬 카드가 레벨업 되는 애니메이션
				yield return StartCoroutine("UpdateSkillCard");

				// Runs only after UpdateSkillCard has finished, because that coroutine was
				// awaited.
				if(m_isGetSkillCard == false){
					m_goTweenWaitInput[m_skillData.grade].gameObject.SetActive(false);
					m_goTweenOpen[m_skillData.grade].gameObject.SetActive(false);
				}

				yield return new WaitForSeconds(0.3f);
			}
			break;
		case State.MoveOut:
		{
			if(m_isGetSkillCard == false){
				m_goTweenWaitInput[m_skillData.grade].gameObject.SetActive(false);
				m_goTweenOpen[m_skillData.grade].gameObject.SetActive(false);
			}
			ShowTween(m_state);
			// Only the last card waits the extra 0.4 s, which keeps its isPlaying true longer than
			// the others'.
			if (m_index == m_countMax - 1)
				yield return new WaitForSeconds(0.4f);
		}
			break;
		default:
			break;
		}   
		m_isPlaying = false;
	}

	private void ShowTween(State state)
	{
		// Plays the tween for the given state and disables the tweens of all other states.
		for (int i = 0; i < (int)State.Max; ++i) {
			if (i == (int)state) {
				m_goTweenState [i].enabled = true;
				m_goTweenState [i].PlayTweenOpenAnim ();
			} else {
				m_goTweenState [i].enabled = false;
				m_goTweenState [i].tweenOpenAnim.Disable ();
			}
		}
	}

	private IEnumerator UpdateSkillCard()
	{
		// Converts the total count to progress within the current level. Example: level start 10,
		// next level 30, count 25, addCount 8 gives diff 20, from 7, to 15, fill 0.35 to 0.75.
		// When diff is 0 or less, the fill is full.
		int addCount = m_data.addCount;
        int addCoin = m_data.addCoin;		
		int preLvCount = CSVManager.Inst.GetSkillCountForLevel((Const.SkillGrade)m_skillData.grade, m_skillData.level);
		int nextLvCount = CSVManager.Inst.GetSkillCountForLevel((Const.SkillGrade)m_skillData.grade, m_skillData.level + 1);
		int diffCount = nextLvCount - preLvCount;
		int fromCount = m_skillData.count - addCount - preLvCount;
		int toCount = m_skillData.count - preLvCount;
		float fromFill = Mathf.Min(1, diffCount > 0 ? 1f * fromCount / diffCount : 1f);
        float toFill = Mathf.Min(1, diffCount > 0 ? 1f * toCount / diffCount : 1f);
		
		m_goAddCoin.gameObject.SetActive(false);
		
		
		if (m_skillData.isLevelMax)
		{
			m_goCountMax.SetActive(true);
            m_goCount.SetActive(false);
			m_goCountGauge.fillAmount = 1f;
		}
		else 
		{
			// The gauge shows the count from before the addition while the card is still face
			// down.
			int count = fromCount;
			SetCountGauge(Mathf.Min(1, diffCount > 0 ? (1f * count/diffCount) : 1f), count, diffCount);
		}

		if(m_isGetSkillCard == false){
			m_goTweenOpen[m_skillData.grade].gameObject.SetActive(true);
			m_goTweenOpen[m_skillData.grade].PlayTweenOpenAnim();
		}

		m_goTweenWaitInput[m_skillData.grade].gameObject.SetActive(false);

		m_goTweenAddCardCount.PlayTweenOpenAnim();

		// The card flips to its front after 0.24 s.
		yield return new WaitForSeconds(0.24f);
		m_goCardBack.SetActive(false);
        m_goCardFront.SetActive(true);

        m_goTweenFrontGauge.PlayTweenOpenAnim();

		yield return new WaitForSeconds(0.3f);

        float durationSkillCount = 0f;
		if (m_skillData.isLevelMax){
			durationSkillCount = 0;
		}
		else 
		{
			// The skill gauge gets a share of 0.5 s equal to addCount / resultCount. For example,
			// 8 of 10 gives 0.4 s for the skill and 0.1 s for coins. A maxed skill gives the whole
			// 0.5 s to coins.
			durationSkillCount = 1f * m_data.addCount / m_data.resultCount * 0.5f;
		}
		float durationCoinCount = 0.5f - durationSkillCount;

		if (m_skillData.isLevelMax)
		{
			m_goCountMax.SetActive(true);
            m_goCount.SetActive(false);
			m_goCountGauge.fillAmount = 1f;
		}
		else 
		{
			SetCountGauge(fromFill, fromCount, diffCount);
		}
		
		yield return null;
		
		// The handle is kept so that StopSfx (or OnDisable) can end this looping sound.
		m_soundIdxSkillGauge = SoundManager.Inst.PlaySfx(Const.SoundType.SkillcardGauge);

		if (durationSkillCount > 0)
		{
			float startTime = Time.time;
			while (Time.time - startTime < durationSkillCount)
			{
				// The count rises linearly and is truncated to an int. The loop exits before it
				// reaches the full duration, so the line after the loop sets the exact end values.
				int currCount = (int)(fromCount + ((toCount - fromCount) * (Time.time - startTime) / durationSkillCount));
				if (currCount > toCount)
					currCount = toCount;
				
				float fillAmount = fromFill + (toFill - fromFill) * (Time.time - startTime) / durationSkillCount;
				SetCountGauge(fillAmount, currCount, diffCount);
				yield return null;
			}
			SetCountGauge(toFill, toCount, diffCount);
		}

		// The sound is stopped even when the skill animation was skipped, because it was started
		// either way.
		SoundManager.Inst.StopSfx(m_soundIdxSkillGauge);
		m_soundIdxSkillGauge = -1;

		if (durationCoinCount > 0)
		{
            m_goAddCoin.gameObject.SetActive(true);
            m_goAddCoinCount.SetParam(0);

			m_soundIdxCoinGauge = SoundManager.Inst.PlaySfx(Const.SoundType.SkillcardMaxCoin);
			yield return null;

			float startTime = Time.time;
			while (Time.time - startTime < durationCoinCount)
			{
				// Example: addCoin 50 with 0.25 s of 0.5 s elapsed shows 25.
				int currCount = (int)(m_data.addCoin * (Time.time - startTime) / durationCoinCount);
				if (currCount > m_data.addCoin)
					currCount = m_data.addCoin;
				m_goAddCoinCount.SetParam(currCount);
				yield return null;
			}
			m_goAddCoinCount.SetParam(m_data.addCoin);

			SoundManager.Inst.StopSfx(m_soundIdxCoinGauge);
			m_soundIdxCoinGauge = -1;
		}
	}

	/// <summary>
	/// Always switches to the numeric display and hides the max marker.
	/// </summary>
	private void SetCountGauge(float fillAmount, int count, int max)
	{
		m_goCountGauge.fillAmount = fillAmount;
		m_goCountMax.SetActive(false);
		m_goCount.SetActive(true);
		m_goCountNum.SetParam(count, max);
	}
}
