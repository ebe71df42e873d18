/*
 * Keeps a fixed row of twelve attacked-block icons showing a pending attack count, plus a "+N"
 * label for anything beyond what the icons can show. Awake builds the icons once,
 * SetAttackedBlockCount spreads the count over them, and LateUpdate replays their animation on a
 * timer.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttackedBlockList : MonoBehaviour
{
	const int AttackedBlockMaxInLine = 6;
	const int LineMax = 2;
	const int BlockCountMax = 12;
	const int AttackedCountNoOverMax = 24;

	public UIGrid m_goGrid;
	public GameObject m_prefabAttackedBlock;

	float m_listAniTime = 0;
	const float m_listAniStartTime = 0.7f;
	public float m_listAniNextTime = 0;

	public GameObject m_goOver;
	public UILabel m_goOverCount;

	List<AttackedBlock> m_list = new List<AttackedBlock>();

	/// <summary>
	/// -1 marks "never set", so the first SetAttackedBlockCount call always goes through, even for
	/// 0; currCount reports 0 for this state.
	/// </summary>
	int m_lastCount = -1;

	void Awake()
	{
		if ( m_list.Count == 0 )
		{
			for ( int i = 0; i < BlockCountMax; ++i )
			{
				GameObject go = NGUITools.AddChild( m_goGrid.gameObject, m_prefabAttackedBlock );
				go.transform.localPosition = new Vector3( m_goGrid.cellWidth * i, 0, 0 );
				AttackedBlock attackedBlock = go.GetComponent<AttackedBlock>();
				attackedBlock.Init( i );
				m_list.Add( attackedBlock );
			}
		}

		m_goOver.SetActive( false );
	}

	void LateUpdate()
	{
		UpdateListAni();
	}

	void UpdateListAni()
	{
		// A zero interval turns the timed animation off entirely.
		if ( m_listAniNextTime == 0 ) return;

		// With no attacks the icons are stopped; otherwise the first pass arms a 0.7 s delay, and
		// each later expiry plays all icons and re-arms with m_listAniNextTime.
		if ( m_lastCount == 0 )
		{
			StopListAni();
		}
		else if ( m_listAniTime == 0 )
		{
			m_listAniTime = Time.time + m_listAniStartTime;
		}
		else if ( m_listAniTime < Time.time )
		{
			PlayListAni();
			m_listAniTime = Time.time + m_listAniNextTime;
		}
	}

	void PlayListAni()
	{
		for ( int i = 0; i < BlockCountMax; ++i )
		{
			m_list[i].PlayAni();
		}
	}

	void StopListAni()
	{
		for ( int i = 0; i < BlockCountMax; ++i )
		{
			m_list[i].StopAni();
		}
	}

	public int currCount { get { return m_lastCount == -1 ? 0 : m_lastCount; } }

	public void SetAttackedBlockCount( int count )
	{
		if ( m_lastCount == count ) return;
		Debug.Log("[AttackedBlock] SetAttackedBlockCount : " + count );

		AttackedBlock.BlockType[] types = new AttackedBlock.BlockType[BlockCountMax];
		
		for ( int i = 0; i < BlockCountMax; ++i )
		{
			types[i] = AttackedBlock.BlockType.Empty;
		}
		
		// Round-robin fill capped at 24: count 15 bumps slots 0-11 once and slots 0-2 a second
		// time, so each slot reaches at most two steps past Empty.
		for ( int i = 0, iEnd = Mathf.Min( count, AttackedCountNoOverMax ); i < iEnd; ++i )
		{
			int index = i % BlockCountMax;
			// Relies on the BlockType values after Empty being ordered, so that incrementing moves
			// to the next heavier icon.
			++types[index];
		}
		
		for ( int i = 0; i < BlockCountMax; ++i )
		{
			AttackedBlock block = m_list[i];
			block.SetType( types[i] );
		}
		
		// Last Setting
		m_lastCount = count;
		
		// Over
		if ( count > AttackedCountNoOverMax )
		{
			m_goOver.SetActive( true );
			// Count 30 shows "+6" next to the 24 counted in the icons.
			int countOver = count - AttackedCountNoOverMax;
			m_goOverCount.text = string.Format( "+{0}", countOver );
		}
		else
		{
			m_goOver.SetActive( false );
		}
	}
}
