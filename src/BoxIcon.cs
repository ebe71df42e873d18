/*
 * Switches a box icon between shown, hidden and start-attack looks, each paired with one of three
 * effects (Default, StartAttack, DestroyBefore), of which only one is active at a time. Init loads
 * the effects once, places them at m_effectPos and then shows the icon with Default. Both
 * inspector arrays need one entry per Effect value, which Awake checks.
 */
using UnityEngine;

public class BoxIcon : MonoBehaviour
{
	enum Effect
	{
		Default,
		StartAttack,
		DestroyBefore,
		Max
	}

	public GameObject m_effectParent;
	private bool m_isEffectLoad;
	/// <summary>
	/// An entry of EffectType.None leaves that slot null, and ShowEffect and OnDisable then skip
	/// it.
	/// </summary>
	public Const.EffectType[] m_effectType;
	public Vector3[] m_effectPos;
	private EffectParticle[] m_effect = new EffectParticle[(int)Effect.Max];

	public GameObject m_showIcon;
	public GameObject m_hideIcon;

	private void Awake()
	{
		if (m_effectType.Length != (int)Effect.Max)
		{
			Debug.LogError(string.Format("[BoxIcon] Error m_effectType.Length {0}/{1}", +m_effectType.Length, (int)Effect.Max));
		}
		if (m_effectPos.Length != (int)Effect.Max)
		{
			Debug.LogError(string.Format("[BoxIcon] Error m_effectPos.Length {0}/{1}", +m_effectPos.Length, (int)Effect.Max));
		}
	}

	private void OnDisable()
	{
		for (int i = 0; i < (int)Effect.Max; i++)
		{
            if (m_effect[i] != null)
            {
				m_effect[i].gameObject.SetActive(false);
			}
		}
	}

	public void Init(BlockList blockList)
	{
		// The flag keeps repeated Init calls from loading the effects again; later calls only
		// reset the icons.
		if (!m_isEffectLoad)
		{
			m_isEffectLoad = true;
			for (int i = 0; i < (int)Effect.Max; i++)
			{
                if(m_effectType[i]==Const.EffectType.None)
                {
                    m_effect[i] = null;
                    continue;
                }

				Const.Inst.LoadEffect(m_effectType[i], m_effectParent, blockList.effectDepth, out m_effect[i]);
				m_effect[i].transform.localPosition = m_effectPos[i];
				m_effect[i].gameObject.SetActive(false);
			}
		}

		m_showIcon.gameObject.SetActive(true);
		m_hideIcon.gameObject.SetActive(false);
		ShowEffect(Effect.Default);
	}

	/// <summary>
	/// Activates and restarts only the requested effect and deactivates every other loaded one.
	/// </summary>
	private void ShowEffect(Effect effectType)
	{
		for (int i = 0; i < (int)Effect.Max; i++)
		{
			if (m_effect[i] != null)
			{
				if (i == (int)effectType)
				{
					m_effect[i].gameObject.SetActive(true);
					m_effect[i].Play();
				}
				else
				{
					m_effect[i].gameObject.SetActive(false);
				}
			}
		}
	}

	public void SetShow()
	{
		m_showIcon.gameObject.SetActive(true);
		m_hideIcon.gameObject.SetActive(false);
		ShowEffect(Effect.Default);
	}

	public void SetHide()
	{
		m_showIcon.gameObject.SetActive(false);
		m_hideIcon.gameObject.SetActive(true);
		ShowEffect(Effect.DestroyBefore);
	}

	/// <summary>
	/// Both icons are hidden here, so only the StartAttack effect is visible.
	/// </summary>
	public void SetStartAttack()
	{
		m_showIcon.gameObject.SetActive(false);
		m_hideIcon.gameObject.SetActive(false);
		ShowEffect(Effect.StartAttack);
	}

}
