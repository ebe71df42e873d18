/*
 * Plays a dragon attack that launches one fire per configured target and then discounts blocks.
 * PlayAttack starts the UpdateDragonAttack coroutine, which shows the animation, waits 0.7 s and
 * sends each DragonFire toward its m_targetPos entry 0.1 s apart. It then waits 1 s, applies
 * m_discountPercent to the listed block boxes and waits until no fire is playing. Stop, also run
 * on disable, hides everything and clears isPlaying so another attack can start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Dragon : MonoBehaviour
{
  private BlockList m_blockList;
  public Animator   m_ani;

  //開始地点
  public GameObject m_goStartPos;

  public GameObject m_prefabDragonFire;

  //終了地点
  public Vector3[] m_targetPos;

  private bool m_isPlaying;
  private int m_discountPercent;

  private List<DragonFire> m_fireList = new List<DragonFire>();

  public bool isPlaying
  {
    get{ return m_isPlaying; }
  }

  private void Awake()
  {
    m_ani.gameObject.SetActive( false );
    // One pooled fire per target position, so m_fireList[i] always flies to m_targetPos[i].
    for( int i = 0 ; i < m_targetPos.Length ; i++ )
    {
      GameObject go = NGUITools.AddChild( gameObject , m_prefabDragonFire );
      DragonFire newObj = go.GetComponent<DragonFire>();
      newObj.gameObject.SetActive( false );
      m_fireList.Add( newObj );
    }
  }

  private void OnDisable()
  {
    Stop();
  }

  public void PlayAttack( BlockList blockList , int discountPercent )
  {
    m_blockList = blockList;
    // A second call while playing is refused, although the block list has already been replaced.
    if( m_isPlaying )
    {
      Debug.LogError( "[Dragon] Already Playing!!" );
      return;
    }
    m_isPlaying = true;
    m_discountPercent = discountPercent;
    StartCoroutine( "UpdateDragonAttack" );
  }

  private IEnumerator UpdateDragonAttack()
  {
    m_ani.gameObject.SetActive( true );
    m_ani.Play( "Ani_block_dragon" , -1 , 0.0f );
    yield return new WaitForSeconds( 0.7f );
    SoundManager.Inst.PlaySfx( Const.SoundType.BoxDragonFire );

    for( int i = 0 ; i < m_fireList.Count ; i++ )
    {
      Vector3 worldPos = m_goStartPos.transform.position;
      // The start point is read from its world position each time and converted into this object's
      // local space before being passed to Init.
      Vector3 startPos = transform.InverseTransformPoint( worldPos );
      m_fireList[i].gameObject.SetActive( true );
      m_fireList[i].Init( m_blockList , startPos , m_targetPos[i] );
      yield return new WaitForSeconds( 0.1f );
    }

    // With 3 fires, the discount lands about 0.7 + 3 × 0.1 + 1.0 = 2.0 s after the attack starts.
    yield return new WaitForSeconds( 1.0f );
    {
      List<BlockInfo> blockBoxList = m_blockList.GetBlockBoxNormalEnableList( 0 , 6 , 0 , 8 );
      for( int i=0 ; i < blockBoxList.Count ; i++ )
      {
        int x = (int)blockBoxList[i].block.posInBlockList.x;
        int y = (int)blockBoxList[i].block.posInBlockList.y;
        m_blockList.SetBlockDiscountPercent( x , y , m_discountPercent , false );
      }

      yield return null;

      while( true )
      {
        bool isPlaying = false;
        for( int i=0 ; i < m_fireList.Count ; i++ )
        {
          if( m_fireList[ i ].isPlaying )
          {
            isPlaying = true;
            break;
          }
        }
        if( !isPlaying )
        {
          break;
        }
        yield return null;
      }
      Stop();
    }
  }

  public void Stop()
  {
    m_isPlaying = false;
    m_discountPercent = 0;

    m_ani.gameObject.SetActive( false );
    for( int i = 0 ; i < m_fireList.Count ; i++ )
    {
      m_fireList[i].gameObject.SetActive( false );
    }
  }
}
