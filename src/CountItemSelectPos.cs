/*
 * Shows the single selection marker in the look of the active skill and plays its confirm
 * animation. Init hides every look, then enables either the TapBlock icon or the DemolitionMan
 * object, which GrenadeLaunch shares. PlayAni then swaps the icon for the tap animation or shows
 * the DemolitionMan effect, loading it on first use.
 */
using UnityEngine;

public class CountItemSelectPos : MonoBehaviour
{
  public GameObject   m_goTapBlock;
  public GameObject   m_goIconTapBlock;
  public TweenRotation  m_goTweenIconTapBlock;
  public Animator     m_goAniTapBlock;

  public GameObject   m_goDemolitionMan;
  private EffectParticle m_goDemolitionManEffect;

  public void Init( Const.SkillType skillType )
  {
    // Any skill without a case leaves the marker fully hidden.
    DisableAll();
    switch( skillType )
    {
      case Const.SkillType.TapBlock:  //カウントアイテム１
        m_goTapBlock.SetActive( true );
        m_goIconTapBlock.SetActive( true );
        m_goTweenIconTapBlock.ResetToBeginning();
        m_goAniTapBlock.gameObject.SetActive( false );
        break;
      case Const.SkillType.DemolitionMan:       //カウントアイテム５
      case Const.SkillType.GrenadeLaunch:       //カウントアイテム８
        m_goDemolitionMan.SetActive( true );
        // The effect exists only after PlayAni has loaded it, and it stays hidden until the next
        // PlayAni.
        if( m_goDemolitionManEffect != null )
        {
          m_goDemolitionManEffect.gameObject.SetActive( false );
        }
        break;
    }
  }

  /// <summary>アニメーションの再生</summary>
  public void PlayAni( Const.SkillType skillType , GameObject effectDepthTop )
  {
    switch( skillType )
    {
      case Const.SkillType.TapBlock:    //カウントアイテム１
        {
          m_goIconTapBlock.SetActive( false );
          m_goAniTapBlock.gameObject.SetActive( true );
          // Time 0 restarts the clip from its beginning on each call.
          m_goAniTapBlock.Play( "Ani_countitem_00" , -1 , 0.0f );
        }
        break;
      case Const.SkillType.DemolitionMan:       //カウントアイテム５
        {
          if( m_goDemolitionManEffect == null )
          {
            Const.Inst.LoadEffect( Const.EffectType.CountItemDemolitionManSelected , m_goDemolitionMan , effectDepthTop , out m_goDemolitionManEffect );
          }
          m_goDemolitionManEffect.gameObject.SetActive( true );
        }
        break;
    }
  }

  private void DisableAll()
  {
    m_goTapBlock.SetActive( false );
    m_goDemolitionMan.SetActive( false );
  }
}
