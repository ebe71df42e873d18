/*
 * Sweeps a wave up one column of the block board and damages up to a set number of blocks from the
 * bottom up. Init stores the board, the column, the hit count and the percent for the final hit.
 * ShowWave runs UpdateWave, which tweens the content 1098 units up over 1.5 s and maps its height
 * to a row each frame. It hits each enabled block in the rows passed since the previous frame.
 * Once the count is reached, the tween stops with the wave at the last hit row, the wave fades
 * over 0.7 s, and isPlaying clears 0.5 s after that. OnEnable resets the visuals on each
 * activation.
 */
using System.Collections;
using UnityEngine;

public class SkillWave : MonoBehaviour {
	private BlockList m_blockList;
	public GameObject m_goContent;
	public UISprite m_goMainSprite;
	public TweenController m_goTween;
	public EffectParticle m_goEffect;
	public TweenPosition m_goTweenMove;
	public TweenAlpha m_goTweenDestroy;

	private bool m_isPlaying;
	public bool isPlaying {
		get {
			return m_isPlaying;
		}
	}

	private int m_attackCount;
	private int m_lastPercent;
	private int m_x;

	private void OnEnable() {
		m_goContent.SetActive(false);
		m_goEffect.Stop();
		m_goTweenMove.enabled = false;
		m_goTweenDestroy.enabled = false;
		m_goMainSprite.alpha = 1f;
	}

	public void Init(BlockList blockList, int x, int attackCount, int lastPercent) {
		m_blockList = blockList;
		m_x = x;
		m_attackCount = attackCount;
		m_lastPercent = lastPercent;
	}

	public void ShowWave() {
		StartCoroutine("UpdateWave");
	}

	private IEnumerator UpdateWave() {
		m_isPlaying = true;
		m_goContent.SetActive(true);
		m_goTween.PlayTweenOpenAnim();
		m_goEffect.gameObject.SetActive(true);
		m_goEffect.Play();

		SoundManager.Inst.PlaySfx(Const.SoundType.SkillWaveStart);

		// 블럭보드 밑에서 위로 올라간다 
		float durationMove = 1.5f;
		float height = 1098f;

		m_goTweenMove.from = Vector3.zero;
		m_goTweenMove.to = new Vector3(0f, height, 0f);
		m_goTweenMove.duration = durationMove;
		m_goTweenMove.enabled = true;
		m_goTweenMove.ResetToBeginning();

		// Waits one frame before reading the tween's position.
		yield return null;
		float durationPerBlock = durationMove / 9;

		int attackCount = 0;
		var myTrans = m_goTweenMove.transform;
		// Starting above any row makes the first frame scan from row 9, where the wave begins.
		int lastY = 10;
		while (m_goTweenMove.enabled) {
			// Row from height left: 1098 is 9 rows of 122, e.g. y 300 gives 798 / 122 = 6 in
			// integer division, and the top clamps to 0.
			int currY = Mathf.Max(0, (int)(height - myTrans.localPosition.y) / 122);
			if (lastY != currY) {
				// Walks down through every row passed since the previous frame, so a fast frame
				// skips no cell.
				for (int y = lastY - 1; y >= currY; y--) {
					var blockList = m_blockList.GetBlockBoxEnableList(m_x, m_x, y, y);
					if (blockList.Count > 0) {
						const int PercentFull = 100;
						int percent = PercentFull;
						// Only the final allowed hit uses m_lastPercent, e.g. with a count of 3
						// the first two hits deal 100 and the third deals m_lastPercent.
						if (attackCount == m_attackCount - 1) {
							percent = m_lastPercent;
						}

						m_blockList.SetBlockDiscountPercent(m_x, y, percent, false);
						m_blockList.gameSlot.ShowSkillWaveAttackEffect(m_x, y);

						attackCount++;
						if (attackCount >= m_attackCount) {
							m_goTweenMove.enabled = false;
							// Snaps to (8 - y) rows of 122, e.g. the hit at row 5 parks the wave
							// at 366.
							m_goTweenMove.transform.localPosition = new Vector3(0f, (9 - y - 1) * 122f, 0f);
							// This leaves only the row loop; the check below ends the sweep.
							break;
						}
					}
				}

				lastY = currY;

				// currY 0 means the wave reached the top row.
				if (attackCount >= m_attackCount || currY == 0) {
					break;
				}
			}

			yield return null;
		}

		m_goEffect.Stop();
		m_goEffect.gameObject.SetActive(false);

		float durationDestroy = 0.7f;
		m_goTweenDestroy.duration = durationDestroy;
		m_goTweenDestroy.enabled = true;
		m_goTweenDestroy.ResetToBeginning();

		// Waits 1.2 s so the fade finishes before the content is hidden.
		yield return new WaitForSeconds(durationDestroy + 0.5f);

		m_goContent.SetActive(false);
		m_isPlaying = false;
	}

}
