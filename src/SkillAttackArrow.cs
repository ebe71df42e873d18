/*
 * Sends an arrow effect toward a target GameSlot and then marks that slot with a skill. Init aims
 * a position tween that starts after 0.3 s and moves at 1150 units per second, then loads the
 * trail and icon effects on first use and plays the trail. OnCallbackTweenEnd starts
 * ShowEffectEnd. After 0.2 s it swaps the trail for the icon effect and calls SetSkillArrow on the
 * slot. After another 0.5 s it deactivates the object.
 */
using System.Collections;
using UnityEngine;

public class SkillAttackArrow : MonoBehaviour {
	private GameSlot m_gameSlotTo;
	public GameObject m_parentEffect;
	public TweenPosition m_goTweenMove;
	private EffectParticle m_effectDefault;
	private EffectParticle m_effectIcon;
	private SkillData m_skillData;

	private const float m_iconFowardSpeed = 1150f;

	private bool m_isPlaying;
	public bool isPlaying {
		get {
			// An inactive arrow reports not playing even if the flag was left set.
			return m_isPlaying && gameObject.activeSelf == true;
		}
	}

	private void OnDisable() {
		// Deactivation stops running coroutines, so ShowEffectEnd would never clear the flag
		// itself.
		m_isPlaying = false;
	}

	public void Init(Const.EffectType effectType, GameSlot gameSlotTo,
			Vector3 from, Vector3 to, SkillData skillData) {
		// An arrow taken again while it still shows its end (ShowSkillAttackArrow takes them in order) starts anew.
		StopCoroutine("ShowEffectEnd");
		m_gameSlotTo = gameSlotTo;
		m_skillData = skillData;

		var dirVec = to - from;
		var upVec = new Vector2(0, 1);
		float angle = Vector2.Angle(upVec, dirVec);
		if (dirVec.x > 0) {
			angle = -angle;
		}

		var dis = dirVec.magnitude;
		// E.g. 575 units gives 0.5 s of movement, after the 0.3 s delay.
		var duration = dis / m_iconFowardSpeed;

		// set tween
		m_goTweenMove.from = from;
		m_goTweenMove.to = to;
		m_goTweenMove.duration = duration;
		m_goTweenMove.delay = 0.3f;
		m_goTweenMove.enabled = true;
		m_goTweenMove.ResetToBeginning();


		// set default effect
		if (m_effectDefault == null) {
			// Effects are loaded only once, so the effectType and depth of later Init calls are
			// ignored after the first.
			Const.Inst.LoadEffect(effectType, m_parentEffect, m_gameSlotTo.effectDepthUI, out m_effectDefault);
		}
        if (m_effectIcon == null) {
            Const.Inst.LoadEffect(Const.EffectType.SkillAttackArrowIcon, m_parentEffect, m_gameSlotTo.effectDepthUI, out m_effectIcon);
        }

        m_effectDefault.gameObject.SetActive(true);
        m_effectDefault.Play();
        m_effectIcon.Stop();
        m_effectIcon.gameObject.SetActive(false);

        m_isPlaying = true;
    }

	public void OnCallbackTweenEnd() {
		StartCoroutine("ShowEffectEnd");
	}

	private IEnumerator ShowEffectEnd() {
		yield return new WaitForSeconds(0.2f);
		m_effectDefault.Stop();
		m_effectDefault.gameObject.SetActive(false);
		m_effectIcon.gameObject.SetActive(true);
		m_effectIcon.Play();
		m_gameSlotTo.SetSkillArrow(m_skillData);
		yield return new WaitForSeconds(0.5f);
		m_isPlaying = false;
		gameObject.SetActive(false);
	}
}
