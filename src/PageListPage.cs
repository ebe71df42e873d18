/*
 * Base component for a lobby page. PageList reads its page value and collider, and by default the
 * page reports instant loading, ignores Escape and does nothing on reload or tutorial steps.
 */
using UnityEngine;

[System.Serializable]
public class PageListPage : MonoBehaviour
{
	public LobbyStage.Page m_page;

	public GameObject m_goPageCollider;
	
	public LobbyStage.Page page { get { return m_page; } }
	public GameObject pageCollider { get { return m_goPageCollider; } }

	public virtual void Reload()
	{
	}

	public virtual void UpdateTutorialStep()
	{

	}

	public virtual void SetPageMyself(bool myself)
	{

	}

	public virtual bool IsLoadingComplete()
	{
		return true;
	}

	public virtual bool IsEnableKeyDownEscape()
	{
		return false;
	}

	public virtual void SetKeyDownEscape()
	{
	}
}
