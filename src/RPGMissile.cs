/*
 * Flies a missile icon from one local position to another along a path bowed to one side, then
 * damages the target cell if a block is still there. Init loads the tail and hit effects on first
 * use and gives both tweens the same duration: one moves straight and one adds a sideways offset.
 * It then starts UpdateMissile, which waits out that duration before checking the cell. Each
 * frame, Update turns the icon to face the way the sum of both tween positions moved since the
 * previous frame. isPlaying is true from Init until the coroutine ends or the object is disabled.
 */
using System.Collections;
using UnityEngine;

public class RPGMissile : MonoBehaviour {
	private Vector3 m_iconLastPosition = new Vector3();
	private Vector2 m_posInBlockList = new Vector2();
	private BlockList m_blockList;

	public UISprite m_icon;
	private Transform m_iconTrans;

	private EffectParticle m_effectTail;
	private EffectParticle m_effectAttack;

	public GameObject m_parentEffect;

	public TweenPosition m_goTweenMove;
	public TweenPosition m_goTweenCurve;
	private Transform m_tweenMoveTrans;
	private Transform m_tweenMoveCurve;

	private const float m_iconFowardSpeed = 575f;

	private float m_param;

	private bool m_isPlaying;
	public bool isPlaying {
		get {
			return m_isPlaying;
		}
	}

	private void Awake() {
		m_iconTrans = m_icon.transform;
		m_tweenMoveTrans = m_goTweenMove.transform;
		m_tweenMoveCurve = m_goTweenCurve.transform;
	}

	private void OnDisable() {
		if (m_effectTail != null) {
			m_effectTail.Stop();
			m_effectTail.gameObject.SetActive(false);
		}

		m_isPlaying = false;
	}

	public void Init(BlockList blockList, Vector3 from, Vector3 to, Vector2 posInBlockList, float param) {
		m_blockList = blockList;
		if (m_effectTail == null) {
			Const.Inst.LoadEffect(Const.EffectType.SkillRPGMissileTail, m_parentEffect, m_blockList.effectDepth, out m_effectTail);
		}
		if (m_effectAttack == null) {
			Const.Inst.LoadEffect(Const.EffectType.BoxCannonAttack, m_parentEffect, m_blockList.effectDepth, out m_effectAttack);
		}
		m_param = param;
		m_posInBlockList = posInBlockList;
		transform.localPosition = from;
		// Seeds the previous point that Update measures movement from; it is read before the
		// tweens below are reset.
		m_iconLastPosition = m_tweenMoveTrans.localPosition + m_tweenMoveCurve.localPosition;

		m_icon.gameObject.SetActive(true);

		// 각도 계산
		Vector3 dir = to - from;
		Vector2 up = new Vector2(0, 1);
		// Vector2.Angle gives an unsigned 0–180° angle, so it is negated for rightward directions;
		// e.g. dir (1,1) gives 45°, turned to -45°, tilting the icon clockwise toward the right.
		float angle = Vector2.Angle(up, dir);
		if (dir.x > 0) {
			angle = -angle;
		}
		m_iconTrans.localRotation = Quaternion.identity;
		m_iconTrans.Rotate(new Vector3(0f, 0f, angle));
		m_effectTail.gameObject.SetActive(true);
		m_effectTail.Play();

		SoundManager.Inst.PlaySfx(Const.SoundType.SkillRpgFly);

		// Tween
		var dirVec = to - from;
		var upVec = new Vector2(0, 1);
		var dis = dirVec.magnitude;
		// Travel time is distance over 575 units per second, e.g. 1150 units take 2 s.
		var duration = dis / m_iconFowardSpeed;
		m_goTweenMove.from = from;
		m_goTweenMove.to = to;
		m_goTweenMove.duration = duration;
		m_goTweenMove.enabled = true;
		m_goTweenMove.ResetToBeginning();

		// The bow is a quarter of the distance, e.g. ±287.5 for 1150 units; Random.Range(0, 2)
		// returns 0 or 1, so each side is chosen half the time.
		var deltaX = dis / 4f;
		var random = Random.Range(0, 2);
		if (random == 0) {
			deltaX = -deltaX;
		}

		m_goTweenCurve.from = new Vector3(0f, 0f, 0f);
		m_goTweenCurve.to = new Vector3(deltaX, 0f, 0f);
		m_goTweenCurve.duration = duration;
		m_goTweenCurve.enabled = true;
		m_goTweenCurve.ResetToBeginning();

		StartCoroutine("UpdateMissile", duration);
	}

	private IEnumerator UpdateMissile(float duration) {
		m_isPlaying = true;
		yield return new WaitForSeconds(duration); // tween duration

		// Passing each coordinate as both bounds queries just the one cell; the float position is
		// truncated to ints.
		var blockList = m_blockList.GetBlockBoxEnableList((int)m_posInBlockList.x, (int)m_posInBlockList.x, (int)m_posInBlockList.y, (int)m_posInBlockList.y);
		if (blockList.Count > 0) {
			m_icon.gameObject.SetActive(false);
			m_effectTail.Stop();
			m_effectTail.gameObject.SetActive(false);
			m_effectAttack.gameObject.SetActive(true);
			m_effectAttack.Play();

			// m_param is truncated to an int and used as the discount percent for that cell.
			m_blockList.SetBlockDiscountPercent((int)m_posInBlockList.x, (int)m_posInBlockList.y, (int)m_param, false);

			SoundManager.Inst.PlaySfx(Const.SoundType.SkillRpgHit);
			// Keeps the object alive for a second so the hit effect can play before it is
			// deactivated.
			yield return new WaitForSeconds(1f);
		}
		// Reached on a miss as well, so an empty cell hides the missile with no hit effect or
		// sound.
		m_effectAttack.gameObject.SetActive(false);
		gameObject.SetActive(false);
		m_isPlaying = false;
	}

	private void Update() {
		// While paused, the icon keeps its heading and the previous point is not advanced.
		if (Time.timeScale <= 0) {
			return;
		}

		var lastPosition = m_iconLastPosition;
		var curPosition = m_tweenMoveTrans.localPosition + m_tweenMoveCurve.localPosition;
		var dir = curPosition - lastPosition;
		var up = new Vector2(0, 1);
		float angle = Vector2.Angle(up, dir);
		if (dir.x > 0) {
			angle = -angle;
		}
		m_iconTrans.localRotation = Quaternion.identity;
		m_iconTrans.Rotate(new Vector3(0f, 0f, angle));

		m_iconLastPosition = curPosition;
	}
}
