/*
 * Runs the UFO skill as a timed coroutine. Init keeps the valid target columns, hides the effects
 * and builds one beam per column on first use. PlayUFO then flies in, flashes and fires beams on
 * those columns, and applies the percentage to nine rows of each column. It flies out before
 * deactivating itself. isPlaying is true during the sequence and is cleared on disable, since
 * disabling the object also stops the coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UFO : MonoBehaviour {
	BlockList m_blockList;
	bool m_isPlaying = false;
	public bool isPlaying {
		get { return m_isPlaying; }
	}
	public Animator m_goAni;
	public GameObject m_parent;
	public GameObject m_prefabUFOBeam;
	public UIGrid m_grid;

	void Awake() {
		// Init and PlayUFO index this array by column, so it needs one entry per column.
		if (m_ufoBeamCreate.Length != GameValue.BBTAN_BLOCK_COUNT_X) {
			Debug.LogError(string.Format("[UFO] Error m_ufoBeamCreate.Length != GameValue.BBTAN_BLOCK_COUNT_X!! {0}/{1}", m_ufoBeamCreate.Length, GameValue.BBTAN_BLOCK_COUNT_X));
		}
	}

	void OnDisable() {
		m_isPlaying = false;
	}

	List<UFOBeam> m_ufoBeam = new List<UFOBeam>();
	public EffectParticle[] m_ufoBeamCreate;

	List<int> m_attackLineX = new List<int>();
	int m_percent;

	public void Init(BlockList blockList, Vector3 to, List<int> attackLineX, int percent) {
		m_blockList = blockList;
		m_attackLineX.Clear();

		// Out-of-range columns are logged and dropped; duplicates are kept, so a repeated column
		// is processed twice.
		for (int i = 0; i < attackLineX.Count; i++) {
			int x = attackLineX[i];
			if (x < 0 || x >= GameValue.BBTAN_BLOCK_COUNT_X) {
				Debug.LogError("[UFO] Error attackLineX x:" + x);
				continue;
			}
			m_attackLineX.Add(attackLineX[i]);
		}
		m_percent = percent;

		// 이펙트 비활성화
		for (int i = 0; i < GameValue.BBTAN_BLOCK_COUNT_X; ++i) {
			m_ufoBeamCreate[i].gameObject.SetActive(false);
		}

		// Beams are created only on the first call and reused afterwards; the grid lays them out
		// one per column.
		if (m_ufoBeam.Count == 0) {
			for (int i = 0; i < GameValue.BBTAN_BLOCK_COUNT_X; ++i) {
				// 프리팹은 비활성화 상태이므로 바뀌지는 않는다. 
				GameObject go = NGUITools.AddChild(m_parent, m_prefabUFOBeam);
				UFOBeam ufoBeam = go.GetComponent<UFOBeam>();
				m_ufoBeam.Add(ufoBeam);
			}
			m_grid.Reposition();
		}

		for (int i = 0; i < GameValue.BBTAN_BLOCK_COUNT_X; ++i) {
			m_ufoBeam[i].gameObject.SetActive(false);
		}

		StartCoroutine("PlayUFO");
	}

	IEnumerator PlayUFO() {
		m_isPlaying = true;
		// UFO가 들어온다( UI표기 포함 몇 초 )
		m_goAni.Play("Ani_ingame_skill_ufo_in", -1, 0);
		// The whole sequence waits 1.22 + 0.3 + 0.2 + 0.3 + 2.5 + 1.7 = 6.22 seconds before
		// isPlaying turns false.
		yield return new WaitForSeconds(1.22f);

		for (int j = 0; j < m_attackLineX.Count; j++) {
			int i = m_attackLineX[j];
			// 이펙트를 재생시키고
			m_ufoBeamCreate[i].gameObject.SetActive(true);
			m_ufoBeamCreate[i].Play();
		}
		yield return new WaitForSeconds(0.3f);

		for (int j = 0; j < m_attackLineX.Count; j++) {
			int i = m_attackLineX[j];
			m_ufoBeam[i].gameObject.SetActive(true);
			m_ufoBeam[i].Init();
		}
		SoundManager.Inst.PlaySfx(Const.SoundType.SkillUfo);
		yield return new WaitForSeconds(0.2f);

		// 이펙트를 비활성화
		for (int i = 0; i < GameValue.BBTAN_BLOCK_COUNT_X; ++i) {
			m_ufoBeamCreate[i].gameObject.SetActive(false);
		}

		yield return new WaitForSeconds(0.3f);

		// 체력이 줄어든 상태로 대기
		for (int j = 0; j < m_attackLineX.Count; j++) {
			int i = m_attackLineX[j];
			// Each of the nine rows 0 to 8 of an attacked column gets the same percent.
			for (int k = 0; k < 9; k++) {
				m_blockList.SetBlockDiscountPercent(i, k, m_percent, false);
			}
		}
		yield return new WaitForSeconds(2.5f);

		// 2.5초가 지났으면 UFO가 나간다( UI표기 포함 몇 초 )
		m_goAni.Play("Ani_ingame_skill_ufo_out", -1, 0);
		yield return new WaitForSeconds(1.7f);
		m_isPlaying = false;
		gameObject.SetActive(false);
	}
}
