using UnityEngine;

/// <summary>
/// A request and response job. Init marks it as waiting, and SetSuccess ends the wait with a
/// result. Callers poll isWaiting and isSuccess.
/// </summary>
public class GameServerJob
{
    protected GameServerManager.Callback m_callback;

    protected bool m_isWaiting;
    protected bool m_isSuccess;

    //-<FUNCTION>--------
    public GameServerJob()
    {
        m_isWaiting = false;
        m_isSuccess = false;
    }
    //-</FUNCTION>--------

    //-<INTERFACE>--------
    public GameServerManager.Callback callback { get { return m_callback; } set { m_callback = value; } }

    //외부 대기를 위해 public
    public virtual bool isWaiting { get { return m_isWaiting; } }
    public virtual bool isSuccess { get { return m_isSuccess; } }

    //내부 전달을 위해 protected
    protected virtual void SetSuccess(bool success)
    {   
        m_isWaiting = false;
        m_isSuccess = success;
    }

    //재사용을 위한 초기화
    public void Reset()
    {
        SetSuccess(false);
    }

    //실행을 위한 초기설정
    public virtual void Init(int param00 = 0, int param01 = 0, int param02 = 0, int param03 = 0)
    {
        m_isWaiting = true;
        m_isSuccess = false;
    }

    //패킷의 종류에 따른 처리
    public virtual void OnPacket(ReceivePacket packet)
    {

    }    
    //-</INTERFACE>--------
}
