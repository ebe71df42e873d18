/*
 * Keeps the keys of achievements marked complete, persisted through SecurityPlayerPrefs, and tests
 * achievement rows against the player's current data. CheckAndUpdate scans the rows of one type,
 * skips keys already in the list, tests the rest with IsComplete and passes each met row to
 * UserData.PlatformAchievement. Keys join the list only through AddComplete. Until that runs, a
 * met achievement is reported again on every call.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserAchievement
{
	List<int> m_achievementComplete = new List<int>(); //완료한 업적 키 리스트

	public void Reset()
	{
		m_achievementComplete.Clear();
	}

	public void Save()
	{
		//업적 갯수
		SecurityPlayerPrefs.SetInt( "AchiCount", m_achievementComplete.Count );

		for ( int i = 0; i < m_achievementComplete.Count; i++ )
		{
			// Keys use two-digit indexes such as Achi00 or Achi07, and widen to three digits from
			// 100 on.
			SecurityPlayerPrefs.SetInt( string.Format( "Achi{0:00}", i ), m_achievementComplete[i] );
		}
	}

	public void Load()
	{
		m_achievementComplete.Clear();

		//업적 갯수
		int count = SecurityPlayerPrefs.GetInt( "AchiCount", 0 );

		for ( int i = 0; i < count; i++ )
		{
			int achiId = SecurityPlayerPrefs.GetInt( string.Format( "Achi{0:00}", i ), -1 );
			// A missing entry reads -1 and is skipped, so the loaded list can be shorter than the
			// saved count.
			if ( achiId == -1 )
				continue;

			m_achievementComplete.Add( achiId );
		}
	}

	//1. 해당업적 완료체크
	bool IsAlreadyComplete( int idx )
	{
		for ( int i = 0; i < m_achievementComplete.Count; i++ )
		{
			if ( idx == m_achievementComplete[i] )
				return true;
		}

		return false;
	}

	//2. 완료되었는지 체크
	bool IsComplete( CSVAchievementInfo csv )
	{
		switch ( (Const.AchievementType)csv.achiType )
		{
			case Const.AchievementType.PVPWinCount:
				if ( UserData.Inst.pvp.winCount >= csv.param )
					return true;
				break;
			case Const.AchievementType.PVPPlayCount:
				if ( UserData.Inst.pvp.playCount >= csv.param )
					return true;
				break;
			case Const.AchievementType.EloGrade:
				if ( (int)UserData.Inst.pvp.eloGrade >= csv.param )
					return true;
				break;
			case Const.AchievementType.SkillCount:
				if ( UserData.Inst.inven.skillData.Count >= csv.param )
					return true;
				break;
			case Const.AchievementType.Coin:
				if ( UserData.Inst.coin >= csv.param )
					return true;
				break;
			case Const.AchievementType.SkillMaxLevel:
				// For this type, param is a skill grade. The achievement is met when any owned
				// skill of that grade is at max level.
				Const.SkillGrade skillGrade = (Const.SkillGrade)csv.param;
				for ( int i = 0; i < UserData.Inst.inven.skillData.Count; i++ )
				{
					SkillData skillData = UserData.Inst.inven.skillData[i];
					//스킬 등급, 만렙도달 검사
					if ( skillData.grade == (int)skillGrade && skillData.isLevelMax )
					{
						return true;
					}
				}
				break;
		}

		// Achievement types without a case here are never complete.
		return false;
	}

	//3. 완료시 처리
	public void CheckAndUpdate( Const.AchievementType type )
	{
		List<CSVAchievementInfo> list = CSVManager.Inst.achiInfo;

		for ( int i = 0; i < list.Count; i++ )
		{
			if ( list[i].achiType == (int)type )
			{
				//해당업적 완료체크
				if ( IsAlreadyComplete( list[i].key ) )
					continue;

				if ( IsComplete( list[i] ) )
				{
					Debug.LogWarning( string.Format( "[UserAchievement] Achievement Complete!! {0}:{1}", list[i].key, type ) );

					//Tapjoy로 전송
					//Tapjoy 서버로 업적시스템 갱신에 따른 수정
					UserData.Inst.PlatformAchievement( list[i] );
				}
			}
		}
	}

	public void AddComplete( CSVAchievementInfo csv )
	{
		m_achievementComplete.Add( csv.key );
	}
}
