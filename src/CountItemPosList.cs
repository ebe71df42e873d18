/*
 * Keeps a 9-row by 7-column grid of tap markers that mirrors the block grid, and controls which
 * cells can be picked while a skill is being aimed. Init binds the BlockList, loads per-cell
 * effects and calls SetSelectPosNone. That marks pickable cells through SetStateList, using a
 * per-skill predicate on each block's CSV data. Each skill's Set...SelectPos method then records
 * the tapped cell in m_lastSelectPos, rebuilds m_targetPos, moves the shared m_countItemSelectPos
 * marker onto it and fades the dark backdrop. Grids are indexed [y, x] everywhere, matching
 * m_blockList.list, while m_targetPos holds (x, y) pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CountItemPosList : MonoBehaviour
{
  /// <summary>
  /// Predicate that decides from a block's CSV data whether its cell may be selected; SetStateList
  /// calls it once per cell in range.
  /// </summary>
  delegate bool IsEnableSetState( CSVBlockInfo csv );

  public enum Direction
  {
    N        // 上
    ,E      // 右
    ,S    // 下
    ,W    // 左
    ,NE      // 右上
    ,SE      // 右下
    ,SW    // 左下
    ,NW    // 左上
  }

  /// <summary>
  /// Rows and columns of the grid; every loop and both arrays here index [y, x] within these
  /// bounds.
  /// </summary>
  private const int     MapHeight = 9;
  private const int     MapWidth = 7;

  public GameObject     m_goBgSkillOn;
  public UISprite       m_goSpriteBgSkillOn;
  public TweenAlpha     m_goTweenBgSkillOn;
  /// <summary>
  /// Alpha given to the black backdrop each time InitBgSkillOn shows it.
  /// </summary>
  private const float   BgSkillOnAlpha = 0.3f;

  //ブロックリスト
  private BlockList    m_blockList;
  public GameObject     m_goCountItemUI;

  public GameObject     m_parentCountItemPos;
  public GameObject     m_prefabCountItemPos;
  public UIGrid         m_goGrid;
  public CountItemPos[,] m_countItemPos = new CountItemPos[ MapHeight, MapWidth ];

  public CountItemSelectPos m_countItemSelectPos;

  /// <summary>最後に選択した座標</summary>
  private Vector2               m_lastSelectPos = Vector2.zero;
  /// <summary>目標座標リスト</summary>
  private List<Vector2>         m_targetPos = new List<Vector2>();
  /// <summary>
  /// Block type targeted by the previous demolition selection. SetDemolitionManTargeting replays or
  /// stops targeting effects only when the new type differs. Reset, Init and a non-target tap set
  /// it back to None.
  /// </summary>
  private Const.BoxDemolitionManType beforeTargetType = Const.BoxDemolitionManType.None;

  /// <summary>最後に選択した座標の取得</summary>
  public Vector2                lastSelectPos{ get{ return m_lastSelectPos; } }

  /// <summary>目標座標リストの取得</summary>
  public List<Vector2>          targetPos{ get{ return m_targetPos; } }

  /// <summary>方向ベクトルの取得</summary>
  public Vector2  GetDirection( Direction direction )
  {
    // Maps a direction to a one-cell step. Vector2.up adds 1 to y, which is the next row index in
    // m_countItemPos. The enum order matters because SetGrenadeLaunchSelectPos casts a counter to
    // Direction, so the first four values are the orthogonal steps.
    switch( direction )
    {
      case CountItemPosList.Direction.N:  //上
        return Vector2.up;
      case CountItemPosList.Direction.E:   //右
        return Vector2.right;
      case CountItemPosList.Direction.S:   //下
        return Vector2.down;
      case CountItemPosList.Direction.W:   //左
        return Vector2.left;
      case CountItemPosList.Direction.NE:  //右上
        return new Vector2( 1.0f , 1.0f );
      case CountItemPosList.Direction.SE:  //右下
        return new Vector2( 1.0f , -1.0f );
      case CountItemPosList.Direction.SW:  //左下
        return new Vector2( -1.0f , -1.0f );
      case CountItemPosList.Direction.NW:  //左上
        return new Vector2( -1.0f , 1.0f );
      default:
        break;
    }
    // Reached only for a value outside the enum, giving no offset.
    return Vector2.zero;
  }

  private void Awake()
  {
    // Creates the 63 markers row by row and stores each at [y, x]; Reposition then lets the UIGrid
    // place the new children.
    for( int y = 0 ; y < MapHeight ; y++ )
    {
      for( int x = 0; x < MapWidth; x++ )
      {
        GameObject go = NGUITools.AddChild( m_parentCountItemPos , m_prefabCountItemPos );
        m_countItemPos[ y , x ] = go.GetComponent<CountItemPos>();
      }
    }
    m_goGrid.Reposition();
  }

  public void Reset()
  {
    // -1 means no selection, so the next tap on any cell, including (0, 0), is not treated as a
    // repeat. The field starts at zero, so before Reset or Init a tap on (0, 0) would be ignored.
    m_lastSelectPos.x = -1.0f;
    m_lastSelectPos.y = -1.0f;
    m_targetPos.Clear();
    for( int y = 0 ; y < MapHeight ; y++ )
    {
      for( int x = 0; x < MapWidth; x++ )
      {
        m_countItemPos[ y , x ].SetState( CountItemPos.State.Disable );
        m_countItemPos[ y , x ].ResetEffect();
      }
    }
    beforeTargetType = Const.BoxDemolitionManType.None;
  }

  public void InitBgSkillOn()
  {
    m_goSpriteBgSkillOn.color = new Color( 0 , 0 , 0 , BgSkillOnAlpha );
    m_goBgSkillOn.SetActive( true );
    m_goTweenBgSkillOn.enabled = false;
  }

  public void FadeOutBgSkillOn()
  {
    // While the fade tween is enabled, the fade is running or has finished, so repeated taps do
    // not restart it; InitBgSkillOn disables the tween, which lets the fade run again.
    if( m_goTweenBgSkillOn.enabled ) return;
    // Started by name so it can also be stopped by name.
    StopCoroutine( "CoFadeOutBgSkillOn" );
    StartCoroutine( "CoFadeOutBgSkillOn" );
  }

  private IEnumerator CoFadeOutBgSkillOn()
  {
    m_goTweenBgSkillOn.enabled = true;
    m_goTweenBgSkillOn.ResetToBeginning();
    // The backdrop is hidden only after one full tween duration.
    yield return new WaitForSeconds( m_goTweenBgSkillOn.duration );
    m_goBgSkillOn.SetActive( false );
  }

  public void Init( BlockList blockList , Const.SkillType skillType )
  {
    // The block list is bound first because SetEffect and SetSelectPosNone both read m_blockList.
    // Previous targets are then cleared, and the grid returns to the no-selection state with the
    // backdrop shown.
    m_blockList = blockList;
    SetEffect( skillType );
    SetSkill( skillType );
    m_targetPos.Clear();
    beforeTargetType = Const.BoxDemolitionManType.None;
    SetSelectPosNone( true , skillType );
  }

  private void InitSelectPos()
  {
    // Ends a selection: no last cell, no targets and the marker hidden. Callers that select a cell
    // must set m_lastSelectPos after calling this.
    m_lastSelectPos.x = -1.0f;
    m_lastSelectPos.y = -1.0f;
    m_targetPos.Clear();
    m_countItemSelectPos.gameObject.SetActive( false );
  }

  /// <summary>
  /// Marks a cell SelectEnable only when it lies in the half-open box [minX, maxX) × [minY, maxY)
  /// and isEnable accepts its block. Every other cell is set Disable, so each call rewrites the
  /// whole grid; for example, minY 1 and maxY 8 leave rows 0 and 8 disabled.
  /// </summary>
  private void SetStateList( int minX , int maxX , int minY , int maxY , IsEnableSetState isEnable )
  {
    for( int y = 0 ; y < MapHeight ; y++ )
    {
      for( int x = 0; x < MapWidth; x++ )
      {
        if( x >= minX && x < maxX && y >= minY && y < maxY )
        {
          if( isEnable( m_blockList.list[ y , x ].csvBlockInfo ) )
          {
            m_countItemPos[ y , x ].SetState( CountItemPos.State.SelectEnable );
          }
          else
          {
            m_countItemPos[ y , x ].SetState( CountItemPos.State.Disable );
          }
        }
        else
        {
          m_countItemPos[ y , x ].SetState( CountItemPos.State.Disable );
        }
      }
    }
  }

  public void StopEffect( int y , int x )
  {
    m_countItemPos[y,x].ResetEffect();
  }

  private void SetEffect( Const.SkillType skillType )
  {
    for( int y = 0 ; y < MapHeight ; y++ )
    {
      for( int x = 0; x < MapWidth; x++ )
      {
        // An effect is loaded only for cells holding a demolition target, passing the game slot's
        // m_effectDepthTop object.
        if( Const.Inst.IsEnableCountItemDemolitionTarget( m_blockList.list[ y , x ].csvBlockInfo ) )
        {
          m_countItemPos[ y , x ].LoadEffect( m_blockList.gameSlot.m_effectDepthTop , skillType );
        }
      }
    }
  }

  private void SetSkill( Const.SkillType skillType )
  {
    for( int y = 0 ; y < MapHeight ; y++ )
    {
      for( int x = 0; x < MapWidth; x++ )
      {
        m_countItemPos[ y , x ].SetSkill( skillType );
      }
    }
  }

  /// <summary>座標リストの選択を無くす</summary>
  public void  SetSelectPosNone( bool isInit , Const.SkillType skillType )
  {
    // When isInit is true, the backdrop is shown again and targeting effects stop on every cell.
    // Selection methods pass false so that running effects survive a re-selection.
    if( isInit )
    {
      InitBgSkillOn();
      SetStopEffect( skillType );
    }
    if( skillType == Const.SkillType.None )
    {
      // 押せない
      SetStateList( 0 , MapWidth , 0 , MapHeight , ( CSVBlockInfo csvBlock ) =>
      {
        return false;
      });
    }
    else if( skillType == Const.SkillType.TapBlock )
    {
      // 1個の素材は全て押せる
      SetStateList( 0 , MapWidth , 0 , MapHeight , Const.Inst.IsEnableCountItemHammerTarget );
    }
    else if( skillType == Const.SkillType.DemolitionMan )
    {
      // ブロックボックスのみ押せる
      SetStateList( 0 , MapWidth , 0 , MapHeight , Const.Inst.IsEnableCountItemDemolitionTarget );
    }
    else if( skillType == Const.SkillType.GrenadeLaunch )
    {
      //全て選択
      SetStateList( 0 , MapWidth , 1 , MapHeight-1 ,  ( CSVBlockInfo csvBlock ) =>
      {
        return true;
      });
      // GrenadeLaunch paints cells red when a cell is selected, so their colors are reset here
      // first.
      SetInitColor();
    }
    else if( skillType == Const.SkillType.Grinder )
    {
      SetStateList( 0 , MapWidth , 1 , MapHeight -1 , Const.Inst.IsEnableCountItemGrinder );
    }
    else
    {
      // Unknown skill: cell states are left unchanged, but the selection is still cleared below.
      Debug.LogError( string.Format( "[CountItemPosList] skillType is error : {0}" , skillType )  );
    }
    // Always clears the last cell and the target list, so callers record their new selection after
    // this call.
    InitSelectPos();
  }

  public void SetInitColor()
  {
    for( int y = 0 ; y < MapHeight ; y++ )
    {
      for( int x = 0; x < MapWidth; x++ )
      {
        m_countItemPos[ y , x ].InitStateColor();
      }
    }
  }

  //全停止
  public void SetStopEffect( Const.SkillType skillType )
  {
    for( int y = 0 ; y < MapHeight ; y++ )
    {
      for( int x = 0; x < MapWidth; x++ )
      {
        m_countItemPos[ y , x ].StopTargetingEffect( skillType );
      }
    }
  }

  /// <summary>座標リストの選択</summary>
  public void  SetSelectPos( int posX , int posY , Const.SkillType skillType )
  {
    // Tapping the same cell again keeps the current selection.
    if( (int)m_lastSelectPos.x == posX && (int)m_lastSelectPos.y == posY) return;

    SetSelectPosNone( false , skillType );
    m_lastSelectPos.x = posX;
    m_lastSelectPos.y = posY;
    {
      int x = posX;
      int y = posY;
      // Only a hammer target becomes a selection. It is the single entry in m_targetPos, its own
      // marker is disabled and the shared marker moves onto it; cell (2, 3), for example, sits at
      // local (244, -366). Any other cell restores the backdrop and stops effects, leaving no
      // target.
      if( Const.Inst.IsEnableCountItemHammerTarget( m_blockList.list[ y , x ].csvBlockInfo ) )
      {
        FadeOutBgSkillOn();
        m_targetPos.Add( new Vector2( posX , posY ) );
        m_countItemPos[ y , x ].SetState( CountItemPos.State.Disable );
        m_countItemSelectPos.gameObject.SetActive( true );
        m_countItemSelectPos.Init( Const.SkillType.TapBlock );
        m_countItemSelectPos.transform.localPosition = new Vector3( x * 122 , -y * 122 , 0.0f );
      }
      else
      {
        InitBgSkillOn();
        SetStopEffect( skillType );
      }
    }
  }

  /// <summary>
  /// Disables every cell so no further pick is possible; colors and targets are left as they are.
  /// </summary>
  public void  SetGrenadeLaunchSelected()
  {
    for( int y = 0 ; y < MapHeight ; y++ )
    {
      for( int x = 0; x < MapWidth; x++ )
      {
        m_countItemPos[ y , x ].SetState( CountItemPos.State.Disable );
      }
    }
  }

  /// <summary>
  /// Writes every current target into the caller's targetList, changing that array. It then stops
  /// the demolition effect on each cell still false, so effects keep running only on cells the
  /// caller flagged or this list selected.
  /// </summary>
  public void  SetDemolitionManPressOffAndSelected( bool[ , ] targetList )
  {
    //押せないブロック押下状態から通常状態へ
    for( int i = 0 ; i < m_targetPos.Count ; i++ )
    {
      int x = (int)m_targetPos[i].x;
      int y = (int)m_targetPos[i].y;
      targetList[y,x] = true;
    }
    for( int y = 0 ; y < MapHeight ; y++ )
    {
      for( int x = 0; x < MapWidth; x++ )
      {
        if( targetList[ y , x ] == false )
        {
          m_countItemPos[y,x].StopTargetingEffect( Const.SkillType.DemolitionMan );
        }
      }
    }
  }

  /// <summary>座標リストの選択</summary>
  public void  SetDemolitionManSelectPos( int posX , int posY , int percent )
  {
    if( (int)m_lastSelectPos.x == posX && (int)m_lastSelectPos.y == posY) return;

    Const.BoxDemolitionManType targetType = Const.BoxDemolitionManType.None;
    // A cell counts only if it is a demolition target; its CSV demolition type then decides which
    // other cells join it.
    if( Const.Inst.IsEnableCountItemDemolitionTarget( m_blockList.list[ posY , posX ].csvBlockInfo ) )
    {
      targetType = (Const.BoxDemolitionManType)m_blockList.list[ posY , posX ].csvBlockInfo.demolitionManType;
    }

    // Only a miss resets the backdrop and stops all effects. On a hit the effects stay, so
    // SetDemolitionManTargeting can skip restarting them when the type is unchanged.
    SetSelectPosNone( targetType == Const.BoxDemolitionManType.None , Const.SkillType.DemolitionMan );
    m_lastSelectPos.x = posX;
    m_lastSelectPos.y = posY;
    if( targetType != Const.BoxDemolitionManType.None )
    {
      SetDemolitionManTargeting( posX , posY , percent , targetType );
    }
    else
    {
      beforeTargetType = Const.BoxDemolitionManType.None;
    }
  }

  /// <summary>
  /// Collects every other in-range cell of the same type into m_targetPos and randomly keeps only a
  /// share of them. The tapped cell is appended last, so it is never dropped. When reached through
  /// SetDemolitionManSelectPos, the list has just been cleared.
  /// </summary>
  public void  SetDemolitionManTargeting( int posX , int posY , int percent , Const.BoxDemolitionManType targetType )
  {
    FadeOutBgSkillOn();
    for( int y = 0 ; y < MapHeight ; y++ )
    {
      for( int x = 0; x < MapWidth; x++ )
      {
        if( posX == x && posY == y )
        {
          //タップした場所
          m_countItemPos[ y , x ].SetState( CountItemPos.State.Disable );
          // Effects restart only when the type differs from the previous selection, so re-tapping
          // within one type leaves them running.
          if( beforeTargetType != targetType )
          {
            m_countItemPos[ y , x ].PlayTargetingEffect( Const.SkillType.DemolitionMan );
          }
          m_countItemSelectPos.gameObject.SetActive( true );
          m_countItemSelectPos.Init( Const.SkillType.DemolitionMan );
          m_countItemSelectPos.transform.localPosition = new Vector3( x * 122 , -y * 122 , 0.0f );
        }
        else if( IsSameCountItemDemolitionManTarget( x , y , targetType) )
        {
          m_targetPos.Add( new Vector2( x , y ) );
          m_countItemPos[ y , x ].SetState( CountItemPos.State.Disable );
          if( beforeTargetType != targetType )
          {
            m_countItemPos[ y , x ].PlayTargetingEffect( Const.SkillType.DemolitionMan );
          }
        }
        else
        {
          if( beforeTargetType != targetType )
          {
            m_countItemPos[ y , x ].StopTargetingEffect( Const.SkillType.DemolitionMan );
          }
          m_countItemPos[ y , x ].SetState( CountItemPos.State.Disable );
        }
      }
    }
    // Shuffles, then sorts by row so smaller y comes first. The removal below drops entries from
    // the front, and the shuffle varies which cells within a row are dropped.
    BaseShuffle.ShuffleList<Vector2>( m_targetPos );
    m_targetPos.Sort( delegate( Vector2 x , Vector2 y) {  //昇順にソート
      return x.y.CompareTo( y.y );
    });

    // The tapped cell is counted through Count + 1. With 5 matches and percent 60, delCount =
    // ceil(6 × 0.4) = 3, leaving 2 plus the tapped cell; percent 100 drops none.
    int delCount = Mathf.CeilToInt( ( m_targetPos.Count+1 )* ( 1.0f - ( percent / 100.0f ) ) );

    // With no matches nothing is removed and only the tapped cell remains.
    if( m_targetPos.Count != 0 )
    {
      m_targetPos.RemoveRange( 0 , delCount );
    }
    m_targetPos.Add( new Vector2( posX , posY ) );

    beforeTargetType = targetType;
  }

  /// <summary>
  /// Rows 0 and MapHeight-1 never match, even when their block has the same type; other cells match
  /// through the CSV type comparison.
  /// </summary>
  public bool IsSameCountItemDemolitionManTarget( int posX , int posY , Const.BoxDemolitionManType targetType )
  {
    //画面の一番上と一番下は飛ばす
    if( posY == 0 || posY == MapHeight-1 ) return false;
    int x = posX;
    int y = posY;
    if( Const.Inst.IsSameCountItemDemolitionTarget( m_blockList.list[ y , x ].csvBlockInfo , targetType ) )
    {
      return true;
    }
    return false;
  }

  /// <summary>アニメーションの再生</summary>
  public void PlayAni( Const.SkillType skillType , GameObject effectDepthTop )
  {
    m_countItemSelectPos.PlayAni( skillType , effectDepthTop );
  }

  /// <summary>
  /// Selects the tapped cell plus, for each distance n from 1 to param00, a step of n in each of
  /// the first param01 directions. Rows outside 1 to 7 are ignored, which with MapHeight 9 excludes
  /// the top and bottom rows.
  /// </summary>
  public void  SetGrenadeLaunchSelectPos( int posX , int posY , Const.SkillType skillType , int param00 , int param01 )
  {
    if( (int)m_lastSelectPos.x == posX && (int)m_lastSelectPos.y == posY) return;

    //画面の一番上と一番下は飛ばす
    if( posY < 1 || posY > 7 ) return;

    FadeOutBgSkillOn();
    SetSelectPosNone( false , skillType );
    m_lastSelectPos.x = posX;
    m_lastSelectPos.y = posY;
    {
      m_countItemSelectPos.gameObject.SetActive( true );
      m_countItemSelectPos.Init( Const.SkillType.GrenadeLaunch );
      m_countItemSelectPos.transform.localPosition = new Vector3( posX * 122 , -posY * 122 , 0.0f );
      m_targetPos.Add( new Vector2( posX , posY ) );

      // Example: a tap on (3, 4) with param00 1 and param01 4 adds (3, 5), (4, 4), (3, 3) and (2,
      // 4). Positions off the grid stay in m_targetPos but are not colored below.
      for( int n = 1 ; n < param00+1 ; n++ )
      {
        for( int i = 0 ; i < param01 ; i++ )
        {
          Vector2 pos = new Vector2( posX , posY );
          pos += GetDirection( (Direction)i )*n;
          m_targetPos.Add( pos );
        }
      }

      for( int i = 0 ; i < m_targetPos.Count ; i++ )
      {
        int x = (int)m_targetPos[i].x;
        int y = (int)m_targetPos[i].y;
        if( x >= 0 && x < MapWidth && y >= 0 && y < MapHeight )
        {
          m_countItemPos[y,x].SetStateColor( Color.red );
        }
      }
    }
  }

  /// <summary>
  /// Only rows param00 to param01, inclusive, are accepted, and a selection is made only for a
  /// block that IsEnableCountItemGrinder accepts; the marker uses the GrenadeLaunch look. A
  /// rejected row leaves the earlier selection untouched, while an ineligible block clears it.
  /// </summary>
  public void  SetGrinderSelectPos( int posX , int posY , Const.SkillType skillType , int param00 , int param01 )
  {
    if( (int)m_lastSelectPos.x == posX && (int)m_lastSelectPos.y == posY) return;

    //範囲を越えたら飛ばす
    if( posY < param00 || posY > param01 ) return;

    FadeOutBgSkillOn();
    SetSelectPosNone( false , skillType );
    m_lastSelectPos.x = posX;
    m_lastSelectPos.y = posY;

    if( Const.Inst.IsEnableCountItemGrinder( m_blockList.list[ posY , posX ].csvBlockInfo ) )
    {
      m_countItemSelectPos.gameObject.SetActive( true );
      m_countItemSelectPos.Init( Const.SkillType.GrenadeLaunch );
      m_countItemSelectPos.transform.localPosition = new Vector3( posX * 122 , -posY * 122 , 0.0f );
      m_targetPos.Add( new Vector2( posX , posY ) );
    }
  }
}
