/*
 * Plays a combo-attack effect in one of three sizes. Init shows only the variant object matching
 * the type, and None hides all three. The ShowEffect coroutine then plays a sound, the open tween
 * and every particle, and clears isPlaying after four scaled seconds. Awake checks that m_goType
 * holds exactly three entries.
 */
using UnityEngine;
using System.Collections;


public class ChapterComboAttack : MonoBehaviour
{
	public enum EffectType
	{
		None = -1,
		Small = 0,
		Normal = 1,
		Big = 2,
		Max = 3,
	}



	public TweenController m_goTween = null;
	public EffectParticle[] m_goEffect = null;
	public GameObject[] m_goType = null;

	private bool m_isPlaying = false;



	public bool isPlaying { get { return m_isPlaying; } }



	void Awake()
	{
		
		if (m_goType.Length != (int)EffectType.Max)
		{
			Debug.LogError(string.Format("[ComboAttack] m_goType.Length != (int)ComboAttackEffectType.Max {0}/{1}", m_goType.Length, (int)EffectType.Max));
		}
	}

	public void Init(EffectType type)
	{
		for (int i = 0; i < (int)EffectType.Max; ++i)
		{
			m_goType[i].SetActive(i == (int)type);
		}

		m_isPlaying = true;
		StartCoroutine("ShowEffect");
	}

	IEnumerator ShowEffect()
	{
		SoundManager.Inst.PlaySfx(Const.SoundType.BoxComboStoneRoll);

		m_goTween.PlayTweenOpenAnim();
		for (int i = 0; i < m_goEffect.Length; i++)
		{
			m_goEffect[i].gameObject.SetActive(true);
			m_goEffect[i].Play();
		}

		yield return new WaitForSeconds(4f);

		m_isPlaying = false;
	}
}
