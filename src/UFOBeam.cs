/*
 * Plays one beam column: Init restarts the scale tween and particle effect, and a 3.2-second
 * coroutine then stops and hides it; calling Init again cancels the pending stop.
 */
using UnityEngine;
using System.Collections;

public class UFOBeam : MonoBehaviour {
	public EffectParticle m_goEffect;
	public TweenScale m_goTween;
	public void Init() {
		m_goTween.enabled = true;
		m_goTween.ResetToBeginning();
		m_goEffect.gameObject.SetActive(true);
		m_goEffect.Play();

		StopCoroutine("WaitAttackEnd");
		StartCoroutine("WaitAttackEnd");
	}

	IEnumerator WaitAttackEnd() {
		yield return new WaitForSeconds(3.2f);
		m_goEffect.Stop();
		m_goEffect.gameObject.SetActive(false);
	}
}
