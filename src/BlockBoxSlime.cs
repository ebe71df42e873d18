using UnityEngine;
using System.Collections.Generic;
using System.Collections;

// 슬라임 상자
public class BlockBoxSlime : BlockBoxFish
{
    /* 기능
     * - 깨지기전까지 상자에 붙어서 같이 움직이다가 깨질 때 랜덤한 위치로 이동하고 그 뒤 BoxFish 기능함
     * - UP/DOWN 모션 처리
     * - 몸체 크기, 입구크기 조절
     */

    public GameObject m_goHideDestroyBefore;	// 이동하기전 강제 Hide할 GameObject
    public GameObject m_goHideMoving;			// 이동하는 동안 강제 Hide할 GameObject
	public TweenPosition m_goTweenMove;			// 상자가 이동할 때 재생되는 tween 
	public TweenPosition m_goTweenUpDown;		// 슬라임이 이동할 때 위아래로 땅 튕기는 tween

    public int MoveBlockYMin;					// 슬라임이 이동할 수 있는 블럭 범위
    public int MoveBlockYMax;

    public CircleCollider2D m_goColliderCircle; // 남은 내구도에 따라 반지름이 달라지는 원형 콜라이더
    public float[]          m_colliderRadius;


    public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
    {
        base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

        m_goTweenMove.enabled = false;
    }

    protected override void UpdateIcon()
    {
        base.UpdateIcon();

        // Picks the last icon step whose threshold still covers the durability, so m_iconStepMax
        // must be in falling order; if none match, step 0 is used.
        int indexStep = 0;
        for (int i = 0; i < m_goIconList.Length; ++i)
        {
            if (m_duration <= m_iconStepMax[i])
            {
                indexStep = i;
            }
            else
            {
                break;
            }
        }

        // m_colliderRadius must be at least as long as m_goIconList.
        m_goColliderCircle.radius = m_colliderRadius[indexStep];
    }

    public override void SetStatusDurationZero()
    {
        base.SetStatusDurationZero();

        m_goHideDestroyBefore.SetActive(true);
        m_goHideMoving.SetActive(false);
    }

    protected override void StartDestroyAction()
    {
        StartCoroutine("MoveAndAddBallAndDestroy");
    }

    IEnumerator<YieldInstruction> MoveAndAddBallAndDestroy()
    {
        m_goHideDestroyBefore.SetActive(false);
        m_goHideMoving.SetActive(true);

        // A ping-pong tween takes twice its duration for one full bounce.
        float durationUpDown = m_goTweenUpDown.style == UITweener.Style.PingPong ? m_goTweenUpDown.duration * 2.0f : m_goTweenUpDown.duration;

        List<Vector2> posList = m_blockList.GetBlockBlankPosList(0, Const.BlockListWidth - 1, MoveBlockYMin, MoveBlockYMax);

        // With no blank cell the slime stays put, bounces once and still breaks.
        if (posList.Count > 0)
        {
            int rand = Random.Range(0, posList.Count);
            Vector2 pos = posList[rand];

            // 122 is the grid cell size in local units; y grows downward.
            Vector3 to = new Vector3(122.0f * pos.x, -122.0f * pos.y, 0.0f);

            m_goTweenMove.from = transform.localPosition;
            m_goTweenMove.to = to;

            Vector2 diff = m_goTweenMove.to - m_goTweenMove.from;
            // Duration keeps the move at the same speed as a falling block.
            m_goTweenMove.duration = diff.magnitude / Const.BlockDropSpeed;
            m_goTweenMove.ResetToBeginning();
            m_goTweenMove.enabled = true;

            float time = 0.0f;
			// Plays one move sound per bounce, so the wait runs in whole bounces and can go past
			// the tween's end.
			while (time < m_goTweenMove.duration)
			{
				SoundManager.Inst.PlaySfx(Const.SoundType.BoxSlimeMove);
				yield return new WaitForSeconds(durationUpDown);
				time += durationUpDown;
			}
        }

		SoundManager.Inst.PlaySfx(Const.SoundType.BoxSlimeMove);
		// One last bounce before the ball is added.
		yield return new WaitForSeconds(durationUpDown);

        AddBallAndDestroy();
    }
}
