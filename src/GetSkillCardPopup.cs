/*
 * Reveals one skill card from the pack result carried by GetSkillCardParam. Each Init hides the
 * star, light and button, then restarts CoButtonTween. CoButtonTween replaces the shown card and
 * plays the star and light effects for 0.45 seconds. It then opens the card, waits for its
 * animation and slides and fades in the button. OnDisable stops the button tweens and empties the
 * card gauge.
 */
using UnityEngine;
using System.Collections;

public class GetSkillCardParam : PopupParam
{
	private CardPackResultData m_resultData;
	
	public CardPackResultData resultData { get { return m_resultData; } }
	
	public GetSkillCardParam(PopupManager.PopupType popupType,CardPackResultData resultData, Popup.Callback func) : base(popupType,func)
	{
		m_resultData = resultData;
	}
}

public class GetSkillCardPopup : Popup
{
	private GetSkillCardParam m_param;

	public Animator m_goLightAni;
	public TweenController m_starAni;

	public GameObject Contents;
	
	public GameObject m_prefabCardPackShowCard;
	private SkillCardPackShowCard m_showCard;

	public GameObject btn;

	public TweenPosition tweenPositionBtn;
	public TweenAlpha tweenAlpahBtn;

	public UIButton closeBtn;
		
	void OnDisable()
	{
		tweenPositionBtn.enabled = false;
		tweenAlpahBtn.enabled = false;
		tweenPositionBtn.gameObject.SetActive(false);

		if(m_showCard != null)
		{
			m_showCard.m_goCountGauge.fillAmount = 0;
		}
	}
	
	public override void Init (int panelDepth, PopupParam param)
	{
		base.Init (panelDepth, param);

		m_param = (GetSkillCardParam)param;
		
		m_starAni.SetTweenCloseAnimDuration(0.3f);
		m_starAni.gameObject.SetActive(false);
		
		m_goLightAni.gameObject.SetActive(false);
		btn.gameObject.SetActive(false);

		if(m_showCard != null)
		{
			m_showCard.gameObject.SetActive(false);
		}

		// Stopping by name first keeps a reopening from running two reveal sequences at once.
		StopCoroutine("CoButtonTween");
		StartCoroutine("CoButtonTween");
	}
	
	IEnumerator CoButtonTween()
	{
		SoundManager.Inst.PlaySfx(Const.SoundType.DailyRewardsCard);

		if(m_showCard != null)
		{
			// The previous card object is destroyed rather than reused, so each reveal starts from
			// the prefab's initial state.
			Destroy(m_showCard.gameObject);
		}
		
		m_showCard = NGUITools.AddChild(Contents,m_prefabCardPackShowCard).GetComponent<SkillCardPackShowCard>();
	
		CardPackResultData  data = m_param.resultData;
		SkillData skillData = UserData.Inst.inven.GetSkillData(data.csv.skillType);
		m_showCard.isGetSkillCard = true;
		m_showCard.Init(data,skillData,0,1);
		m_showCard.m_goGauge.gameObject.SetActive(false);
		m_showCard.m_goAddCount.gameObject.SetActive(false);
		m_showCard.m_goCardFront.SetActive(true);
		m_showCard.SetState(SkillCardPackShowCard.State.MoveCenter);
		
		m_starAni.gameObject.SetActive(true);
		
		m_starAni.SetTweenCloseAnimDuration(0.4f);
		m_starAni.ResetTweenCloseAnim();
		m_starAni.enabled = true;
		m_starAni.PlayTweenCloseAnim();
		
		m_goLightAni.gameObject.SetActive(true);
		m_goLightAni.Play("Reward_skill_card_open",-1,0.0f);
		
		yield return new WaitForSeconds(0.45f);

		m_starAni.gameObject.SetActive(false);
		m_goLightAni.gameObject.SetActive(false);

		m_showCard.m_goGauge.gameObject.SetActive(true);
		m_showCard.m_goAddCount.gameObject.SetActive(true);
		m_showCard.SetState(SkillCardPackShowCard.State.Open);
	
		while(m_showCard.isPlaying == true)
		{
			yield return null;
		}

		// When the coin line is shown, the button sits 100 units lower: it tweens from y -640 to
		// -620 instead of from -540 to -520.
		if(m_showCard.m_goAddCoin.activeSelf == true)
		{
			tweenPositionBtn.from = new Vector3 (0, -640.0f);
			tweenPositionBtn.to = new Vector3 (0, -620.0f);
		}
		else
		{
			tweenPositionBtn.from = new Vector3 (0, -540.0f);
			tweenPositionBtn.to = new Vector3 (0, -520.0f);
		}

		btn.gameObject.SetActive(true);

		tweenPositionBtn.gameObject.SetActive(true);
		tweenPositionBtn.enabled = true;
		tweenPositionBtn.ResetToBeginning ();

		tweenAlpahBtn.enabled = true;
		tweenAlpahBtn.ResetToBeginning ();

		// Waits until the alpha tween's enabled flag drops, then restores the close button's
		// color.
		while(tweenAlpahBtn.enabled)
		{
			yield return null;
		}

		closeBtn.defaultColor = Color.white;
	}
}
