/*
 * Plays a set of tweens together with particle effects that each start after their own delay.
 * EffectUI.Play resets every effect, records the start time and opens all tweens; each Update then
 * checks which effects' wait has passed. EffectUIParticle starts its effect once and flags itself
 * so it does not start again until Reset.
 */
using UnityEngine;
using System;

[Serializable]
public class EffectUIParticle
{
   public EffectParticle  m_goEffect;
   public float           m_waitTime;
   private bool           m_isPlay;

   public bool isPlay
   {
     get{ return m_isPlay; }
   }

   public void Reset()
   {
     m_goEffect.Stop();
     m_goEffect.gameObject.SetActive( false );
     m_isPlay = false;
   }

   public void CheckAndPlay( float waitTime )
   {
     // The comparison is strict, and elapsed time is 0 at the moment Play runs, so only a negative
     // m_waitTime starts immediately.
     if( waitTime > m_waitTime )
     {
       m_isPlay = true;
       m_goEffect.gameObject.SetActive( true );
       m_goEffect.Play();
     }
   }
}

public class EffectUI : MonoBehaviour
{
  public TweenController[]  m_goTween;
  public EffectUIParticle[] m_goEffect;
  private float             m_playTime;

  private void OnDisable()
  {
    Reset();
  }

  private void Reset()
  {
    m_playTime = 0.0f;
    for( int i = 0 ; i < m_goEffect.Length ; i++ )
    {
      m_goEffect[i].Reset();
    }
  }

  public void Play()
  {
    Reset();
    m_playTime = Time.time;
    for( int i = 0 ; i < m_goTween.Length ; i++ )
    {
      m_goTween[i].PlayTweenOpenAnim();
    }
    CheckAndPlayEffect();
  }

  private void Update()
  {
    CheckAndPlayEffect();
  }

  private void CheckAndPlayEffect()
  {
    // Zero means not playing; Reset and OnDisable set it.
    if( m_playTime > 0.0f )
    {
      float passed = Time.time - m_playTime;
      for( int i = 0 ; i < m_goEffect.Length ; i++ )
      {
        if( !m_goEffect[i].isPlay )
        {
          m_goEffect[i].CheckAndPlay( passed );
        }
      }
    }
  }

  /// <summary>
  /// Returns the longest open-tween length; particle delays are not included.
  /// </summary>
  public float GetPlayingTime()
  {
    float time = 0.0f;
    for( int i = 0 ; i < m_goTween.Length ; i++ )
    {
      time = Mathf.Max( time , m_goTween[i].GetPlayingTimeOpenAnim() );
    }
    return time;
  }
}
