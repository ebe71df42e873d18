using UnityEngine;

/// <summary>
/// A shot ball. The rigidbody flies it; its BallCollider hands every contact to CollisionGameObject.
/// The bottom wall ends the ball (the first one sets the next shot position).
/// </summary>
public class Ball : MonoBehaviour
{
	// Contacts with walls in a row (no block between) after which a ball counts as stuck and is
	// shot off in a random direction.
	const int CollisionCountMax = 30;

	public UISprite m_goBallSprite;

	protected UserBall m_userBall;
	protected bool m_ignoreCollisionWallBottom;

	Transform m_trans;
	Rigidbody2D m_rigid;
	float m_speed = 1f;
	int m_collisionCnt;
	bool m_isIgnoreBlock;
	Vector2 m_shotForce;

	public float radius;
	public int power;
	public int ballIdx;
	public bool checkCollisionCount;
	public bool isPowerBoosterFirst;
	public bool isPreviewBall;
	public SkillData currSkillData;
	public Const.SkillType currSkillType = Const.SkillType.None;

	public Transform trans { get { return m_trans; } }
	public Rigidbody2D rigid { get { return m_rigid; } }
	public Vector2 shotForce { get { return m_shotForce; } }

	protected virtual void Awake()
	{
		m_trans = transform;
		m_rigid = GetComponent<Rigidbody2D>();
	}

	public void SetUserBall(UserBall userBall)
	{
		m_userBall = userBall;
	}

	/// <summary>
	/// A null csv (unknown ball id) keeps the previous speed and size.
	/// </summary>
	public virtual void Init(CSVBallInfo csv, int power, SkillData skillData, float speedScale, bool isShowBall)
	{
		if (csv != null)
		{
			m_speed = csv.speed * speedScale;
			radius = csv.size * 0.5f;
			m_goBallSprite.spriteName = csv.ballSpriteName;
		}
		this.power = power;
		currSkillData = skillData;
		currSkillType = (skillData != null) ? skillData.skillType : Const.SkillType.None;
		isPowerBoosterFirst = true;
		m_collisionCnt = 0;
		m_isIgnoreBlock = false;
		m_goBallSprite.gameObject.SetActive(isShowBall);
	}

	/// <summary>
	/// isMySelf: a ball of the player's own slot (stuck check). The bottom wall only counts after the
	/// ball has left the launch line (SetEnableCollisionWallBottom).
	/// </summary>
	public virtual void Shot(Vector2 force, int ballIdx, bool isMySelf)
	{
		this.ballIdx = ballIdx;
		checkCollisionCount = isMySelf;
		m_ignoreCollisionWallBottom = true;
		m_shotForce = force;
		m_rigid.velocity = force.normalized * m_speed;

		if (currSkillType == Const.SkillType.JumpBall)
		{
			m_userBall.CheckGuideBarJumpBallEnable(ballIdx);
		}
	}

	public void ShotRandomForce(int ballIdx, bool checkCollisionCount)
	{
		float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
		Shot(new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)), ballIdx, checkCollisionCount);
		m_ignoreCollisionWallBottom = false;
	}

	protected void Stop()
	{
		m_rigid.velocity = Vector2.zero;
	}

	public virtual void CollisionGameObject(Collision2D other)
	{
		string tag = other.gameObject.tag;
		if (tag == "WallBottom")
		{
			if (m_ignoreCollisionWallBottom) return;
			CollisionWallBottom();
		}
		else if (tag == "BlockBox")
		{
			if (!m_isIgnoreBlock) m_collisionCnt = 0;
		}
		else if (checkCollisionCount && ++m_collisionCnt > CollisionCountMax)
		{
			m_collisionCnt = 0;
			ShotRandomForce(ballIdx, checkCollisionCount);
		}
	}

	/// <summary>
	/// The ball leaves the board; the first one back gives its spot to the slot's next shot.
	/// </summary>
	public virtual void CollisionWallBottom()
	{
		m_userBall.OnSetNextBallShotPos(this);
		gameObject.SetActive(false);
	}

	public void CollideBlackhole()
	{
		m_collisionCnt = 0;
		m_isIgnoreBlock = false;
	}

	public void CollideIgnoreBlock()
	{
		m_isIgnoreBlock = true;
	}

	public void ResetCollideIgnoreBlock()
	{
		m_isIgnoreBlock = false;
	}

	public void ResetCollisionCnt()
	{
		m_collisionCnt = 0;
	}

	public void SetEnableCollisionWallBottom()
	{
		m_ignoreCollisionWallBottom = false;
	}

	/// <summary>
	/// A ball born inside the board has already passed the first Beyond gate.
	/// </summary>
	public void SetBeyond()
	{
		foreach (BallCollider ballCollider in GetComponentsInChildren<BallCollider>(true))
		{
			ballCollider.isHitBeyond = true;
		}
	}

	public void SetCollisionEnable(bool enable)
	{
		foreach (Collider2D collider in GetComponentsInChildren<Collider2D>(true))
		{
			collider.enabled = enable;
		}
	}
}
