/*
 * Implements a box that stands in for another block described by a target CSV entry. InitBlockInfo
 * stores that entry, chooses which collider is enabled, and shows one of four icon groups (normal,
 * item, special sprite, attacked) according to the target's block type. A BoxOtherSpecial target
 * with blockIndex 10 or 11 acts as one of a linked pair of holes: each links to an unpaired
 * opposite hole, a ball hitting index 10 is moved to its partner, and a hole still lacking a
 * partner tries to spawn one at next-turn end. LateUpdate refreshes the icons whenever the slot's
 * blackout flag changes. m_isUsed marks the box as spent.
 */
using UnityEngine;

// 상자 특수 기타
public class BlockBoxSpecialOther : BlockBoxSpecial
{
    // 일반 BoxSpecial과 다르게 상자 구조?만 가지고 있고
    // 실제 기능은 ItemSpecial 블럭에서 구현함.

    // 블랙홀 구멍뚫기의 경우 BlockBox는 벽turn + csv param정보 + 시각적으로 표시될 역할만 가짐.
    // 그 밑에 있는 ItemSpecial 블록에서 벽을 무효화하는 기능 등 다르게 표시해주면 됨.

    public Collider2D m_colliderCircle;						// 이벤트 물건 원형
    public Collider2D m_colliderTriangle;					// 이벤트 물건 삼각형
    
    public GameObject m_goNormalIconParent;					// 이벤트 파츠 부모
    public GameObject[] m_goNormalIcon;						// 이벤트 파츠
    bool m_isBlackOut;										// BoxAttacked 계열에서 BlackOut 체크용
    public GameObject m_goNormalIconBlackOut;
    public GameObject m_goNormalIconWall;                   // 이벤트 중 벽 발판 블럭만 재활용하고 단순 블럭 표시를 벽으로 바꿔주는 UI

    public GameObject m_goItemIconParent;					// 이벤트 큰 아이템 부모
    public GameObject[] m_goItemIcon;
    public GameObject m_goSpecialIconParent;				// 배경형 + 아이콘형 부모
    public UISprite m_goSpecialBgSprite;
    public UISprite m_goSpecialIconSprite;
    public GameObject m_goAttackedIconParent;				// 공격받는 블럭 부모
    public GameObject m_goAttackedNormal;
    public GameObject m_goAttackedDouble;

    /// <summary>
    /// Holds the block this box stands in for. It is null until InitBlockInfo runs, and isHole
    /// returns false while it is null.
    /// </summary>
    CSVBlockInfo m_targetCSV;
    /// <summary>
    /// Set once the box is spent. IsUsed reports it ahead of the base check, and SetUsed returns
    /// early when it is already set.
    /// </summary>
    bool m_isUsed;

    /// <summary>
    /// Points to the opposite hole. SearchPairHole sets the link on both sides, and OnDisable
    /// clears it.
    /// </summary>
    BlockBoxSpecialOther m_pairHole;

    public CSVBlockInfo targetCSV
    {
        get { return m_targetCSV; }
    }

    public BlockBoxSpecialOther pairHole
    {
        get { return m_pairHole; }
        set { m_pairHole = value; }
    }

    /// <summary>
    /// True only for a BoxOtherSpecial target with blockIndex 10 or 11. Every hole-only path checks
    /// this first.
    /// </summary>
    public bool isHole
    {
        get
        {
            if (m_targetCSV == null)
            {
                return false;
            }
            // 박스 기타
            if (m_targetCSV.blockType != (int)(Const.BlockType.BoxOtherSpecial))
            {
                return false;
            }
            // 블랙홀
            if (m_targetCSV.blockIndex != 10 && m_targetCSV.blockIndex != 11)
            {
                return false;
            }

            return true;
        }
    }
    

    public override bool IsEnableDiscount()
    {
        // 타겟 블록박스 탭한 뒤 드래그시 타겟 블록박스로 감지되는 것 방지 코드
        if (Const.Inst.IsEnableCountItemHammerTarget(m_targetCSV) == false)
        {
            return false;
        }

        return base.IsEnableDiscount();
    }
    

    /// <summary>
    /// A disabled hole marks itself used and then marks its partner used. The partner's SetUsed
    /// deactivates that partner, whose own OnDisable calls back SetUsed on this box; because
    /// m_isUsed is already set here, that call returns at once and the chain ends.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        if (isHole == true)
        {
            m_isUsed = true;

            if (m_pairHole != null)
            {
                m_pairHole.SetUsed();
                m_pairHole = null;
            }
        }
    }

    /// <summary>
    /// Reactivates both collider GameObjects. Which shape actually collides still depends on the
    /// enabled flags set in InitBlockInfo.
    /// </summary>
    public override void SetStatusWall()
    {
        base.SetStatusWall();

		if (m_colliderCircle != null)
		{
			m_colliderCircle.gameObject.SetActive(true);
		}

		if (m_colliderTriangle != null)
		{
			m_colliderTriangle.gameObject.SetActive(true);
		}
	}

	public override void SetStatusEnable()
	{
		base.SetStatusEnable();

		if (m_colliderCircle != null)
		{
			m_colliderCircle.gameObject.SetActive(true);
		}

		if (m_colliderTriangle != null)
		{
			m_colliderTriangle.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// At zero durability both shapes are deactivated, so balls stop colliding with them.
	/// </summary>
	public override void SetStatusDurationZero()
    {
        base.SetStatusDurationZero();

		if(m_colliderCircle != null)
		{
			m_colliderCircle.gameObject.SetActive(false);
		}

		if (m_colliderTriangle != null)
		{
			m_colliderTriangle.gameObject.SetActive(false);
		}
    }

    protected override void InitLayer(int layerBox)
    {
        base.InitLayer(layerBox);

        // A value of -1 leaves the shapes' layers unchanged.
        if (layerBox != -1)
        {
            m_colliderCircle.gameObject.layer = layerBox;
            m_colliderTriangle.gameObject.layer = layerBox;
        }
    }

    /// <summary>
    /// Resets the target, blackout and pairing state, chooses the colliders, links holes, then
    /// shows the icon group that matches the target's type.
    /// </summary>
    public void InitBlockInfo(CSVBlockInfo targetCSV)
    {
        // 이벤트 블럭 이므로 벽 블럭이 아님. 블럭의 형태를 갖추기 위해 이벤트 물체를 표시하되 갖은 효과(벽테 삼각/원, 카운트다운, 크기 연출) 무효화
        m_goNormalIconWall.SetActive(false);
        m_goDuration.gameObject.SetActive(false);

        m_targetCSV = targetCSV;
        m_isBlackOut = false;

        m_pairHole = null;
        m_isUsed = false;

        // Target type 4 uses only the triangle shape. Other types use the main collider when
        // IsEnableBoxCount accepts the target, and the circle shape otherwise.
        if (m_targetCSV.blockType == 4)
        {
            m_collider.enabled = false;
            m_colliderCircle.enabled = false;
            m_colliderTriangle.enabled = true;
        }
        else
        {
            bool enableTargetBox = Const.Inst.IsEnableBoxCount(targetCSV, this);
			m_collider.enabled = enableTargetBox;
			m_colliderCircle.enabled = enableTargetBox == false;
            m_colliderTriangle.enabled = false;
        }

        // A new hole links to an existing unpaired opposite hole if one is on the board; otherwise
        // it stays unpaired until CreatePairHole runs.
        if (isHole == true)
        {
            SearchPairHole();
        }

        switch ((Const.BlockType)(m_targetCSV.blockType))
        {
            //////////////////////////////////////////////////
            // 상자 블럭
            //////////////////////////////////////////////////
            case Const.BlockType.Box:
            case Const.BlockType.BoxDouble:
            case Const.BlockType.BoxDoublePointFive:
            case Const.BlockType.BoxTriangle:
            case Const.BlockType.BoxHalf:
                m_goNormalIconParent.SetActive(true);
                m_goItemIconParent.SetActive(false);
                m_goSpecialIconParent.SetActive(false);
                m_goAttackedIconParent.SetActive(false);

                // m_isBlackOut was just cleared, so the icon at the target's blockIndex is shown
                // rather than the blackout icon.
                SetNormalIcon(m_isBlackOut, m_targetCSV.blockIndex);

                break;

            //////////////////////////////////////////////////
            // 아이템 블럭
            //////////////////////////////////////////////////
            case Const.BlockType.Item:
                m_goNormalIconParent.SetActive(false);
                m_goItemIconParent.SetActive(true);
                m_goSpecialIconParent.SetActive(false);
                m_goAttackedIconParent.SetActive(false);

                // Shows only the item icon whose index equals the target's blockIndex; an index
                // past the array end shows none.
                for (int i = 0; i < m_goItemIcon.Length; ++i)
                {
                    m_goItemIcon[i].SetActive(i == m_targetCSV.blockIndex);
                }
                break;

            //////////////////////////////////////////////////
            // 코인 블럭 - 이벤트 블럭 대상으로 쓰지않음... 혹시 몰라 남겨둠
            //////////////////////////////////////////////////
            case Const.BlockType.Coin:
                m_goNormalIconParent.SetActive(false);
                m_goItemIconParent.SetActive(false);
                m_goSpecialIconParent.SetActive(false);
                m_goAttackedIconParent.SetActive(false);
                break;

            //////////////////////////////////////////////////
            // 상자 특수형
            //////////////////////////////////////////////////
            case Const.BlockType.BoxSpecial:
                m_goNormalIconParent.SetActive(false);
                m_goItemIconParent.SetActive(false);
                m_goSpecialIconParent.SetActive(true);
                m_goAttackedIconParent.SetActive(false);

                // 특수 BG
                if (targetCSV.specialBgName.Length > 0)
                {
                    m_goSpecialBgSprite.gameObject.SetActive(true);
                    m_goSpecialBgSprite.spriteName = targetCSV.specialBgName;
                    m_goSpecialBgSprite.MakePixelPerfect();
                }
                else
                {
                    m_goSpecialBgSprite.gameObject.SetActive(false);
                }

                // 특수 아이콘
                if (targetCSV.specialIconName.Length > 0)
                {
                    m_goSpecialIconSprite.gameObject.SetActive(true);
                    m_goSpecialIconSprite.spriteName = targetCSV.specialIconName;
                    m_goSpecialIconSprite.MakePixelPerfect();
                }
                else
                {
                    m_goSpecialIconSprite.gameObject.SetActive(false);
                }
                break;

            //////////////////////////////////////////////////
            // 상자 공격받는 블럭 (BlackOut에 따른 2단 체력 표시)
            //////////////////////////////////////////////////
            case Const.BlockType.BoxAttacked:
                m_goNormalIconParent.SetActive(false);
                m_goItemIconParent.SetActive(false);
                m_goSpecialIconParent.SetActive(false);

                m_goAttackedIconParent.SetActive(true);
                m_goAttackedNormal.SetActive(true);
                m_goAttackedDouble.SetActive(false);
                break;

            case Const.BlockType.BoxAttackedDouble:
                m_goNormalIconParent.SetActive(false);
                m_goItemIconParent.SetActive(false);
                m_goSpecialIconParent.SetActive(false);

                m_goAttackedIconParent.SetActive(true);
                m_goAttackedNormal.SetActive(false);
                m_goAttackedDouble.SetActive(true);
                break;

            //////////////////////////////////////////////////
            // 예외 처리
            //////////////////////////////////////////////////
            case Const.BlockType.ItemSpecial:
            // These types are logged as errors and get no icon group.
            case Const.BlockType.BoxOtherSpecial:
                Debug.LogError("[BlockBoxSpecialOther] Logic Error! BlockType : " + (Const.BlockType)(m_targetCSV.blockType));

                m_goNormalIconParent.SetActive(false);
                m_goItemIconParent.SetActive(false);
                m_goSpecialIconParent.SetActive(false);
                m_goAttackedIconParent.SetActive(false);
                break;

            default:
                Debug.LogError("[BlockBoxSpecialOther] Invalid BlockType : " + (Const.BlockType)(m_targetCSV.blockType));

                m_goNormalIconParent.SetActive(false);
                m_goItemIconParent.SetActive(false);
                m_goSpecialIconParent.SetActive(false);
                m_goAttackedIconParent.SetActive(false);
                break;

        }


    }

    /// <summary>
    /// Compares with the slot every frame but redraws only when the value differs, so the icons
    /// follow blackout toggles.
    /// </summary>
    protected override void LateUpdate()
    {
        base.LateUpdate();

        // BlackOut 변화 체크 후 이벤트 UI 갱신
        if (m_blockList != null && m_isBlackOut != m_blockList.gameSlot.isBlackOut)
        {
            SetBlackOutUI(m_blockList.gameSlot.isBlackOut);
        }
    }


    /// <summary>
    /// Redraws only targets that IsBlockBoxNormal accepts. For attacked targets, blackout swaps the
    /// attacked group for the normal group, and SetNormalIcon then shows the blackout icon instead
    /// of the colored ones.
    /// </summary>
    void SetBlackOutUI(bool isBlackOut)
    {
        m_isBlackOut = isBlackOut;

        if (m_targetCSV != null)
        {
            // BlackOut에 따른 체력 색 변화가 있는 블럭은 BlackOut 갱신시 다시 체력 갱신
            if (Const.Inst.IsBlockBoxNormal((Const.BlockType)(m_targetCSV.blockType)))
            {
                /////////////////////////////////////////////////////////////////
                // BlackOut에 따른 체력 표시의 차이가 필요한 이벤트에만 포함됨.
                /////////////////////////////////////////////////////////////////
                if (m_targetCSV.blockType == (int)(Const.BlockType.BoxAttacked)
                    || m_targetCSV.blockType == (int)(Const.BlockType.BoxAttackedDouble))
                {
                    // BlackOut에 따른 체력 표시 (단일 파츠에 색상만 다르게 변화하는 기존)
                    if (isBlackOut == true)
                    {
                        m_goNormalIconParent.SetActive(true);
                        m_goAttackedIconParent.SetActive(false);
                    }
                    else
                    {
                        m_goNormalIconParent.SetActive(false);
                        m_goAttackedIconParent.SetActive(true);
                    }
                }

                SetNormalIcon(isBlackOut, m_targetCSV.blockIndex);
            }
        }
    }

    /// <summary>
    /// During blackout every colored icon is hidden and only the blackout icon shows. Example:
    /// index 2 without blackout shows icon 2 and hides the blackout icon.
    /// </summary>
    void SetNormalIcon(bool isBlackOut, int csvBlockIndex)
    {
        for (int i = 0; i < m_goNormalIcon.Length; ++i)
        {
            m_goNormalIcon[i].SetActive(isBlackOut == false && i == csvBlockIndex);
        }

        bool isShowBlackOut = true;
        m_goNormalIconBlackOut.SetActive(isBlackOut == isShowBlackOut);
    }

    /// <summary>
    /// On shows the wall overlay and sets the status to Wall; off hides the overlay and sets the
    /// status to Enable.
    /// </summary>
    public void SetWall(bool isOn)
    {
        if (isOn == true)
        {
            m_goNormalIconWall.SetActive(true);
            SetStatus(Status.Wall);
        }
        else
        {
            m_goNormalIconWall.SetActive(false);
            SetStatus(Status.Enable);
        }
    }

    /// <summary>
    /// Both wall-effect overrides are empty, so this box creates and shows no wall effect.
    /// </summary>
    public override void CreateWallEffect()
    {
    }

    public override void ShowEffectWall(WallEffect wallEffectType)
    {
    }

    /// <summary>
    /// Routes by target. An item target is spent. BoxOtherSpecial index 6 or 16 deactivates the
    /// ball and then continues to the checks below. Index 35 is spent and removes the ball. Index
    /// 10 moves the ball to its partner. Index 11 and index 36 return without touching the ball.
    /// Everything else falls through to the base collision.
    /// </summary>
    public override void TriggerBall(Ball ball)
    {
        // 아이템 뿅망치타격 사망
        if (m_targetCSV.blockType == (int)(Const.BlockType.Item))
        {
            SetUsed();
            return;
        }
        // 자석 통과 사라짐
        else if (m_targetCSV.blockType == (int)(Const.BlockType.BoxOtherSpecial))
        {
            // 자석, 슬라임쥬르 미리 거름
            if (m_targetCSV.blockIndex == 6 || m_targetCSV.blockIndex == 16)
            {
                ball.gameObject.SetActive(false);
            }

            // 고정형 꼭짓점 구멍
            if (m_targetCSV.blockIndex == 35)
            {
                SetUsed();
                ball.gameObject.SetActive(false);
                return;
            }

            // 블랙홀(입구)
            if (m_targetCSV.blockIndex == 10)
            {
                /////////////////////////////////////////////
                // 공을 짝 블랙홀 위치로 이동
                /////////////////////////////////////////////
                if (m_pairHole != null)
                {
                    Vector3 pairPos = m_pairHole.transform.position;
                    // Converts the partner's world position into the ball's parent space, then
                    // shifts it half a box right and half a box down before placing the ball.
                    // CollideBlackhole is called before the ball is moved.
                    Vector2 parentPos = ball.transform.parent.InverseTransformPoint(pairPos);

					parentPos.x += Const.BlockBoxWidthHalf;
					parentPos.y -= Const.BlockBoxHeightHalf;
					ball.CollideBlackhole();
					ball.transform.localPosition = parentPos;
                }
                // Without a partner the ball is left as it is, and the base collision is not run.
                return;
            }
            // 블랙홀(출구)
            else if (m_targetCSV.blockIndex == 11)
            {
                return;
            }
            // 고정형 꼭짓점 구멍 쌍구멍
            else if (m_targetCSV.blockIndex == 36)
            {
                return;
            }
        }

        base.CollisionBall(ball);
    }

    public override bool IsUsed()
    {
        if (m_isUsed == true)
        {
            return true;
        }
        return base.IsUsed();
    }

    /// <summary>
    /// A second call returns at once. Only holes go further: they deactivate the GameObject, which
    /// triggers OnDisable, and then release their board cell when a board is set.
    /// </summary>
    public void SetUsed()
    {
        if(m_isUsed == true)
        {
            return;
        }

        m_isUsed = true;

        if (isHole == true)
        {
            gameObject.SetActive(false);

            if (m_blockList != null)
            {
                m_blockList.list[(int)m_posInBlockList.y, (int)m_posInBlockList.x].Release();
            }
        }
    }

    /// <summary>
    /// A hole without a partner tries to create one before deferring to the base check; a non-hole
    /// goes straight to the base check.
    /// </summary>
    public override bool IsEndNextTurnEnd()
    {
        if (isHole == false)
        {
            return base.IsEndNextTurnEnd();
        }

        // 블랙홀입구 턴이 다되면 다른 블랙홀출구를 생성 이후 진행
        if (m_pairHole == null)
        {
            CreatePairHole();
        }

        return base.IsEndNextTurnEnd();
    }

    /// <summary>
    /// The new block's CSV key comes from param[0]. param[1] to param[3] are passed to
    /// TryGetPairHolePos as odds, minimum count and maximum count. When a position is found, a
    /// block-create data entry is built for that cell using this box's initial duration; when none
    /// is found, this hole logs an error and is marked used.
    /// </summary>
    void CreatePairHole()
    {
        int paramBlockKey = m_csvBlockInfo.param[0].Data;
        int paramPairOdds = m_csvBlockInfo.param[1].Data;
        int paramMinCount = m_csvBlockInfo.param[2].Data;
        int paramMaxCount = m_csvBlockInfo.param[3].Data;

        Vector2 newHolePos = Vector2.zero;
        if(BlockBoxHole.TryGetPairHolePos(m_blockList, paramPairOdds, paramMinCount, paramMaxCount, out newHolePos) == true)
        {
            int pos_x = (int)newHolePos.x;
            int pos_y = (int)newHolePos.y;

            GameDataBlockCreate gameData = (GameDataBlockCreate)GameDataFactory.CreateGameData(GameDataType.GameDataType_BlockCreate);

            MapData newBlockData = new MapData();

            newBlockData.x = pos_x;
            newBlockData.y = pos_y;
            newBlockData.blockInfoKey = paramBlockKey;
            newBlockData.duration = m_initDuration;
            newBlockData.initDuration = m_initDuration;

            gameData.mapData.Add(newBlockData);
        }
        else
        {
            Debug.LogError("[BlockBoxSpecialOther] Hole Cannot Find Blank");
            SetUsed();
        }
    }

    /// <summary>
    /// Scans rows from y=0 and, within each row, columns from x=0. It links to the first unpaired
    /// hole whose index is the opposite one, so a 10 pairs only with an 11 and an 11 only with a
    /// 10, and writes the link on both sides.
    /// </summary>
    public void SearchPairHole()
    {
        for (int y = 0; y < Const.BlockListHeight; ++y)
        {
            for (int x = 0; x < Const.BlockListWidth; ++x)
            {
                BlockBoxSpecialOther boxSpecialOther = m_blockList.list[y, x].block as BlockBoxSpecialOther;

                if (boxSpecialOther == null)
                {
                    continue;
                }

                if (boxSpecialOther.isHole == true && boxSpecialOther.pairHole == null)
                {
                    if ((boxSpecialOther.targetCSV.blockIndex == 10 && targetCSV.blockIndex == 11)
                        || (boxSpecialOther.targetCSV.blockIndex == 11 && targetCSV.blockIndex == 10))
                    {
                        boxSpecialOther.pairHole = this;
                        m_pairHole = boxSpecialOther;

                        // Stops the whole scan once the first match is linked.
                        return;
                    }
                }
            }
        }
    }
}
