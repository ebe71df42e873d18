/*
 * Holds per-device player options and flags: the last PvP mode, the rating prompt state, tutorial
 * progress, pending new-skill markers, sound switches, terms consent, a beginner phase,
 * special-block tooltip counters and a notice queue. Load and Save move most of these through
 * SecurityPlayerPrefs. The public tutorial flags, the popup flags and the notices live only in
 * memory. Load also sizes the tooltip counter list, so it must run before any tooltip method.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//-------------------------------------------
//	로컬에 저장하는 부가정보
//-------------------------------------------
public class UserStuff
{
	//--------------------------
	int			m_lastPVPMode			= 0;
	public int	lastPVPMode				{ get{return m_lastPVPMode;} set {m_lastPVPMode = value;} }
	
	//--------------------------
	bool		m_showRatingIgnore	= false;
	public bool showRatingIgnore	{ get {return m_showRatingIgnore;} set { m_showRatingIgnore = value; } }
	int			m_showRatingTime	= 0;
	public int	showRatingTime		{ get {return m_showRatingTime;} set { m_showRatingTime = value; } }
	
	//--------------------------
	int			m_showTutorialInput	= 0;
	public int	showTutorialInput	{ get {return m_showTutorialInput;} set { m_showTutorialInput = value; } }
	
	//--------------------------
	bool		m_showFFAStartGuide	= false;
	public bool	showFFAStartGuide	{ get {return m_showFFAStartGuide;} set { m_showFFAStartGuide = value; } }
	
	//--------------------------
	public	bool		tutorialGamePlay		= false;
	public	bool		tutorialGameBlock		= false;
	public	bool		tutorialGameSkill		= false;
	public	bool		tutorialGameCombo		= false;
	public	bool		tutorialGameComboAttack	= false;
	public	float		tutorialGameSkillTime	= 0.0f;

	//--------------------------
	List<int>	m_newSkillId		= new List<int>();	// 새로운 스킬 표시 관련
	/// <summary>
	/// True while at least one skill id is still waiting to be shown as new.
	/// </summary>
	public bool	isNewSkill			{get {return (m_newSkillId.Count > 0) ? true : false;} }
	
	//--------------------------
	int			m_actionLogTime		= 0;				// 유저 행동로그 기록시간
	public int	actionLogTime		{get {return m_actionLogTime;} set {m_actionLogTime = value;} }
	
	//--------------------------
	int         m_ignorePackageToday = 0;
	public int  ignorePackageToday   { get{ return m_ignorePackageToday;} set { m_ignorePackageToday = value; } }
	
	//-------------------------------------------------------------------------------------
	public	bool		showAttendPopup =	false;				// 출석 팝업을 보여 줄건지 여부
	public	bool		showQuestPopup =	false;				// 퀘스트 팝업을 보여 줄건지 여부
	public	bool		showPackage =		false;				// 구매 패키지 표시 여부
	
	//-------------------------------------------------------------------------------------
	// 초보유저 관련
	const int							BeginnerCount			= 3;						// 연속 몇회를 진행 시킬것인지.
	const int							BeginnerStartIdx		= 2;						// 전체 AI 리스트 중 몇 번째 AI 부터 할것인지, 0부터 시작.
	
	bool								m_beginnerUser			= false;
	public bool							beginnerUser			{ get { return m_beginnerUser;}}	
	int									m_beginnerUserPlayCount = 0;
	public int							beginnerUserPlayCount	{ get { return m_beginnerUserPlayCount;}}	
	int									m_beginnerUserTargetAILevel = 0;
	public int							beginnerUserTargetAILevel { get { return m_beginnerUserTargetAILevel;}}
	
	//-------------------------------------------------------------------------------------
	bool		m_bgmOn = false;
	public bool	bgmOn	{ get { return m_bgmOn; } set { m_bgmOn = value; } }
	
	bool		m_sfxOn = false;
	public bool	sfxOn	{ get { return m_sfxOn; } set { m_sfxOn = value; } }
	
	//-------------------------------------------------------------------------------------
	bool		m_termsGame = false;
	public bool	termsGame { get { return m_termsGame; } set { m_termsGame = value; } }
	
	bool		m_termsUser = false;
	public bool	termsUser { get { return m_termsUser; } set { m_termsUser = value; } }
	
	//-------------------------------------------------------------------------------------
	public void	Load()
	{
		// Missing keys fall back to these defaults: PvP mode 1, tutorial input 3, BGM and SFX on,
		// everything else 0 or false.
		m_lastPVPMode		= SecurityPlayerPrefs.GetInt( "StuffLastPVPMode", 1);
		m_showRatingIgnore	= (SecurityPlayerPrefs.GetInt( "StuffRatingIgnore",0) == 1 ) ? true : false;
		m_showRatingTime	= SecurityPlayerPrefs.GetInt( "StuffRatingTime", 0);
		m_showTutorialInput	= SecurityPlayerPrefs.GetInt( "StuffTutorialInput", 3);
		m_showFFAStartGuide	= (SecurityPlayerPrefs.GetInt( "StuffFFAStartGuide",0) == 1) ? true : false;
		
		m_newSkillId.Clear();
		int count = SecurityPlayerPrefs.GetInt("StuffNewSkillCount", 0);
		for( int i=0; i<count; ++i)
		{
			int skillId = SecurityPlayerPrefs.GetInt( string.Format("StuffNewSkillId_{0:00}",i), 0);
			// A zero id is treated as empty and skipped.
			if( skillId != 0) m_newSkillId.Add(skillId);
		}
		
		m_actionLogTime		= SecurityPlayerPrefs.GetInt("StuffActionLogTime", 0);
		
		m_bgmOn				= (SecurityPlayerPrefs.GetInt( "StuffBgmOn", 1) == 1) ? true : false;
		m_sfxOn				= (SecurityPlayerPrefs.GetInt( "StuffSfxOn", 1) == 1) ? true : false;
		// The loaded sound switches are applied to SoundManager right away.
		SoundManager.Inst.SetEnableBgm(m_bgmOn);
		SoundManager.Inst.SetEnableSfx(m_sfxOn);
		
		m_termsGame			= (SecurityPlayerPrefs.GetInt( "StuffTermsGame", 0) == 1) ? true : false;
		m_termsUser			= (SecurityPlayerPrefs.GetInt( "StuffTermsUser", 0) == 1) ? true : false;
		
		m_ignorePackageToday = SecurityPlayerPrefs.GetInt("StuffIgnorePackageToday", 0);
		
		m_beginnerUser							= (SecurityPlayerPrefs.GetInt( "StuffBeginnerUser", 0) == 1) ? true : false;
		m_beginnerUserPlayCount					= SecurityPlayerPrefs.GetInt( "StuffBeginnerUserPlayCount", 0);		
		m_beginnerUserTargetAILevel				= SecurityPlayerPrefs.GetInt( "StuffBeginnerUserTargetAILevel", 0);

		// Fills the list with 37 zero counters only when it is empty, so repeated Loads do not
		// grow it. Each counter is then read from storage.
		InitSpecialBlockTooltip();
		
		for (int i = 0; i<m_isSpecialBlockTooltipUsed.Count; ++i)
		{
			m_isSpecialBlockTooltipUsed[i] = SecurityPlayerPrefs.GetInt( string.Format("StuffSpecialBlockTooltip_{0:00}",i), 0);
		}
	}
	
	//-------------------------------------------------------------------------------------
	public	void	Save()
	{
		SecurityPlayerPrefs.SetInt("StuffLastPVPMode", m_lastPVPMode);
		SecurityPlayerPrefs.SetInt("StuffRatingIgnore", (m_showRatingIgnore == true) ? 1 : 0);
		SecurityPlayerPrefs.SetInt("StuffRatingTime", m_showRatingTime);
		SecurityPlayerPrefs.SetInt("StuffTutorialInput", m_showTutorialInput);
		SecurityPlayerPrefs.SetInt("StuffFFAStartGuide", (m_showFFAStartGuide == true) ? 1 : 0);
		
		SecurityPlayerPrefs.SetInt("StuffNewSkillCount", m_newSkillId.Count);
		for(int i =0; i<m_newSkillId.Count; ++i)
		{
			// This builds the same key as Load's {0:00} format: index 3 gives
			// "StuffNewSkillId_03".
			SecurityPlayerPrefs.SetInt("StuffNewSkillId_" + i.ToString("00"), m_newSkillId[i]);
		}
		
		SecurityPlayerPrefs.SetInt("StuffActionLogTime", m_actionLogTime);
		
		SecurityPlayerPrefs.SetInt("StuffBgmOn", (m_bgmOn == true) ? 1 : 0);
		SecurityPlayerPrefs.SetInt("StuffSfxOn", (m_sfxOn == true) ? 1 : 0);
		
		SecurityPlayerPrefs.SetInt("StuffTermsGame", (m_termsGame == true) ? 1 : 0);
		SecurityPlayerPrefs.SetInt("StuffTermsUser", (m_termsUser == true) ? 1 : 0);
		
		SecurityPlayerPrefs.SetInt("StuffIgnorePackageToday", m_ignorePackageToday);
		
		SecurityPlayerPrefs.SetInt("StuffBeginnerUser", (m_beginnerUser == true) ? 1: 0);
		SecurityPlayerPrefs.SetInt("StuffBeginnerUserPlayCount", m_beginnerUserPlayCount);
		SecurityPlayerPrefs.SetInt("StuffBeginnerUserTargetAILevel", m_beginnerUserTargetAILevel);
		
		// If Load never ran, the list is empty and no tooltip keys are written.
		for (int i = 0; i<m_isSpecialBlockTooltipUsed.Count; ++i)
		{
			SecurityPlayerPrefs.SetInt("StuffSpecialBlockTooltip_" + i.ToString("00"), m_isSpecialBlockTooltipUsed[i]);
		}		
	}
	
	//-------------------------------------------------------------------------------------
	public void	Reset()
	{
		// Reset restores the same defaults Load uses, but leaves the sound switches, terms and
		// tooltip counters as they are and writes nothing to storage.
		m_lastPVPMode = 1;
		m_showRatingIgnore    = false;
		m_showRatingTime      = 0;
		m_showTutorialInput   = 3;
		m_showFFAStartGuide   = false;
		m_newSkillId.Clear();
		m_actionLogTime       = 0;
		m_ignorePackageToday  = 0;
		
		m_noticeList.Clear();
		
		ResetTutorialPlay01();
		showPackage  = false;
		showAttendPopup = false;
		showQuestPopup = false;
		
		m_beginnerUser			= false;
		m_beginnerUserPlayCount = 0;
		m_beginnerUserTargetAILevel = 0;
	}
	
	//-------------------------------------------------------------------------------------
	public void ResetTutorialPlay01()
	{
		tutorialGamePlay		= false;
		tutorialGameBlock		= false;
		tutorialGameSkill		= false;
		tutorialGameCombo		= false;
		tutorialGameComboAttack	= false;
		tutorialGameSkillTime	= 0.0f;		
	}
	
	//-------------------------------------------------------------------------------------
	// 스패셜 블럭 툴팁 
	//-------------------------------------------------------------------------------------
	private List<int> m_isSpecialBlockTooltipUsed = new List<int>();
	
	private void InitSpecialBlockTooltip()
	{
		// This guard keeps the list at 37 entries across repeated calls.
		if (m_isSpecialBlockTooltipUsed.Count > 0)
		{
			return;
		}
		
		for (int i = 0; i < 37; ++i)
		{
			m_isSpecialBlockTooltipUsed.Add(0);
		}		
	}
	
	public void ResetSpecialBlockTooltip()
	{
		for (int i = 0; i < m_isSpecialBlockTooltipUsed.Count; ++i)
		{
			m_isSpecialBlockTooltipUsed[i] = 0;	
		}
		
		Save();
	}

	public void SetSpecialBlockTooltipUsed(int blockIndex)
	{
		// blockIndex must be in 0–36 and Load must already have filled the list. The counter is
		// clamped to the system limit: with a limit of 3, a counter at 3 goes to 4 and is set back
		// to 3. Every call saves all of UserStuff.
		m_isSpecialBlockTooltipUsed[blockIndex]++;
		
		if (m_isSpecialBlockTooltipUsed[blockIndex] > (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.SpecialBlockTooltipCount))
		{
			m_isSpecialBlockTooltipUsed[blockIndex] = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.SpecialBlockTooltipCount);
		}
		
		Save();
	}	

	public bool GetSpecialBlockTooltipUsed(int blockIndex)
	{
		// Returns true once the counter has reached the limit.
		if (m_isSpecialBlockTooltipUsed[blockIndex] < (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.SpecialBlockTooltipCount))
		{
			return false;
		}
		
		return true;
	}

	//-------------------------------------------------------------------------------------
	// 공지사항
	//-------------------------------------------------------------------------------------	
	List<string>	m_noticeList = new List<string>();
	public	List<string>	noticeList		{ get { return m_noticeList; } }
	
	public	void	InitNotice()
	{
		m_noticeList.Clear();
	}
	public	void	AddNotice( string text)
	{
		m_noticeList.Add(text);
	}
	public	string	PopNotice()
	{
		// Notices are served first-in, first-out. When the queue is empty, string.Empty is
		// returned.
		string	text = string.Empty;
		
		if( m_noticeList.Count > 0)
		{
			text = m_noticeList[0];
			m_noticeList.RemoveAt(0);
		}
		
		return text;
	}
	
	// 새로운 스킬 체크
	public bool IsNewSkill(int skillId)
	{
		for(int i=0; i<m_newSkillId.Count;++i)
		{
			if( m_newSkillId[i] == skillId)
			{
				return true;
			}
		}
		return false;
	}
	
	// 새로운 스킬 추가
	public void AddNewSkill(int skillId)
	{
		// Duplicate ids are ignored, so each id appears at most once.
		if( IsNewSkill(skillId) == true) return;
		m_newSkillId.Add(skillId);
	}
	
	// 새로운 스킬 표시 완료
	public void	SetNewSkillEnd(int skillId)
	{
		for(int i=0; i<m_newSkillId.Count;++i)
		{
			if(m_newSkillId[i] == skillId)
			{
				// Only the first match is removed, which is enough because AddNewSkill never
				// stores duplicates.
				m_newSkillId.RemoveAt(i);
				break;
			}
		}
	}
	
	//-------------------------------------------------------------------------------------
	//	초보 유저에 대한 처리
	// 	초보유저에 대한 정보를 설정한다 ( 초보유저  + AI Level 97로 설정)
	//-------------------------------------------------------------------------------------
	public void SetBeginner(bool isBeginner)
	{
		m_beginnerUser = isBeginner;
		m_beginnerUserPlayCount = 0;
		// The target level becomes 97 and the count resets whatever isBeginner is, so this also
		// resets the state when the phase ends.
		m_beginnerUserTargetAILevel = 97;
		
		Debug.LogWarning(string.Format("[debug] SetBeginner {0}, {1}, {2}", m_beginnerUser, m_beginnerUserPlayCount, m_beginnerUserTargetAILevel));
	}
	
	public void UpdateBeginnerPlayResult(bool isWin)
	{
		if(m_beginnerUser == false)
		{
			return;
		}
		
		// 초보유저 카운팅
		m_beginnerUserPlayCount++;

		// 및 Level 조정.
		if (isWin == true)
		{
			// A win raises the level by one, capped at 99, and a loss lowers it by one, floored at
			// 95. From 97, two wins give 99, and a third win stays at 99.
			m_beginnerUserTargetAILevel = Mathf.Min (m_beginnerUserTargetAILevel + 1, 99);
		}
		else
		{
			m_beginnerUserTargetAILevel = Mathf.Max (m_beginnerUserTargetAILevel - 1, 95);			
		}
		
		Debug.LogWarning(string.Format("[debug] SetBeginner {0}, {1}, {2}", m_beginnerUser, m_beginnerUserPlayCount, m_beginnerUserTargetAILevel));
			
		// After BeginnerCount (3) games, SetBeginner(false) ends the phase and resets the count to
		// 0 and the level to 97. These changes stay in memory until Save runs.
		if (m_beginnerUserPlayCount >= BeginnerCount)
		{
			SetBeginner(false);
		}
	}
}
