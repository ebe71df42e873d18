/*
 * Plays a character cut-in for one to three skills. Init destroys the previous cut-ins and ignores
 * counts outside that range. It activates the one tween controller matching the count and spawns
 * each skill's prefabGameCut under the parent slot with the same index. Every spawned GameSkillCut
 * is told whether it is the only skill, and a sound plays. isPlaying stays true until
 * OnCallbackTweenEnd clears it. Awake logs errors when the inspector arrays do not hold 3
 * controllers and 1, 2 and 3 parents.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillCharCut : MonoBehaviour {
	public TweenController[] m_goTweenSkillCut;
	public GameObject[] m_parent00;
	public GameObject[] m_parent01;
	public GameObject[] m_parent02;
	private List<GameSkillCut> m_skillCut = new List<GameSkillCut>();

	private bool m_isPlaying;
	public bool isPlaying {
		get {
			return m_isPlaying;
		}
	}

	private const int SkillCharCutMin = 1;
	private const int SkillCharCutMax = 3;

	private void Awake() {
		if (m_goTweenSkillCut.Length != SkillCharCutMax) {
			Debug.LogError(string.Format("[SkillCharCut] Error m_goTweenSkillCut.Length != SkillCharCutMax : {0}/{1}", m_goTweenSkillCut.Length, SkillCharCutMax));
		}
		if (m_parent00.Length != SkillCharCutMin) {
			Debug.LogError(string.Format("[SkillCharCut] Error m_parent00.Length != 1 : {0}/{1}", m_parent00.Length, SkillCharCutMin));
		}
		if (m_parent01.Length != 2) {
			Debug.LogError(string.Format("[SkillCharCut] Error m_parent01.Length != 2 : {0}/{1}", m_parent01.Length, 2));
		}
		if (m_parent02.Length != SkillCharCutMax) {
			Debug.LogError(string.Format("[SkillCharCut] Error m_parent02.Length != 3 : {0}/{1}", m_parent02.Length, SkillCharCutMax));
		}
	}

	public void Init(List<SkillData> skillData) {
		for (int i = 0; i < m_skillCut.Count; i++) {
			// DestroyImmediate removes old cut-ins at once, before new ones are added under the
			// same parents.
			NGUITools.DestroyImmediate(m_skillCut[i].gameObject);
		}
		m_skillCut.Clear();

		// An out-of-range count returns with the old cut-ins gone and isPlaying left unchanged.
		if (skillData.Count < SkillCharCutMin || skillData.Count > SkillCharCutMax) {
			return;
		}

		m_isPlaying = true;

		// Skills without a prefab add nothing, so m_skillCut can be shorter than skillData and its
		// indices need not match skill positions.
		switch (skillData.Count) {
			case SkillCharCutMin :
				m_goTweenSkillCut[0].gameObject.SetActive(true);
				m_goTweenSkillCut[1].gameObject.SetActive(false);
				m_goTweenSkillCut[2].gameObject.SetActive(false);

				{
					TweenController tween = m_goTweenSkillCut[0];
					GameObject[] parent = m_parent00;

					tween.PlayTweenOpenAnim();
					int i = 0;
					// i advances past every skill, so a skill with no prefab leaves its parent slot
					// empty.
					if (skillData[i].csv.prefabGameCut != null) {
						var go = NGUITools.AddChild(parent[i], skillData[i].csv.prefabGameCut);
						m_skillCut.Add(go.GetComponent<GameSkillCut>());
					}
					i++;
				}
				break;
			// Two skills go under m_parent01[0] and m_parent01[1].
			case 2 :
				m_goTweenSkillCut[0].gameObject.SetActive(false);
				m_goTweenSkillCut[1].gameObject.SetActive(true);
				m_goTweenSkillCut[2].gameObject.SetActive(false);

				{
					TweenController tween = m_goTweenSkillCut[1];
					GameObject[] parent = m_parent01;

					tween.PlayTweenOpenAnim();
					int i = 0;
					if (skillData[i].csv.prefabGameCut != null) {
						var go = NGUITools.AddChild(parent[i], skillData[i].csv.prefabGameCut);
						m_skillCut.Add(go.GetComponent<GameSkillCut>());
					}
					i++;
					if (skillData[i].csv.prefabGameCut != null) {
						var go = NGUITools.AddChild(parent[i], skillData[i].csv.prefabGameCut);
						m_skillCut.Add(go.GetComponent<GameSkillCut>());
					}
					i++;
				}
				break;
			// Three skills go under the three m_parent02 slots in order.
			case SkillCharCutMax :
				m_goTweenSkillCut[0].gameObject.SetActive(false);
				m_goTweenSkillCut[1].gameObject.SetActive(false);
				m_goTweenSkillCut[2].gameObject.SetActive(true);

				{
					TweenController tween = m_goTweenSkillCut[2];
					GameObject[] parent = m_parent02;

					tween.PlayTweenOpenAnim();
					int i = 0;
					if (skillData[i].csv.prefabGameCut != null) {
						var go = NGUITools.AddChild(parent[i], skillData[i].csv.prefabGameCut);
						m_skillCut.Add(go.GetComponent<GameSkillCut>());
					}
					i++;
					if (skillData[i].csv.prefabGameCut != null) {
						var go = NGUITools.AddChild(parent[i], skillData[i].csv.prefabGameCut);
						m_skillCut.Add(go.GetComponent<GameSkillCut>());
					}
					i++;
					if (skillData[i].csv.prefabGameCut != null) {
						var go = NGUITools.AddChild(parent[i], skillData[i].csv.prefabGameCut);
						m_skillCut.Add(go.GetComponent<GameSkillCut>());
					}
					i++;
				}
				break;
		}

		for (int i = 0; i < m_skillCut.Count; i++) {
			// true only when exactly one skill was given, e.g. three skills pass false to each
			// cut-in.
			m_skillCut[i].Init(skillData.Count == SkillCharCutMin);
		}

		SoundManager.Inst.PlaySfx(Const.SoundType.SkillcardCutscene);
	}

	public void OnCallbackTweenEnd() {
		m_isPlaying = false;
	}
}
