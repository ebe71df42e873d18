/*
 * Shows a closed player frame with either an empty marker or the one rank badge that matches the
 * rank, plus an own-team or enemy background.
 */
using UnityEngine;

public class GameFrameClosed : MonoBehaviour 
{
	// UIプレハブ
	public GameObject m_goBg;
	public GameObject m_goBgEnemy;
	public GameObject m_goEmpty;
	public GameObject[] m_goRank;

	public void Init(bool isEmpty, int rank)
	{
		if (isEmpty)
		{
			m_goEmpty.SetActive(true);
			for(int i = 0; i < m_goRank.Length; ++i)
			{
				m_goRank[i].SetActive(false);
			}
		}
		else
		{
			m_goEmpty.SetActive(false);
			for(int i = 0; i < m_goRank.Length; ++i)
			{
				// Rank 1 shows m_goRank[0]; rank 0 or a rank past the array length shows no badge.
				int no = i + 1;
				m_goRank[i].SetActive(no == rank);
			}
		}
	}

	public void SetFrameTeam(bool isMyTeam)
	{
		bool showMe = true;
		m_goBg.SetActive(isMyTeam == showMe);
		m_goBgEnemy.SetActive(!isMyTeam);
	}
}
