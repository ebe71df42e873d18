using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An opponent's slot (another user or the AI), shown beside the player's own board.
/// </summary>
public class GameSlotOther : GameSlot
{
	CSVAILevelInfo m_aiLevelInfo;

	public CSVAILevelInfo aiLevelInfo { get { return m_aiLevelInfo; } }

	/// <summary>
	/// Sets the AI level of this slot and deals it three random skill cards at level 1. Jackpot and
	/// shield cards are dealt only when enableJackpot is set (one AI of a match may hold them).
	/// </summary>
	public SkillData[] InitAILevelInfo( CSVAILevelInfo aiLevelInfo, bool enableJackpot )
	{
		m_aiLevelInfo = aiLevelInfo;
		( ( UserBallOther )m_goUserBall ).InitAIAddBall( aiLevelInfo.addBall );

		List<CSVSkillInfo> list = new List<CSVSkillInfo>();
		foreach( CSVSkillInfo csv in CSVManager.Inst.skillInfo.Values )
		{
			bool isJackpot = csv.specialType == ( int )Const.SpecialType.Jackpot ||
			                 csv.specialType == ( int )Const.SpecialType.BigJackpot ||
			                 csv.specialType == ( int )Const.SpecialType.Shield;
			if( enableJackpot || !isJackpot )
			{
				list.Add( csv );
			}
		}
		list.ShuffleList();

		SkillData[] skillDatas = new SkillData[ SkillData.MaxSkillCount ];
		for( int i = 0; i < skillDatas.Length; i++ )
		{
			skillDatas[ i ] = new SkillData();
			skillDatas[ i ].Init( list[ i % list.Count ].key, 0, 1 );
		}
		return skillDatas;
	}

	protected override void ChangeBlock( int x, int y, CSVBlockInfo csvBlockInfo, int initDuration, int duration, bool showCreateEffect )
	{
		m_blockList.ChangeBlock( x, y, csvBlockInfo, initDuration, duration, showCreateEffect );
	}
}
