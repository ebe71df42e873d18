/*
 * Requests a one-level upgrade of the skill whose id comes in param00. On success it deducts the
 * coin cost, upgrades the skill locally and saves. OnPacket reads the response in wire order and
 * reports the outcome through SetSuccess. Error codes send the player back to login.
 */
using UnityEngine;
using static Const;

public class GameServerReqSkillLevelUp : GameServerJob
{
	public GameServerReqSkillLevelUp(){}

	public override void Init(int param00=0, int param01=0, int param02=0, int param03=0)
	{
		base.Init(param00, param01, param02, param03);

		GameServerManager.Inst.SendReqSkillLevelUp(param00);
	}

	public override void OnPacket(ReceivePacket packet)
	{
		enGeneralServerPacket packetType = packet.packetType;
		switch (packetType)
		{
		case enGeneralServerPacket.ksResSkillLevelUp:
			{
				ErrRetCode rcode = (ErrRetCode)packet.Decode1();
				switch(rcode)
				{
				case ErrRetCode.kSuccess:
					{
						int serverTime = (int)packet.Decode4();
						int usedCoin = (int)packet.Decode4();

						int skillId = packet.Decode2();
						int toLevel = packet.Decode1();

						bool isModified = UserData.Inst.isModifiedForCheckSave;
						UserData.Inst.timestamp = serverTime;
						if (usedCoin > 0)
						{
							// The server reports the cost as a positive number, so it is negated
							// to subtract coins.
							UserData.Inst.UpdateCoinByServer(-usedCoin, LogCoin.UseSkillUpgrade);
						}
						// The client applies the upgrade itself. The server's toLevel is only
						// compared afterwards, and a mismatch is logged, not corrected.
						UserData.Inst.inven.UpgradeSkill(skillId);

						SkillData skillData = UserData.Inst.inven.GetSkillData(skillId);
						if (skillData.level != toLevel)
						{
							Debug.LogError(string.Format("[UserSkill] Server LevelUp is OK! but toLevel is Error({0}/{1})", toLevel, skillData.level));
						}

						UserData.Inst.Save();
						// The modified flag is compared after Save, and a difference is logged.
						if (isModified != UserData.Inst.isModifiedForCheckSave)
						{
							Debug.LogError(string.Format("[SkillPackGacha] Check Modified {0} != {1}", isModified, UserData.Inst.isModifiedForCheckSave));
						}

						SetSuccess(true);
					}
					break;
				case ErrRetCode.kErrTimeStamp:
				case ErrRetCode.kErrQuerySave:
				case ErrRetCode.kErrPriceSmall:
					{
						PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(98), StageManager.Inst.CallbackResetAndGotoLogin, false);
						SetSuccess(false);
					}
					break;
				default:
					{
						// Unlisted errors append the numeric code in parentheses after the generic
						// message.
						string text = string.Format("{0}({1})", ExLocalization.Instance.GetString(Const.StringKey(98)), (int)rcode);
						PopupManager.Inst.AddNoticeSimpleText(Notice.Type.Ok, text, StageManager.Inst.CallbackResetAndGotoLogin, false);
						SetSuccess(false);
					}
					break;
				}
			}
			break;
		default :
			break;
		}
	}
}
