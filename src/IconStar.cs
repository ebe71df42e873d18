/*
 * Shows the star object whose index equals the given Status and hides the rest; Awake only logs if
 * the array length differs from Max.
 */
using UnityEngine;

public class IconStar : MonoBehaviour
{
	public enum Status
	{
		Enable = 0,
		Disable = 1,
		AlreadyHave = 2,
		
		Max = 3,
	}
	
	public GameObject[] m_iconStar = null;
	
	void Awake()
	{
		if(m_iconStar.Length != (int)Status.Max)
		{
			Debug.LogError(string.Format("[IconStar] Invalid m_iconStar.Length {0}/{1}",m_iconStar.Length,Status.Max));
		}
	}

	public void SetStatus(Status status)
	{
		for (int i=0; i < m_iconStar.Length; i++)
		{
			m_iconStar[i].SetActive(i == (int)status);
		}
	}
}
