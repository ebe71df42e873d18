/*
 * Drives an attack-combo gauge UI. Callers pass combo counts, which become a target fill fraction
 * and a per-second rate, and LateUpdate moves the first bar's fill toward that target and copies
 * it onto every bar, tip and glow sprite. Init must run first to load the three effects, and it
 * ends by calling Reset. CombineComboGauge drains the bar to zero in a coroutine while a flag
 * reports that it is running. Sound indices are kept so that a replay or OnDisable can stop the
 * earlier sound.
 */
using UnityEngine;
using System.Collections;

public class GameComboGauge : MonoBehaviour 
{
	// 数値設定
	private const float ComboGaugeAddTime = 1f;								// 1COMBO増えるのにかかる時間
	/// <summary>
	/// Drain time scales with the current fill: a full bar takes this long and a half bar takes
	/// half of it.
	/// </summary>
	private const float ComboGaugeDiscountTimeMax = 1.5f;					// 全てのCOMBOを解放するのにかかる時間

	// UIプレハブ
	public UISprite[] m_goComboGauge;
	/// <summary>
	/// Tip sprites placed at the fill edge; TopGlow is indexed with the same index, so it must be
	/// at least as long as this array.
	/// </summary>
	public UISprite[] m_goComboGaugeTop;
	public UISprite[] m_goComboGaugeTopGlow;
	public GameObject m_goComboGaugeCenter;		// ゲージ中央にあるやつ
	public UISprite m_goComboGaugeIcon;			// ゲージの横にあるアイコン
	public TweenScale m_goTweenComboGaugeIconChange;	// アイコン画像切り替え時のTween
	public TweenController m_goTweenComboGauge;	// COMBOゲージのTween
	/// <summary>
	/// Target fill fraction from 0 to 1 that the per-frame update clamps to.
	/// </summary>
	private float m_comboGaugeFillTo = 0f;			// どこまで進めるか
	/// <summary>
	/// Fill change per second: positive while rising, negative while draining and zero when idle.
	/// </summary>
	private float m_comboGaugeDiff = 0f;				// 進める速度

	// Effectプレハブ
	public GameObject m_parentComboGaugeEffect;		// エフェクトのparent
	private EffectParticle m_effectComboGaugeCharge;
	private EffectParticle m_effectComboGaugeChange;
	private EffectParticle m_effectComboGaugeCombine;

	// COMBOゲージ数値
	private int m_comboGaugeCount = 0;				// 現在のCOMBOゲージ数値
	private int m_comboGaugeStep = -1;				// 現在のCOMBOゲージの状態

	// その他
	private bool m_isCombine = false;
	private int m_offenseGaugeUpSoundIdx = -1;
	private int m_offenseGaugeCombineSoundIdx = -1;




	//--------------------------------
	// 各影響力ゲッター
	//--------------------------------
	public int comboGaugeCount { get { return m_comboGaugeCount; } }
	/// <summary>
	/// True only while rising, because a drain uses a negative rate.
	/// </summary>
	public bool isPlayingFill { get { return m_comboGaugeDiff > 0f; } }




	/// <summary>
	/// Stops the held sounds and clears the combine flag, so no index or flag carries over to the
	/// next enable.
	/// </summary>
	void OnDisable()
	{
		m_isCombine = false;
		if (m_offenseGaugeUpSoundIdx != -1) 
		{
			SoundManager.Inst.StopSfx(m_offenseGaugeUpSoundIdx);
			m_offenseGaugeUpSoundIdx = -1;
		}
		if (m_offenseGaugeCombineSoundIdx != -1) 
		{
			SoundManager.Inst.StopSfx(m_offenseGaugeCombineSoundIdx);
			m_offenseGaugeCombineSoundIdx = -1;
		}
	}


	// Update is called once per frame
	void LateUpdate () 
	{
		// Running in LateUpdate applies a target set by any Update in the same frame.
		UpdateComboGauge();
	}




	//--------------------------------
	// 初期化処理
	//--------------------------------
	public void Init(GameSlot gameSlot)
	{
		// エフェクトのセットアップ
		if (m_effectComboGaugeCharge == null) 
		{
			// Each effect is loaded only when missing, so a repeated Init reuses the existing
			// effects.
			Const.Inst.LoadEffect(Const.EffectType.ComboGaugeCharge, m_parentComboGaugeEffect, gameSlot.effectDepthUI, out m_effectComboGaugeCharge);
		}
		if (m_effectComboGaugeChange == null) 
		{
			Const.Inst.LoadEffect(Const.EffectType.ComboGaugeChange, m_parentComboGaugeEffect, gameSlot.effectDepthUI, out m_effectComboGaugeChange);
		}
		if (m_effectComboGaugeCombine == null) 
		{
			Const.Inst.LoadEffect(Const.EffectType.ComboGaugeCombine, m_parentComboGaugeEffect, gameSlot.effectDepthUI, out m_effectComboGaugeCombine);
		}

		Reset();
	}

	public void Reset()
	{
		m_comboGaugeCount = 0;	// ゲージcomboの数値を0へ戻す
		m_comboGaugeFillTo = 0f;	// COMBOゲージの減算、加算メイン処理の減算することを示す
		m_comboGaugeDiff = 0f;
		// Setting -1 makes the next SetComboGaugeIcon apply its sprite for any step of 0 or more
		// instead of returning early.
		m_comboGaugeStep = -1;
		SetComboGaugeFill(0f);
		SetComboGaugeIcon(0);
		StopEffect();
	}

	// ComboのIconをセットする 変更があった時だけセットするよう対応
	// @comboGaugeCount : コンボ数
	private void SetComboGaugeIcon(int comboGaugeCount)
	{
		// Returns early on the cached step, so the sprite and MakePixelPerfect run only when the
		// step changes.
		int newStep = GameValue.GetComboGaugeStep(comboGaugeCount);
		if (m_comboGaugeStep == newStep)
			return;
			
		m_comboGaugeStep = newStep;
		
		// Steps 0 and 1 both show the first icon: step 3 uses index 2 and step 0 clamps to 0.
		int idx = newStep - 1;
		if (idx < 0) idx = 0;
		
		m_goComboGaugeIcon.spriteName = GameValue.ComboIconStep[idx];
		m_goComboGaugeIcon.MakePixelPerfect(); 
	}

	// ゲージ処理加算値の設定を行う
	// @from : 進める前の値
	// @to : 進める先の値
	// @duration : 進めるまでにかける時間
	private void SetComboGaugeDiff(float from, float to, float duration)
	{
		Debug.Log(string.Format("[debug] SetComboGaugeDiff {0:f2} -> {1:f2}, duration:{2:f2}", from, to, duration));
		
		// durationが0だった場合は0.1とする
		if (duration == 0f)
		{
			// A zero duration would divide by zero; 0.1 s makes the change almost instant.
			duration = 0.1f;
		}
		
		// Example: going from 0.2 to 0.5 over 1 s gives 0.3 per second, and LateUpdate adds rate ×
		// deltaTime until it clamps at 0.5.
		float diff = (to - from) / duration;
		m_comboGaugeDiff = diff;
		m_comboGaugeFillTo = to;
	}

	// COMBOゲージが増える時の処理
	// @comboGaugeCount : 合計COMBO数
	private void SetComboGaugeUp(int comboGaugeCount)
	{
		// An equal or lower count only logs an error, so the gauge never moves down here.
		if (m_comboGaugeCount < comboGaugeCount) 
		{
			// ゲージのゲシュ太の長さを取得
			float fromFillAmount = 0f;
			if (m_goComboGauge.Length > 0) 
			{
				// Starts from the displayed fill, so a rise begun mid-animation continues from
				// there. The target is the count capped at ComboGaugeMax divided by ComboGaugeMax:
				// a count of 4 against a maximum of 10 gives 0.4, and any count past the maximum
				// gives 1.
				fromFillAmount = m_goComboGauge[0].fillAmount;
			}
			
			// 増える目的の%を計算
			float toFillAmount = (float)Mathf.Min(GameValue.ComboGaugeMax, comboGaugeCount) / (float)GameValue.ComboGaugeMax;
			
			// ゲージ解放にかかる時間を算出
			float comboGaugeAddDuration = ComboGaugeAddTime;
			
			// バーの伸び加算値を設定する
			SetComboGaugeDiff(fromFillAmount, toFillAmount, comboGaugeAddDuration);
			
			// ゲージが増える演出用のエフェクトを出しておく
			m_effectComboGaugeCharge.gameObject.SetActive(true);
			m_effectComboGaugeCharge.Play();

			// Resetting first restarts the open animation on every rise.
			m_goTweenComboGauge.Reset();
			m_goTweenComboGauge.PlayTweenOpenAnim();

			// newGaugeStep is the step of the previous count and nowGaugeStep the step of the new
			// one. The change effect plays only when the step rises from a step above 0, so
			// leaving step 0 shows no change effect.
			int newGaugeStep = GameValue.GetComboGaugeStep(m_comboGaugeCount);
			int nowGaugeStep = GameValue.GetComboGaugeStep(comboGaugeCount);
			if (nowGaugeStep > newGaugeStep && newGaugeStep > 0) 
			{
				m_effectComboGaugeChange.gameObject.SetActive(true);
				m_effectComboGaugeChange.Play();
			}

			// 増えた時の見た目ComboCountを更新しておく
			m_comboGaugeCount = comboGaugeCount;
			SetComboGaugeIcon(m_comboGaugeCount);
			// Enabling and rewinding the icon tween replays its scale pop on each rise.
			m_goTweenComboGaugeIconChange.enabled = true;
			m_goTweenComboGaugeIconChange.ResetToBeginning();
			
			// Stopping any earlier rising sound first means only one is held and its index is
			// never lost.
			if (m_offenseGaugeUpSoundIdx != -1) 
			{
				SoundManager.Inst.StopSfx(m_offenseGaugeUpSoundIdx);
			}
			m_offenseGaugeUpSoundIdx = SoundManager.Inst.PlaySfx(Const.SoundType.OffenseGaugeAdd);
		}
		else
		{
			Debug.LogError(string.Format("[ComboGauge] SetComboGaugeUp error {0}->{1}", m_comboGaugeCount, comboGaugeCount));
		}
	}

	/// <summary>
	/// Glow alpha and scale run linearly from x at fill 0 to y at fill 1, so a fill of 0.5 gives
	/// alpha 0.5 and scale 2.
	/// </summary>
	static private Vector2 ComboGaugeTopGlowAlpha = new Vector2(0f,1f);					// COMBOゲージ先端のテカリのアルファ値
	static private Vector2 ComboGaugeTopGlowScale = new Vector2(1f, 3f);				// COMBOゲージ先端のテカリのスケール値

	// ゲージフィルの立ち上げ
	// @fill : フル立ち上がり値
	public void SetComboGaugeFill(float fill)
	{
		// Every bar gets the same fill, but tip and glow positions are recomputed per bar from
		// that bar's width, so the last bar's width decides where they end up.
		for(int i = 0; i < m_goComboGauge.Length; ++i)
		{
			m_goComboGauge[i].fillAmount = fill;
			
			if(fill == 0f)
			{
				for(int j = 0; j < m_goComboGaugeTop.Length; ++j)
				{
					m_goComboGaugeTop[j].gameObject.SetActive(false);
					m_goComboGaugeTopGlow[j].gameObject.SetActive(false);
				}
			}
			else
			{
				// The tip sits at -width × fill on x: a width of 200 and a fill of 0.25 put it at
				// -50.
				Vector3 pos = new Vector3(-m_goComboGauge[i].width * fill, 0f, 0f);
				
				float alpha = ComboGaugeTopGlowAlpha.x + (ComboGaugeTopGlowAlpha.y - ComboGaugeTopGlowAlpha.x) * fill;
				float scalef = ComboGaugeTopGlowScale.x + (ComboGaugeTopGlowScale.y - ComboGaugeTopGlowScale.x) * fill;
				Vector3 scale = new Vector3(scalef, scalef, 1f);
				
				for(int j = 0; j < m_goComboGaugeTop.Length; ++j)
				{
					// At a full bar the tip is hidden while the glow stays visible.
					if (fill == 1f) 
					{
						m_goComboGaugeTop[j].gameObject.SetActive(false);
					}
					else 
					{
						m_goComboGaugeTop[j].gameObject.SetActive(true);
					}

					m_goComboGaugeTop[j].transform.localPosition = pos;
					
					m_goComboGaugeTopGlow[j].gameObject.SetActive(true);
					m_goComboGaugeTopGlow[j].transform.localPosition = pos;
					m_goComboGaugeTopGlow[j].alpha = alpha;
					m_goComboGaugeTopGlow[j].transform.localScale = scale;
				}
			}
		}
	}

	// COMBOゲージのUpdate処理
	private void UpdateComboGauge()
	{
		// ゲシュ太立ち上げ処理
		if (m_goComboGauge.Length > 0) 
		{
			// 現在のゲシュ太値を取得しておく
			float fromValue = m_goComboGauge[0].fillAmount;
			
			// 現在のゲシュ太値を進める
			fromValue += m_comboGaugeDiff * Time.deltaTime;
			
			// 上限値チェック
			if (m_comboGaugeDiff > 0f && fromValue >= m_comboGaugeFillTo) 
			{
				// Clamping in the direction of travel prevents overshoot, and zeroing the rate
				// ends the animation and makes isPlayingFill false.
				fromValue = m_comboGaugeFillTo;
				m_comboGaugeDiff = 0f;
				
			}
			else if (m_comboGaugeDiff < 0f && fromValue <= m_comboGaugeFillTo) 
			{
				fromValue = m_comboGaugeFillTo;
				m_comboGaugeDiff = 0f;
			}
			
			// Applied every frame even when idle, so tips and glows always follow the first bar.
			SetComboGaugeFill(fromValue);
		}

		// ゲージ増加音の監視
		if (m_offenseGaugeUpSoundIdx != -1 && !SoundManager.Inst.IsPlayingSfx(m_offenseGaugeUpSoundIdx)) 
		{
			// Drops the index once the rising sound has finished, so OnDisable does not stop it.
			m_offenseGaugeUpSoundIdx = -1;
		}
	}

	// コンボ時のみ動くエフェクト停止
	private void StopEffect()
	{
		// The null checks let Reset run before any effect has been loaded.
		if (m_effectComboGaugeCharge != null) 
		{
			m_effectComboGaugeCharge.Stop();
			m_effectComboGaugeCharge.gameObject.SetActive(false);
		}
		
		if (m_effectComboGaugeChange != null) 
		{
			m_effectComboGaugeChange.Stop();
			m_effectComboGaugeChange.gameObject.SetActive(false);
		}
		
		if (m_effectComboGaugeCombine != null) 
		{
			m_effectComboGaugeCombine.Stop();
			m_effectComboGaugeCombine.gameObject.SetActive(false);
		}
	}




	//--------------------------------------
	// リアルタイムCOMBO数値をcomboに適応させる
	//--------------------------------------
	public void UpdateComboGaugeByCombo(GameSlotType.SlotType slotType, int combo)
	{
		// The combo becomes a gauge count through GameValue, and only an increase starts the
		// animated rise; a repeated or lower combo does nothing.
		int gaugeCount = GameValue.GetAttackedBlockCountByCombo(slotType, combo);
		if (gaugeCount > m_comboGaugeCount)
		{
			SetComboGaugeUp(gaugeCount);
		}
	}

	// パネル数が0になって、攻撃終了時にゲージを没収するのに使用するメイン処理
	public void CombineComboGauge()
	{
		// Starts the coroutine by name; callers poll IsPlayingCombineComboGauge to learn when the
		// drain has finished.
		StartCoroutine("CoCombineComboGauge");
	}

	public bool IsPlayingCombineComboGauge()
	{
		return m_isCombine;
	}

	private IEnumerator CoCombineComboGauge()
	{
		m_isCombine = true;

		// 没収演出用のエフェクトを出しておく
		m_effectComboGaugeCombine.gameObject.SetActive(true);
		m_effectComboGaugeCombine.Play();
		
		// Stops any earlier combine sound so that only one is held.
		if (m_offenseGaugeCombineSoundIdx != -1) 
		{
			SoundManager.Inst.StopSfx(m_offenseGaugeCombineSoundIdx);
			m_offenseGaugeCombineSoundIdx = -1;
		}
		m_offenseGaugeCombineSoundIdx = SoundManager.Inst.PlaySfx(Const.SoundType.OffenseGaugeCombine);
		
		{		
			// Comboゲージの現在値を取得しておく
			float fromFillAmount = 0f;
			if (m_goComboGauge.Length > 0) 
			{
				// Drain time is 1.5 s × fill: a fill of 0.6 takes 0.9 s at about -0.67 per second.
				// A fill of 0 gives duration 0, which becomes 0.1 s with rate 0, and the wait
				// below ends at once.
				fromFillAmount = m_goComboGauge[0].fillAmount;
			}
			
			// 目標値を算出
			float toFillAmount = 0f;
			
			// 目標値に到達するまでにかける時間を算出
			float addDiscountDuration = ComboGaugeDiscountTimeMax * (fromFillAmount - toFillAmount);
			
			// 加減算値をセット
			SetComboGaugeDiff(fromFillAmount, toFillAmount, addDiscountDuration);
			
			m_goTweenComboGauge.Reset();
			m_goTweenComboGauge.PlayTweenCloseAnim();
			
			// 目標値に到達するまで待機させる
			if(m_goComboGauge.Length > 0)
			{
				// Waits frame by frame for LateUpdate to bring the first bar to 0; with no bars
				// there is no wait.
				while (m_goComboGauge[0].fillAmount > 0f) 
				{
					yield return null;
				}
			}
		}
		
		SoundManager.Inst.StopSfx(m_offenseGaugeCombineSoundIdx);
		m_offenseGaugeCombineSoundIdx = -1;
		
		m_effectComboGaugeCombine.Stop();
		m_effectComboGaugeCombine.gameObject.SetActive(false);

		m_isCombine = false;
	}




	//--------------------------------------
	// ゲージの数値を非アニメーションで、そのままcomboに合わせて変更する
	//--------------------------------------
	public void UpdateComboGaugeFillByCombo(GameSlotType.SlotType slotType, int combo)
	{
		// Uses the same conversion as UpdateComboGaugeByCombo but leaves m_comboGaugeCount
		// unchanged, so a later UpdateComboGaugeByCombo still compares against the earlier count.
		int gaugeCount = GameValue.GetAttackedBlockCountByCombo(slotType, combo);

		// 見た目ComboCountを更新しておく
		SetComboGaugeIcon(gaugeCount);

		// ゲージのゲシュ太の長さを取得
		float fromFillAmount = 0f;
		if (m_goComboGauge.Length > 0) 
		{
			fromFillAmount = m_goComboGauge[0].fillAmount;
		}
		
		// 増える目的の%を計算
		float toFillAmount = (float)Mathf.Min(GameValue.ComboGaugeMax, gaugeCount) / (float)GameValue.ComboGaugeMax;
		
		// ゲージ解放にかかる時間を算出
		float comboGaugeAddDuration = ComboGaugeAddTime;
		
		// バーの伸び加算値を設定する
		SetComboGaugeDiff(fromFillAmount, toFillAmount, comboGaugeAddDuration);
		
		// 現在値更新
		SetComboGaugeFill(m_comboGaugeFillTo);

		// The bar was set to the target just above, so the next LateUpdate starts at the target,
		// clamps and zeroes the rate; the fill jumps at once while this tween still plays.
		m_goTweenComboGauge.Reset();
		m_goTweenComboGauge.PlayTweenOpenAnim();
	}
}
