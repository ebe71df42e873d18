/*
 * Holds app-level settings: a 60 fps target set in Awake, screen sleep control applied now or
 * after a delay, and focus and pause tracking. Focus changes are passed to UserData.ConnectLog,
 * and regaining focus after more than 600 seconds away logs a warning and reloads the login scene
 * through StageManager.
 */
using UnityEngine;

public class SystemManager : MonoBehaviour
{
    private static SystemManager m_inst = null;
    public static SystemManager Inst
    {
        get
        {
            if (m_inst == null)
            {
                GameObject go = GameObject.Find("SystemManager");
                m_inst = go.GetComponent<SystemManager>();
            }
            return m_inst;
        }
    }

    private bool m_nextNoSleep = false;
    private float m_nextNoSleepTime = 0f;

    private const float CheckPauseTime = 600f;
    private float m_pauseTime = 0f;

    private bool m_isPauseApplication = false;
    public bool isPauseApplication { get { return m_isPauseApplication; } }


    private void Awake()
    {
        Application.targetFrameRate = 60;
        m_isPauseApplication = false;
    }

    private void LateUpdate()
    {
        // Applies the delayed sleep setting once its time has passed; SetNoSleep clears the time,
        // so it fires only once.
        if (m_nextNoSleepTime > 0f && Time.time > m_nextNoSleepTime)
            SetNoSleep(m_nextNoSleep);
    }

    public void SetNoSleep(bool noSleep)
    {
        if (noSleep)
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        else
            Screen.sleepTimeout = SleepTimeout.SystemSetting;

        m_nextNoSleep = false;
        m_nextNoSleepTime = 0f;
    }

    /// <summary>
    /// Schedules SetNoSleep(noSleep) changeTime seconds ahead on scaled Time.time; a later call
    /// replaces the pending one.
    /// </summary>
    public void SetTimeNoSpeed(bool noSleep, float changeTime)
    {
        m_nextNoSleep = noSleep;
        m_nextNoSleepTime = Time.time + changeTime;
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        UserData.Inst.ConnectLog(hasFocus);

        if (!hasFocus)
        {
            // m_pauseTime of zero means no loss of focus is pending.
            m_pauseTime = RealTime.time;
        }
        else if( m_pauseTime > 0f )
        {
            // Example: focus lost at 100 s and regained at 750 s gives 650, above 600, so the app
            // returns to login.
            if (RealTime.time - m_pauseTime > CheckPauseTime)
            {
                Debug.LogWarning(string.Format("[System] OnApplicationFocus Too long hasFocus(false) Time:{0:f2}", RealTime.time - m_pauseTime));
                StageManager.Inst.CallbackGotoLogin(0);
            }
            m_pauseTime = 0f;
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        m_isPauseApplication = pauseStatus;
    }
}
