/*
 * A lazily created singleton that holds the current game session index and the local slot. It
 * routes incoming packets to the GameStage slot 0–3 whose index each packet names, and it sends
 * outgoing game data only while a session is active. The test flag remaps slot 0 to slot 1 for
 * lose, disconnect and reconnect packets, but not for game data. Each handler reads fields in a
 * fixed order that must match the sender's layout.
 */
using UnityEngine;

public class GameSession
{
    static GameSession m_inst = null;
    static public GameSession Inst
    {
        get
        {
            if (m_inst == null)
            {
                m_inst = new GameSession();
            }
            return m_inst;
        }
    }


    /// <summary>
    /// -1 means no session; IsEnable checks only this field.
    /// </summary>
    int m_sessionIdx = -1;
    bool m_testPVPUserFFA1 = false;
    /// <summary>
    /// Not cleared by Reset; only InitSessionInfo changes it.
    /// </summary>
    int m_slotIdxMySelf = -1;

    public int sessionIdx
    {
        get { return m_sessionIdx; }
    }

    public int slotIdxMySelf
    {
        get { return m_slotIdxMySelf; }
    }

    GameSession()
    {
        Reset();
    }

    public void Reset()
    {
        m_sessionIdx = -1;
        m_testPVPUserFFA1 = false;
    }

    public bool IsEnable()
    {
        return m_sessionIdx != -1;
    }

    public void InitSessionInfo(int sessionIdx, int slotIdxMySelf, bool testPVPUserFFA1)
    {
        Reset();
        m_sessionIdx = sessionIdx;
        m_slotIdxMySelf = slotIdxMySelf;
        m_testPVPUserFFA1 = testPVPUserFFA1;
    }

    public void OnSendGameDataPacket(SendPacket packet)
    {
        // Outgoing packets are dropped without notice when no session is active.
        if (!IsEnable()) return;

        GameServerManager.Inst.SendPacket(packet);
    }

    public void OnRecvGameDataPacket(ReceivePacket packet)
    {
        // header는 받을때 읽어냄. 여기선 사용가능.
        int fromSlotIdx = packet.Decode1();
        // Only slot indices 0 to 3 are accepted.
        if (fromSlotIdx < 0 || fromSlotIdx >= 4)
        {
            Debug.LogError("[GameSession] Invalid SlotIdx:" + fromSlotIdx);
            return;
        }

        GameSlot slot = GameStage.Inst.gameSlots[fromSlotIdx];
        if (slot == null)
        {
            Debug.LogError("[GameSession] Invalid GameSlot SlotIdx:" + fromSlotIdx);
            return;
        }
        slot.AddReceivePacket(packet);
    }

    public void OnRecvLosePacket(ReceivePacket packet)
    {
        int idx = packet.Decode1();
        int actionState = packet.Decode1();        
        // The test flag moves slot 0 to slot 1 before the range check.
        if (m_testPVPUserFFA1 && idx==0) idx = 1;
        if (idx < 0 || idx >= 4)
        {
            Debug.LogError("[GameSession] Invalid SlotIdx:" + idx);
            return;
        }

        GameSlot slot = GameStage.Inst.gameSlots[idx];
        if (slot == null)
        {
            Debug.LogError("[GameSession] Invalid GameSlot SlotIdx:" + idx);
            return;
        }
        slot.ReceiveLosePacket(actionState);
    }

    public void OnRecvDisconnectPacket(ReceivePacket packet)
    {
        int idx = packet.Decode1();
        if (m_testPVPUserFFA1 && idx==0) idx = 1;
        if (idx < 0 || idx >= 4)
        {
            Debug.LogError("[GameSession] Invalid SlotIdx:" + idx);
            return;
        }

        GameSlot slot = GameStage.Inst.gameSlots[idx];
        if (slot == null)
        {
            Debug.LogError("[GameSession] Invalid GameSlot SlotIdx:" + idx);
            return;
        }
        slot.ReceiveDisconnectPacket(true);
    }

    public void OnRecvReconnectPacket(ReceivePacket packet)
    {
        int idx = packet.Decode1();
        // All five counts are read from the packet before the index is checked.
        int[] attackedCount = new int[4];
        for (int i = 0; i < 4; i++)
        {
            attackedCount[i] = (int)packet.Decode2();
        }
        int comboCount = (int)packet.Decode2();
        if (m_testPVPUserFFA1 && idx == 0) idx = 1;
        if (idx < 0 || idx >= 4)
        {
            Debug.LogError("[GameSession] Invalid SlotIdx:" + idx);
            return;
        }

        GameSlot slot = GameStage.Inst.gameSlots[idx];
        if (slot == null)
        {
            Debug.LogError("[GameSession] Invalid GameSlot SlotIdx:" + idx);
            return;
        }
        // Each of the four counts is synced with the same combo count, and then the disconnect
        // handler is called with false.
        for (int i = 0; i < 4; i++)
        {
            slot.SyncAttackedCount(i, attackedCount[i], comboCount);
        }

        slot.ReceiveDisconnectPacket(false);
    }

    public void OnRecvGameResult(ReceivePacket packet)
    {     
        // 남은 Slot의 Result를 계산해서 보낸다.
        for (int i=0; i<4; i++)
        {
            // Each slot's record is read in this order: state, index, result type, then four
            // Decode4 values. Records apply to slots 0 to 3 in packet order.
            GameSlot.State _state = (GameSlot.State)packet.Decode1();
            int _idx = packet.Decode1();
            int _resultType = packet.Decode1();
            int _scorePoint = (int)packet.Decode4();
            int _killCount = (int)packet.Decode4();
            int _totalGold = (int)packet.Decode4();
            int _mileagePoint = (int)packet.Decode4();

            GameStage.Inst.gameSlots[i].SetState(_state, _idx);
            GameStage.Inst.gameSlots[i].SetGameResult(_resultType, _scorePoint, _killCount, _totalGold, _mileagePoint);
        }

        // 골인 or 매치 종료 or 재접속 타임 초과 => 종료
        GameStage.Inst.gameStrategy.SetGameResult();
    }
    
    public bool OnReceiveReconnectSync(ReceivePacket packet)
    {
        // 게임이 시작된 륨 - 아직 게임 시작 전일 수 있다. 그 경우면 여기서 안읽힘.
        byte isStarted = packet.Decode1();
        // Only the value 1 counts as started; otherwise nothing more is read and false is
        // returned.
        bool result = isStarted == 1;

        //삭제할 플레이어는 게임에서 제외 안됨.
        if (result == true)
        {
            for (int i = 0; i < 4; i++)
            {
                int slot = i;
                int state = packet.Decode1();
                // A DELETED slot carries only its state, so its other fields are skipped and the
                // slot is left as it is.
                if (state == (int)GameSlot.State.DELETED)
                {
                    continue;
                }
                int attackedSlotIdx = packet.Decode1();
                int attackedCount = packet.Decode2();
                int comboCount = packet.Decode2();
                int timeTick = (int)packet.Decode4();

                // Converts milliseconds to seconds in floating point: 1500 becomes 1.5, where
                // integer division would give 1.
                float mirrorTime = 1.0f * timeTick / 1000;

                GameStage.Inst.gameSlots[slot].SetState((GameSlot.State)state, attackedSlotIdx);
                // Each slot's own index is passed as the first argument.
                GameStage.Inst.gameSlots[slot].SyncAttackedCount(i, attackedCount, comboCount);
                GameStage.Inst.gameSlots[slot].SetMirrorTime(mirrorTime);
            }
        }

        return result;
    }
}
