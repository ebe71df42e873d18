/*
 * Plays game audio through pools of AudioSource children cloned from one prefab under a parent at
 * Awake: a ring of sound-effect sources, one background-music source and a separate ring of
 * block-hit sources. PlaySfx looks up a sound row by type, prunes and enforces a per-key limit on
 * concurrent plays, then starts the clip on the next idle effect source and returns that source's
 * index, which StopSfx and IsPlayingSfx take back. Block hits are dropped if they come too soon
 * after the last one, and their volume drops as more hit sounds are in flight. Each hit source's
 * WaitAndCallback reports back through OnCallbackHitSoundEnd so the in-flight count and volume sum
 * shrink again. Pause, mute and enable toggles act on the music and effect sources but not on the
 * hit ring.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Cached instance, filled on first use of Inst.
    /// </summary>
    private static SoundManager m_inst = null;

    public GameObject m_parentAudio = null;
    public GameObject m_prefabAudio = null;
    public AudioClip m_audioLogo = null;
    public float m_volumnLogo = 0f;
    /// <summary>
    /// Number of effect sources created in Awake; this fixes capacity, so PlaySfx returns -1 once
    /// this many effects are playing at the same time.
    /// </summary>
    public int m_audioSfxCount = 5;

    /// <summary>
    /// Where the next search for an idle effect source starts; it is moved past each source used,
    /// so reuse rotates around the pool.
    /// </summary>
    private int m_audioSfxIdx = 0;
    private List<AudioSource> m_audioSfx = new List<AudioSource>();
    /// <summary>
    /// Maps a sound's key to the effect-source indices currently playing it, only for sounds whose
    /// maxCount is above zero; PlaySfx prunes entries whose sources have stopped.
    /// </summary>
    private Dictionary<int, List<int>> m_checkCountList = new Dictionary<int, List<int>>();

    private AudioSource m_audioBgm = null;
    /// <summary>
    /// Size of the block-hit ring; hit sources are reused in strict order, so once the ring wraps a
    /// new hit takes over the oldest source.
    /// </summary>
    public int m_audioHitCount = 10;

    public enum SoundHitType
    {
        BBTAN,
        Ver1_00,
        Max,
    }

    /// <summary>
    /// Shared hit-playback state: last accepted time, ignore interval, in-flight count, current
    /// volume and volume sum.
    /// </summary>
    private BlockHitSoundOption m_hitOption = new BlockHitSoundOption();
    /// <summary>
    /// Indexed by hitOption.checkType cast to int, so it needs an entry for every value used there.
    /// </summary>
    public AudioClip[] m_blockHit = null;

    private List<AudioSource> m_audioHit = new List<AudioSource>();
    private List<WaitAndCallback> m_audioHitCallback = new List<WaitAndCallback>();
    private int m_audioHitIdx = 0;
    
    /// <summary>
    /// Finds the GameObject named "SoundManager" on first access and caches its component; if no
    /// object has that name, GetComponent is called on null and throws.
    /// </summary>
    public static SoundManager Inst
    {
        get
        {
            if (m_inst == null)
            {
                GameObject go = GameObject.Find("SoundManager");
                m_inst = go.GetComponent<SoundManager>();
            }
            return m_inst;
        }
    }

    public BlockHitSoundOption hitOption { get { return m_hitOption; } }

    /// <summary>
    /// Builds every pool before any play call; the prefab must carry an AudioSource, and the hit
    /// sources also need a WaitAndCallback.
    /// </summary>
    private void Awake()
    {
        for( int i=0; i<m_audioSfxCount; ++i )
        {
            GameObject goAudioSfx = NGUITools.AddChild(this.m_parentAudio, m_prefabAudio);
            goAudioSfx.name = string.Format("AudioSfx_{0:00}", i);
            m_audioSfx.Add(goAudioSfx.GetComponent<AudioSource>());
        }

        GameObject goAudioBgm = NGUITools.AddChild(this.m_parentAudio, m_prefabAudio);
        goAudioBgm.name = "AudioBgm";
        m_audioBgm = goAudioBgm.GetComponent<AudioSource>();

        for( int i=0; i<m_audioHitCount; ++i )
        {
            GameObject goAudioHit = NGUITools.AddChild(this.m_parentAudio, m_prefabAudio);
            goAudioHit.name = string.Format("AudioHit_{0:02}", i);
            m_audioHit.Add(goAudioHit.GetComponent<AudioSource>());
            m_audioHitCallback.Add(goAudioHit.GetComponent<WaitAndCallback>());
        }
    }

    /// <summary>
    /// Takes an index returned by PlaySfx; out-of-range values, including the -1 of a refused play,
    /// are ignored.
    /// </summary>
    public void StopSfx(int index)
    {
        if( index < 0 || index >= m_audioSfx.Count )
            return;

        m_audioSfx[index].Stop();
    }

    public bool IsPlayingSfx(int index)
    {
        if (index < 0 || index >= m_audioSfx.Count)
            return false;

        return m_audioSfx[index].isPlaying;
    }

    /// <summary>
    /// Time of the last "all sources busy" error; zero means the next one may be logged.
    /// </summary>
    private float timePlaySfxOverLog = 0f;
    /// <summary>
    /// Clears the log time 5 seconds after it was set, so the busy error is written at most once
    /// per 5 seconds.
    /// </summary>
    private void LateUpdate()
    {
        if (timePlaySfxOverLog > 0f && (Time.time - timePlaySfxOverLog) > 5f)
        {
            timePlaySfxOverLog = 0f;
        }
    }

    /// <summary>
    /// Returns the effect-source index used, or -1 when effects are off, the type has no row, the
    /// key's limit is reached or every source is busy.
    /// </summary>
    public int PlaySfx(Const.SoundType type)
    {
        if (!UserData.Inst.userStuff.sfxOn)
            return -1;

        CSVSoundInfo soundInfo;
        if (!CSVManager.Inst.soundInfo.TryGetValue((int)type, out soundInfo))
        {
            Debug.LogError("[Sound] invalid SoundType : " + type);
            return -1;
        }

        // 중복 체크.. Disable되지 않으면? 소리는 날 수 있게-_-
        if (m_checkCountList.Count > 0)
        {
            // Drops indices whose sources have stopped, then keys left with no indices; keys are
            // collected first because the Dictionary can't be changed while it is being
            // enumerated.
            List<int> removeList = new List<int>();
            foreach (var pair in m_checkCountList)
            {
                List<int> checkIndexList = pair.Value;
                for( int i=0; i<checkIndexList.Count; ++i )
                {
                    int checkIdx = checkIndexList[i];
                    if (!m_audioSfx[checkIdx].isPlaying)
                    {
                        checkIndexList.RemoveAt(i);
                        // Steps back because RemoveAt shifts the next entry into slot i.
                        --i;
                    }
                }

                if( checkIndexList.Count == 0 )
                    removeList.Add(pair.Key);
            }

            for( int i=0; i<removeList.Count; ++i )
                m_checkCountList.Remove(removeList[i]);
        }

        List<int> checkList;
        // Example: with maxCount 2 and two sources still playing this key, a third call is
        // refused; maxCount 0 means no limit.
        if ( soundInfo.maxCount > 0 &&
            m_checkCountList.TryGetValue(soundInfo.key, out checkList) &&
            checkList.Count >= soundInfo.maxCount )
        {
            return -1;
        }
        // 중복체크 -----end

        int findIdx = -1;
        // Checks each source once, starting at m_audioSfxIdx; with 5 sources and a start of 3 the
        // order is 3, 4, 0, 1, 2.
        for (int i = 0; i < m_audioSfx.Count; ++i)
        {
            int idx = (m_audioSfxIdx + i) % m_audioSfx.Count;
            if (!m_audioSfx[idx].isPlaying)
            {
                findIdx = idx;
                break;
            }
        }

        if (findIdx == -1)
        {
            if (timePlaySfxOverLog == 0f)
            {
                timePlaySfxOverLog = Time.time;
                Debug.LogError("[Sound] m_audioSfx is playing All!!");
            }
            return -1;
        }
        m_audioSfxIdx = findIdx;

        // Stops the chosen source before swapping its clip, volume and loop flag.
        m_audioSfx[m_audioSfxIdx].Stop();
        m_audioSfx[m_audioSfxIdx].clip = soundInfo.clip;
        m_audioSfx[m_audioSfxIdx].volume = soundInfo.volumn;
        m_audioSfx[m_audioSfxIdx].loop = soundInfo.loop;
        m_audioSfx[m_audioSfxIdx].Play();

        // 중복체크를 위한 카운트..
        if (soundInfo.maxCount > 0)
        {
            // Records the index under the key so later calls count it toward maxCount.
            if (m_checkCountList.TryGetValue(soundInfo.key, out checkList))
                checkList.Add(m_audioSfxIdx);
            else
            {
                checkList = new List<int>();
                checkList.Add(m_audioSfxIdx);
                m_checkCountList.Add(soundInfo.key, checkList);
            }
        }

        int retIdx = m_audioSfxIdx;
        // The next search starts after the source just used, wrapping to zero.
        ++m_audioSfxIdx;
        if (m_audioSfxIdx >= m_audioSfx.Count)
            m_audioSfxIdx = 0;

        return retIdx;
    }

    /// <summary>
    /// Always stops the current music; the default SoundType value means silence. The clip and
    /// settings are assigned even when music is off, so SetEnableBgm(true) can later play them.
    /// </summary>
    public void PlayBgm(Const.SoundType type)
    {
        m_audioBgm.Stop();
        if (type == default(Const.SoundType))
            return;

        CSVSoundInfo soundInfo;
        if ( !CSVManager.Inst.soundInfo.TryGetValue((int)type, out soundInfo)  )
        {
            Debug.LogError("[Sound] invalid SoundType : " + type);
            return;
        }

        m_audioBgm.clip = soundInfo.clip;
        m_audioBgm.volume = soundInfo.volumn;
        m_audioBgm.loop = soundInfo.loop;

        if (!UserData.Inst.userStuff.bgmOn)
            return;
            
        m_audioBgm.Play();
    }

    /// <summary>
    /// Resuming calls Play on the music only when music is on, and touches the effect sources only
    /// when effects are on.
    /// </summary>
    public void SetPause(bool pause)
    {
        if (pause)
        {
            m_audioBgm.Pause();
            for (int i = 0; i < m_audioSfx.Count; ++i)
            {
                m_audioSfx[i].Pause();
            }
        }
        else
        {
            if (UserData.Inst.userStuff.bgmOn)
                m_audioBgm.Play();

            if (UserData.Inst.userStuff.sfxOn)
            {
                for (int i = 0; i < m_audioSfx.Count; ++i)
                {
                    // UnPause resumes a paused source where it left off; only looping sources are
                    // resumed.
                    if( m_audioSfx[i].loop )
                        m_audioSfx[i].UnPause();
                }
            }
        }
    }

    /// <summary>
    /// Plays whatever clip PlayBgm last assigned, without checking the user's music setting.
    /// </summary>
    public void SetEnableBgm(bool enable)
    {
        if (enable)
            m_audioBgm.Play();
        else
            m_audioBgm.Stop();
    }

    /// <summary>
    /// Disabling stops every effect source and restarts the rotation at zero.
    /// </summary>
    public void SetEnableSfx(bool enable)
    {
        if (enable)
        {
        }
        else
        {
            for (int i = 0; i < m_audioSfx.Count; ++i)
                m_audioSfx[i].Stop();
            m_audioSfxIdx = 0;
        }
    }


    /// <summary>
    /// Ignores a hit that comes within checkIgnoreTime of the last accepted one, measured with
    /// RealTime.time.
    /// </summary>
    public void PlaySoundBlockHit()
    {
        float time = RealTime.time;
        if ((time - m_hitOption.lastPlayTime) <= m_hitOption.checkIgnoreTime)
            return;
        m_hitOption.lastPlayTime = time;

        PlayAudioClipHit(m_blockHit[(int)m_hitOption.checkType]);
    }

    private void PlayAudioClipHit(AudioClip clip)
    {
        // hitCount = playingCount / checkHitPlayingCount and volume = max(checkVolumnMin, (100 -
        // checkVolumnPercent * hitCount) / 100); with a threshold of 4, a 10 percent step and 9 in
        // flight, hitCount is 2 and volume 0.8. With a threshold of zero or less the stored volume
        // is kept.
        if (m_hitOption.checkHitPlayingCount > 0)
        {
            int hitCount = 0;
            if (m_hitOption.playingCount >= m_hitOption.checkHitPlayingCount)
                hitCount = m_hitOption.playingCount / m_hitOption.checkHitPlayingCount;

            float percent = (100f - (1f * m_hitOption.checkVolumnPercent * hitCount)) / 100f;
            float volumn = Mathf.Max(m_hitOption.checkVolumnMin, percent);
            if (volumn != m_hitOption.volumn)
            {
                m_hitOption.volumn = volumn;
            }
        }

        // The hit ring rotates strictly instead of searching for an idle source, so it takes the
        // slot even if that source is still playing.
        m_audioHit[m_audioHitIdx].Stop();
        m_audioHit[m_audioHitIdx].clip = clip;
        m_audioHit[m_audioHitIdx].volume = m_hitOption.volumn;
        m_audioHit[m_audioHitIdx].Play();

        // The count and sum added here are taken off by OnCallbackHitSoundEnd; the callback is
        // given the clip length and this volume, so the same amount is subtracted.
        m_hitOption.playingCount++;
        hitOption.volumnSum += m_hitOption.volumn;
        m_audioHitCallback[m_audioHitIdx].SetCallback(clip.length, m_hitOption.volumn, OnCallbackHitSoundEnd);

        m_audioHitIdx++;
        if (m_audioHitIdx >= m_audioHit.Count)
            m_audioHitIdx = 0;
    }

    /// <summary>
    /// Static so it can be handed over as a callback; it reaches the shared state through Inst.
    /// </summary>
    public static void OnCallbackHitSoundEnd(float volumn)
    {
        Inst.hitOption.playingCount--;
        Inst.hitOption.volumnSum -= volumn;
    }


    /// <summary>
    /// Reads the effect setting straight from the stored "StuffSfxOn" key, defaulting to on, and
    /// plays on the current rotation slot without checking whether it is busy.
    /// </summary>
    public void PlaySfxLogo()
    {
        int logoIsOn = SecurityPlayerPrefs.GetInt("StuffSfxOn", 1);
        bool isOn = (logoIsOn == 1) ? true : false;

        if (isOn)
        {
            m_audioSfx[m_audioSfxIdx].Stop();
            m_audioSfx[m_audioSfxIdx].clip = m_audioLogo;
            m_audioSfx[m_audioSfxIdx].volume = m_volumnLogo;
            m_audioSfx[m_audioSfxIdx].loop = false;
            m_audioSfx[m_audioSfxIdx].Play();
            m_audioSfxIdx++;
        }
    }

    /// <summary>
    /// Hit sources are not muted here.
    /// </summary>
    public void SetMute(bool mute)
    {
        m_audioBgm.mute = mute;
        for (int i = 0; i < m_audioSfx.Count; ++i)
            m_audioSfx[i].mute = mute;
    }
}
