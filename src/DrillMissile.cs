/*
 * Fires a drill straight along one row or column of the 7-by-9 block grid to its edge, lowering
 * the discount percent on each enabled box it passes. Init loads the three particle effects once,
 * works out the edge cell and its pixel position at 122 units per cell, starts the icon tween and
 * the sounds, then starts AttackDrillMissile. The coroutine moves one cell every SpeedForBlock
 * seconds, in step with the tween, then plays the destroy effect and deactivates the object.
 * m_isPlaying is true from Init until the coroutine ends or the object is disabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DrillMissile : MonoBehaviour
{
    BlockList			m_blockList					= null;
    Vector2             m_posInBlockListFrom        = Vector2.zero;                 // 아이콘 표기할 기준 위치값.
    Vector2             m_posInBlockListTo          = Vector2.zero;                 // 아이콘 표기할 기준 위치값.
    public GameObject   m_parentEffect              = null;                         // 이펙트 표기되는 위치
    public GameObject   m_goIcon                    = null;                         // 아이콘 표기하는 위치
    public GameObject   m_parentIconEffect          = null;                         // 아이콘 이펙트 표기하는 위치
    public TweenPosition m_goTweenMove              = null;                         // 아이콘 움직이는 트윈
	/// <summary>
	/// Handle returned by PlaySfx for the looping move sound; -1 means no move sound has been
	/// started yet.
	/// </summary>
	int					m_soundMoveIdx				= -1;
    int                 m_paramDiscountPercent      = 0;
    int                 m_paramDiffPercent          = 0;                            // 감소할 퍼센트.
    /// <summary>
    /// Seconds per grid cell, used both for the tween duration in Init and for the step wait in
    /// AttackDrillMissile, so the icon and the hits stay in step.
    /// </summary>
    const float         SpeedForBlock               = 0.5f;                         // 1 박스 당 0.5초 고정 (느릴까 봐.)
    BlockBoxDrill.Direction
                        m_direction;

    EffectParticle      m_effectStart               = null;                         // 발사할 때.
    EffectParticle      m_effectDefault             = null;                         // 날라갈 때.
    EffectParticle      m_effectDestroy             = null;                         // 도착해서 터질 때.
    bool m_isPlaying = false;                                                       // 진행중?
    public bool isPlaying{
        get{
            return m_isPlaying;
        }
    }
    
    /// <summary>
    /// Disabling the object, mid-flight or at the end, clears the busy flag and stops the move
    /// sound so it does not keep playing after the drill is gone.
    /// </summary>
    void OnDisable()
    {
        m_isPlaying = false;
		if( m_soundMoveIdx != -1 )
		{
			SoundManager.Inst.StopSfx( m_soundMoveIdx );
		}
    }

    // 초기화.
    public void Init(BlockList blockList, Vector3 from, Vector2 posInBlockListFrom, BlockBoxDrill.Direction direction,
        int paramDiscountPercent, int paramDiffPercent)
    {
        m_blockList = blockList;

        // Each effect is loaded only while its field is null, so later Init calls reuse the same
        // instances.
        if (m_effectStart == null) {
            Const.Inst.LoadEffect (Const.EffectType.BoxDrillMissileStart, m_parentIconEffect, m_blockList.effectDepth, out m_effectStart);
        }
        if (m_effectDefault == null) {
            Const.Inst.LoadEffect (Const.EffectType.BoxDrillMissileDefault, m_parentIconEffect, m_blockList.effectDepth, out m_effectDefault);
        }
        if (m_effectDestroy == null) {
            Const.Inst.LoadEffect (Const.EffectType.BoxDrillDestroy, m_parentEffect, m_blockList.effectDepth, out m_effectDestroy);
        }
        
        // 픽셀 위치로 계산.
        Vector3 to = posInBlockListFrom;
        // Moves the target to the grid edge in the drill's direction: row 0 or 8, or column 0 or
        // 6, while the other coordinate keeps its starting value. For example, from (2,5) going Up
        // the target is (2,0).
        switch(direction)
        {
            case BlockBoxDrill.Direction.Up:        to.y = 0;   break;
            case BlockBoxDrill.Direction.Down:      to.y = 9 - 1;   break;
            case BlockBoxDrill.Direction.Right:     to.x = 7 - 1;   break;
            case BlockBoxDrill.Direction.Left:      to.x = 0;   break;
        }

        // Converts grid to pixels at 122 units per cell, with rows going down as negative y, so
        // (2,0) becomes (244,0).
        Vector3 toPos = new Vector3(
            122f * to.x,
            -122f * to.y,
            0f
        );

        m_direction = direction;
        m_posInBlockListFrom = posInBlockListFrom;
        m_posInBlockListTo = to;
        m_paramDiscountPercent = paramDiscountPercent;
        m_paramDiffPercent = paramDiffPercent;


        Vector3 dir = toPos - from;

        // 아이콘 방향 틀어줌.
        m_goIcon.SetActive(true);
        m_goIcon.transform.localRotation = Quaternion.identity;
        m_goIcon.transform.Rotate(new Vector3(0f, 0f, BlockBoxDrill.DirectionAngle[(int)direction]));

        float distance = dir.magnitude;
        // Duration is the number of cells travelled times SpeedForBlock. If from is (244,-610) and
        // the target is (244,0), the distance is 610 units, which is 5 cells and 2.5 seconds,
        // matching the coroutine's five half-second steps.
        float duration = (distance / 122f) * SpeedForBlock;

        m_goTweenMove.from = from;
        m_goTweenMove.to = toPos;

        float distanceOnScreen = (m_posInBlockListTo - m_posInBlockListFrom).magnitude;
        m_goTweenMove.duration = duration;
        m_goTweenMove.enabled = true;
        // 설정값 변경후 ResetToBeginning() 을 해줘야만 적용이 됩니다!
        m_goTweenMove.ResetToBeginning();

		m_effectStart.gameObject.SetActive( true );
		m_effectStart.Play();
		m_effectDefault.gameObject.SetActive( true );
        m_effectDefault.Play();
		m_effectDestroy.gameObject.SetActive( false );
        m_effectDestroy.Stop();
		
		SoundManager.Inst.PlaySfx( Const.SoundType.BoxDrillShoot );
		m_soundMoveIdx = SoundManager.Inst.PlaySfx( Const.SoundType.BoxDrillMove );

        m_isPlaying = true;
        // The coroutine is started by name, so this string must match the method name.
        StartCoroutine("AttackDrillMissile");      // 코루틴 타격 시작.
    }

    // 공격.
    IEnumerator AttackDrillMissile()
    {
        // Unit step per direction in grid coordinates. Up is -1 in y because row 0 maps to the top
        // of the pixel layout above.
        Vector2 add = Vector2.zero;
        switch (m_direction)
        {
            case BlockBoxDrill.Direction.Up: add.x = 0; add.y = -1; break;
            case BlockBoxDrill.Direction.Right: add.x = 1; add.y = 0; break;
            case BlockBoxDrill.Direction.Down: add.x = 0; add.y = 1; break;
            case BlockBoxDrill.Direction.Left: add.x = -1; add.y = 0; break;
        }

        Vector2 pos = m_posInBlockListFrom;
        int discountPercent = m_paramDiscountPercent;
        while (true)
        {
            // The wait comes before each move, so the first cell checked is the neighbour of the
            // start and the start cell itself is never hit.
            yield return new WaitForSeconds(SpeedForBlock);
            pos += add;

            // Leaving the 7-by-9 grid ends the walk. From row 5 going Up, the loop checks rows 4
            // to 0 and stops at -1.
            if (pos.x < 0 || pos.x >= 7 || pos.y < 0 || pos.y >= 9)
                break;

            List<BlockInfo> list = m_blockList.GetBlockBoxEnableList((int)pos.x, (int)pos.x, (int)pos.y, (int)pos.y);
            if (list.Count > 0)
            {
                // Each enabled box gets the current percent, which then drops by
                // m_paramDiffPercent for the next box. With 30 and 10 the boxes get 30, 20, 10 and
                // so on; the cap only limits values above 100.
                m_blockList.SetBlockDiscountPercent((int)pos.x, (int)pos.y, discountPercent, false);
                discountPercent -= m_paramDiffPercent;
                if (discountPercent > 100)
                    discountPercent = 100;
            }
        }


        yield return null;

        // On arrival this hides the icon and flight effects, shows the destroy effect, swaps the
        // move sound for the explosion sound, and deactivates the object after one second.
        m_goIcon.SetActive(false);

		m_effectStart.gameObject.SetActive(false);
		m_effectStart.Stop();
		m_effectDefault.gameObject.SetActive(false);
		m_effectDefault.Stop();
		m_effectDestroy.gameObject.SetActive(true);
		m_effectDestroy.Play();
		
        if( m_soundMoveIdx != -1 )
        {
            SoundManager.Inst.StopSfx( m_soundMoveIdx );
        }
		SoundManager.Inst.PlaySfx( Const.SoundType.BoxDrillExplosion );

        yield return new WaitForSeconds(1f);

        m_effectDestroy.Stop();
        m_effectDestroy.gameObject.SetActive(false);

        gameObject.SetActive(false);
        m_isPlaying = false;
    }
}
