/*
 * Wraps a prefab's particle systems so they can be played, restarted and stopped as one. Awake
 * instantiates m_prefab as a child, scales each system's start size by UIRoot.multiRatio and gives
 * every system a RenderQueueModifier. Play applies the looping, duplication and ignore-window
 * rules around m_playStartTime. Update advances systems by real time when time scale is ignored,
 * ends looping playback after m_playingTime and serves the m_showPlay trigger.
 */
using UnityEngine;
using System.Collections.Generic;

public class EffectParticle : MonoBehaviour
{
  private List<ParticleSystem> m_particle = new List<ParticleSystem>();

  //プレハブ
  public GameObject        m_prefab;

  //ループしているかどうか
  public bool              m_isLooping               = false;

  /// <summary>
  /// When set, Play fully restarts a looping effect that is already playing instead of only
  /// extending it.
  /// </summary>
  public bool              m_isLoopingPlayReset      = false;
  //複製して出す時間(複製開始の時間)
  public float             m_duplicationTime         = -1.0f;
  //複製して出す時間
  public float             m_duplicationIgnoreTime   = -1.0f;
  //再生時間
  public float             m_playingTime             = 0.0f;
  //再生開始時間
  private float            m_playStartTime           = 0.0f;

  /// <summary>
  /// Target and type handed to every RenderQueueModifier; changes take effect on the next
  /// InitRenderQ.
  /// </summary>
  public GameObject        m_goInitTarget            = null;

  public RenderQueueModifier.renderType  m_type      = RenderQueueModifier.renderType.none;

  private bool             m_play = false;

  //タイムスケール無視のパーティクルエフェクト
  public bool              m_ignoreTimeScale = false;
  //再生開始フラグ
  public bool              m_showPlay = false;

  private float            m_lastTime;

  /// <summary>
  /// 再生時間
  /// </summary>
  public float playingTime
  {
    set
    {
      m_playingTime = value;
    }
    get
    {
      return m_playingTime;
    }
  }

  public GameObject goInitTarget
  {
    set
    {
      m_goInitTarget = value;
    }
    get
    {
      return m_goInitTarget;
    }
  }

  public RenderQueueModifier.renderType type
  {
    set
    {
      m_type = value;
    }
    get
    {
      return m_type;
    }
  }



  private void Awake()
  {
    LoadPrefab();
    InitRenderQ();
  }

  void OnDisable()
  {
    Stop();
  }

  private void LoadPrefab()
  {
    GameObject goEffect = NGUITools.AddChild( gameObject , m_prefab );

    if( goEffect == null )
    {
      return;
    }
    // AddChild places the child at the parent's origin, so the prefab's own local transform is
    // copied back.
    goEffect.transform.localPosition = m_prefab.transform.localPosition;
    goEffect.transform.localRotation = m_prefab.transform.localRotation;
    goEffect.transform.localScale = m_prefab.transform.localScale;

    ParticleSystem[] ps = goEffect.GetComponentsInChildren<ParticleSystem>();
    for( int i = 0 ; i < ps.Length ; i++ )
    {
      ps[i].startSize *= UIRoot.multiRatio;
    }
    m_particle.AddRange( ps );
  }

  public void InitRenderQ()
  {
    for( int i = 0 ; i < m_particle.Count ; i++ )
    {
      // Reuses a modifier already on the system, or adds one.
      RenderQueueModifier rq = m_particle[ i ].gameObject.GetComponent<RenderQueueModifier>();
      if( rq == null )
      {
        rq = m_particle[ i ].gameObject.AddComponent<RenderQueueModifier>();
      }
      rq.target = m_goInitTarget;
      rq.type = m_type;
    }
  }

  public void Play()
  {
    if( m_particle.Count == 0 )
    {
      return;
    }
    // A looping effect that is already playing only has its start time moved to now, which pushes
    // back the m_playingTime cut-off in Update.
    if( m_isLooping && m_play && !m_isLoopingPlayReset )
    {
      m_playStartTime = Time.time; //エフェクト再生開始時間を更新
      return;
    }

    //ダブらし時間が有効なら
    if( m_duplicationTime > 0.0f )
    {
      bool isPlaying = false;
      for( int i = 0 ; i < m_particle.Count ; i++ )
      {
        if( m_particle[ i ].isPlaying )
        {
          isPlaying = true;
          break;
        }
      }

      //まだ流れている間なら
      if( isPlaying )
      {
        // Example: with duplication time 0.5, last start at 10.0 and Play at 10.8, passed is 0.8.
        // Each system restarts pre-advanced by 0.5 s, and the start time becomes 10.3. Calls made
        // while playing and within the duplication time are ignored.
        float passedTime = Time.time - m_playStartTime;
        // 複製時間を越えていたら、強制的に降らせる
        if( passedTime > m_duplicationTime )
        {
          m_playStartTime = Time.time - m_duplicationTime;
          for( int i = 0 ; i < m_particle.Count ; i++ )
          {
            m_particle[ i ].Simulate( m_duplicationTime , true , true );
            m_particle[ i ].Play();
          }
        }
        return;
      }
    }

    //ダブらし再生無視時間が有効なら
    //これの計算は1つ目のだけでいい
    if( m_duplicationIgnoreTime > 0.0f )
    {
      // Calls sooner than this after the last start are ignored.
      float passedTime = Time.time - m_playStartTime;
      if( passedTime < m_duplicationIgnoreTime )
      {
        return;
      }
    }

    m_play = true;
    m_playStartTime = Time.time; //エフェクト再生開始時間を更新

    for( int i = 0 ; i < m_particle.Count ; i++ )
    {
      // Resets the real-time reference that Update uses for stepping independent of time scale.
      m_lastTime = Time.realtimeSinceStartup;
      // Simulate with restart true rewinds each system to time zero before it plays.
      m_particle[ i ].Simulate( 0.0f , true , true );
      m_particle[ i ].Play();
    }
  }

  public void Stop()
  {
    if( m_particle == null )
    {
      Debug.LogError( "[EffectParticle] m_particle is null, "+this.gameObject.name );
      return;
    }
    m_play = false;
    if( m_particle.Count == 0 )
    {
      return;
    }
    for( int i = 0 ; i < m_particle.Count ; i++ )
    {
      m_particle[ i ].Stop();
    }
  }

  void Update()
  {
    if( m_particle.Count == 0 ) return;

    //タイムスケール無視のパーティクルエフェクトなら
    if( m_play && m_ignoreTimeScale )
    {
      // Steps each system by real elapsed time without restarting, so it keeps moving even when
      // the time scale is zero.
      float elapsedTime = Time.realtimeSinceStartup - m_lastTime;
      for( int i = 0 ; i < m_particle.Count ; i++ )
      {
        m_particle[ i ].Simulate( elapsedTime , true , false );
      }
      m_lastTime = Time.realtimeSinceStartup;
    }

    // Looping effects with a positive m_playingTime stop and deactivate once that long has passed
    // since the last start.
    if( m_isLooping && m_playingTime > 0.0f )
    {
      float passed = Time.time - m_playStartTime;
      if( passed > m_playingTime )
      {
        Stop();
        gameObject.SetActive( false );
      }
    }

    // One-shot trigger: setting m_showPlay makes the next Update refresh render queues and play.
    if( m_showPlay )
    {
      m_showPlay = false;
      InitRenderQ();
      Play();
    }
  }

  //再生中か
  public bool IsPlaying()
  {
    if( m_particle.Count == 0 ) return false;
    for( int i = 0 ; i < m_particle.Count ; i++ )
    {
      if( m_particle[ i ].isPlaying )
      {
        return true;
      }
    }
    return false;
  }
}
