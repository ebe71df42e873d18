/*
 * Drives one skill slot button: its index, skill data, used and waiting flags, and a SkillCard
 * child created once from a prefab. InitSkill resets the flags and shows the card for a skill with
 * csv data; otherwise it hides the card and counts the slot as used. SetUI then enables the card
 * only while the slot is unused. When the button is active with a scale tween, SetUsed applies the
 * disable halfway through that tween; otherwise it applies it at once. The play methods forward to
 * SkillUseTween.
 */
using UnityEngine;
using System.Collections;

public class SkillButton : MonoBehaviour {
	public SkillUseTween m_goSkillUseTween;
	public TweenScale m_tweenScale;
	public GameObject m_parentSkillCard;
	public GameObject m_prefabSkillCard;
	private SkillCard m_skillCard;

	private SkillData m_skillData;
	public SkillData skillData {
		get { return m_skillData; }
	}

	private int m_skillIdx;
	public int skillIdx {
		get { return m_skillIdx; }
	}

	private bool m_isUsed;
	public bool isUsed {
		get { return m_isUsed; }
	}

	private bool m_waiting;
	public bool isWaiting {
		get { return m_waiting; }
	}

	private void Awake() {
	}

	private void InitStep(bool isUsed) {
		m_isUsed = isUsed;
	}

	public void InitSkill(int skillIdx, SkillData skillData) {
		m_skillIdx = skillIdx;
		m_waiting = false;
		m_isUsed = false;

		if (m_skillCard == null) {
			// Created on the first InitSkill only and reused afterwards.
			var go = NGUITools.AddChild(m_parentSkillCard, m_prefabSkillCard);
			NGUITools.SetLayer(go, m_parentSkillCard.layer);
			m_skillCard = go.GetComponent<SkillCard>();
		}

		if (skillData != null && skillData.csv != null) {
			m_skillData = skillData;
			InitStep(false);
			m_skillCard.gameObject.SetActive(true);

			// Reverses the index, e.g. skillIdx 0 gives 2 and 2 gives 0.
			int skillUseIdx = (3 - m_skillIdx) - 1;
			m_skillCard.Init(m_skillData, SkillCard.State.GameSkillSlot, true, false, 1, skillUseIdx);
		} else {
			m_skillData = null;
			InitStep(true);
			m_skillCard.gameObject.SetActive(false);
		}

		SetUI();
	}

	private void SetUI() {
		m_skillCard.SetEnable(!m_isUsed);
	}

	public void SetUsedFalse() {
		// Already unused means nothing to refresh.
		if (!m_isUsed) {
			return;
		}
		m_isUsed = false;

		SetUI();
	}

	public void SetUsed() {
		m_isUsed = true;

		// Coroutines cannot start on an inactive object, so the card is updated immediately in
		// that case.
		if (isActiveAndEnabled && m_tweenScale != null) {
			// Stopping first lets a repeated SetUsed restart the tween from its beginning.
			StopCoroutine("UpdateIcon");
			StartCoroutine("UpdateIcon");
		} else {
			SetUI();
		}
	}

	public void SetWaiting(bool waiting) {
		m_waiting = waiting;
	}

	private IEnumerator UpdateIcon() {
		m_tweenScale.enabled = true;
		m_tweenScale.ResetToBeginning();
		// SetUI fires at the tween's midpoint, e.g. 0.2 s into a 0.4 s tween.
		yield return new WaitForSeconds(m_tweenScale.duration / 2);
		SetUI();
	}

	public void OnClicked() {
		if (m_isUsed == true) {
			return;
		}
	}

	public void PlayTweenSelect(float duration) {
		m_goSkillUseTween.PlaySelect(duration);
	}

	public void PlayTweenLeft(float duration) {
		m_goSkillUseTween.PlayLeft(duration);
	}
}
