/*
 * Shows one player slot's end-of-game shutter with either a rank number or a win/lose mark. Init
 * hides both effects, chooses the self or other effect, chooses a frame by team, and resets to
 * None. SetState swaps the shown content; for Rank, Win and Lose it also records the close time
 * and starts CoUpdateAni unless that coroutine is already running. CoUpdateAni hides the panels,
 * waits 0.3 s, opens the tween with a sound, and plays the chosen effect 0.25 s later. It clears
 * isPlaying once the open animation has had time to finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameCloseShutter : MonoBehaviour 
{
	public enum ShutterState
	{
		Invalid = -1,
		None,
		Empty,
		Rank,
		Win,
		Lose,
	}


	public GameObject m_goEmpty;

	public GameObject m_goRank;
	public UISprite m_goRankNum;

	public UISprite m_goWin;
	public UISprite m_goLose;

	public GameObject m_goFrameFFAorMyTeam;
	public GameObject m_goFrameTeamEnemy;

	public TweenController m_goTweenAni;

	/// <summary>
	/// The entries are string keys, resolved to localized sprite names only when a rank is
	/// displayed.
	/// </summary>
	string[] RankSpriteNameKey = new string[]
	{
		Const.StringKey(StringKey.BBTAN_RESULT_RANK1), Const.StringKey(StringKey.BBTAN_RESULT_RANK2), Const.StringKey(StringKey.BBTAN_RESULT_RANK3), Const.StringKey(StringKey.BBTAN_RESULT_RANK4),
	};

	ShutterState m_state = ShutterState.Invalid;
	public ShutterState state { get { return m_state; } }
	bool m_isPlaying = false;

	public bool isPlaying { get { return m_isPlaying; } }

	public EffectParticle m_goEffectMySelf;
	public EffectParticle m_goEffectOther;
	EffectParticle m_currEffect;

	float m_closeTime = 0.0f;
	public float closeTime { get { return m_closeTime; } }

	/// <summary>
	/// Clears the playing flag here, which CoUpdateAni otherwise clears only when it reaches its
	/// end.
	/// </summary>
	void OnDisable()
	{
		m_isPlaying = false;
		SetState(ShutterState.None);
	}

	public void Init(bool isMySelf, bool isFFAMyTeam)
	{
		
		m_goEffectMySelf.Stop();
		m_goEffectMySelf.gameObject.SetActive(false);
		m_goEffectOther.Stop();
		m_goEffectOther.gameObject.SetActive(false);

		m_currEffect = isMySelf ? m_goEffectMySelf : m_goEffectOther;


		m_goFrameFFAorMyTeam.SetActive(isFFAMyTeam == true);
		m_goFrameTeamEnemy.SetActive(isFFAMyTeam == false);
		m_isPlaying = false;
		SetState(ShutterState.None);
	}

	/// <summary>
	/// The rank or win/lose sprite is updated before the same-state check. A repeated Rank call
	/// with a new rank therefore still changes the number, but it does not restart the animation.
	/// </summary>
	public void SetState(ShutterState state, int rank = 0)
	{
		// 랭킹은 텍스트..
		if(state == ShutterState.Rank)			
		{
			SetRankNum(rank);
		}
		else if(state == ShutterState.Win || state == ShutterState.Lose)
		{
			SetWinLose(state == ShutterState.Win ? true : false);
		}

		if(m_state == state) return;
		m_state = state;

		// None and Empty reset closeTime to 0. The other three states stamp Time.time, and that
		// stamp is taken only when the state actually changes.
		switch(m_state) 
		{
		case ShutterState.None:
			m_goEmpty.SetActive(false);
			m_goRank.SetActive(false);

			m_closeTime = 0.0f;
			break;

		case ShutterState.Empty: 
			{
				m_goEmpty.SetActive(true);
				m_goRank.SetActive(false);

				m_closeTime = 0.0f;
				break;
			}

		case ShutterState.Rank:
		case ShutterState.Win: 
		case ShutterState.Lose:
			{
				m_closeTime = Time.time;

				// The coroutine is started by name and guarded by m_isPlaying, so switching from
				// Rank to Win during the animation does not run a second copy.
				if(m_isPlaying == false) StartCoroutine("CoUpdateAni");
				break;
			}
		}
	}

	void SetRankNum(int _rand) 
	{
		m_goRankNum.gameObject.SetActive(true);
		m_goWin.gameObject.SetActive(false);
		m_goLose.gameObject.SetActive(false);

		// Rank is 1-based: rank 1 reads key index 0. Values outside 1–4 leave the previous sprite
		// in place.
		int index = _rand - 1;

		if(index >= 0 && index <= RankSpriteNameKey.Length - 1)
		{
			m_goRankNum.spriteName = ExLocalization.Instance.GetString(RankSpriteNameKey[index]);
			m_goRankNum.MakePixelPerfect();
		}
	}
	void SetWinLose(bool _isWin) 
	{
		m_goRankNum.gameObject.SetActive(false);
		m_goWin.gameObject.SetActive(_isWin == true);
		m_goLose.gameObject.SetActive(!_isWin);
	}

	IEnumerator CoUpdateAni() 
	{
		m_isPlaying = true;
		m_goEmpty.SetActive(false);
		m_goRank.SetActive(false);

		if(m_currEffect != null)
		{
			m_currEffect.Stop();
			m_currEffect.gameObject.SetActive(false);
		}

		yield return new WaitForSeconds(0.3f);
		m_goRank.SetActive(true);
		m_goTweenAni.PlayTweenOpenAnim();

		SoundManager.Inst.PlaySfx(Const.SoundType.GameEndShutter);

		float aniTime = m_goTweenAni.GetPlayingTimeOpenAnim();

		yield return new WaitForSeconds(0.25f);

		if(m_currEffect != null)
		{
			m_currEffect.gameObject.SetActive(true);
			m_currEffect.Play();
		}

		// This waits out the rest of the open animation; 0.25 s of it has already passed. The
		// whole sequence therefore lasts about 0.3 s plus aniTime.
		yield return new WaitForSeconds(aniTime - 0.25f);

		m_isPlaying = false;
	}
}
