/*
 * Play opens the tween; EndEffect hides the object.
 */
using UnityEngine;

public class EffectBlockDiscount : MonoBehaviour
{
  public TweenController m_tween;

  public void Play()
  {
    m_tween.PlayTweenOpenAnim();

  }

  public void EndEffect()
  {
    gameObject.SetActive( false );
  }
}
