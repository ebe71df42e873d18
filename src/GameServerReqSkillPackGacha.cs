/*
 * Buys a skill card pack on the server and applies the result: currency spent, free premium packs
 * used, tutorial and chapter rewards, and the cards drawn. Init records the pack type and extra
 * parameter, publishes itself through the static Inst, clears the previous results and sends the
 * request. On success the shuffled card list stays in resultList, so other code can read what was
 * drawn through Inst. Quest and achievement progress depend on the pack type.
 */
using UnityEngine;
using System.Collections.Generic;
using static Const;

public class GameServerReqSkillPackGacha : GameServerJob
{
	/// <summary>
	/// Init sets this to the most recent job, and nothing here clears it, so Inst may still point
	/// at a finished job.
	/// </summary>
	private static GameServerReqSkillPackGacha m_inst;
	private int m_param;
	private SkillPackType m_packType = SkillPackType.None;
	/// <summary>
	/// The list is reused across requests and cleared both when a request is sent and when a
	/// success response arrives.
	/// </summary>
	private List<CardPackResultData> m_resultList = new List<CardPackResultData>();

	public GameServerReqSkillPackGacha(){}

	public static GameServerReqSkillPackGacha Inst { get { return m_inst; } }

	public List<CardPackResultData> resultList { get { return m_resultList; } }

	public override void Init(int param00=0, int param01=0, int param02=0, int param03=0)
	{
		base.Init(param00, param01, param02, param03);
		m_inst = this;

		m_packType = (SkillPackType)param00;
		m_param = param01;

		m_resultList.Clear();
		GameServerManager.Inst.SendReqSkillPackGacha(m_packType, m_param);
	}

	public override void OnPacket(ReceivePacket packet)
	{
		enGeneralServerPacket packetType = packet.packetType;
		switch (packetType)
		{
		case enGeneralServerPacket.ksResSkillPackGacha:
			{
				ErrRetCode rcode = (ErrRetCode)packet.Decode1();
				switch(rcode)
				{
				case ErrRetCode.kSuccess:
					{
						int serverTime = (int)packet.Decode4();
						int usedCoin = (int)packet.Decode4();
						int usedCash = (int)packet.Decode4();
						int resultPremiumPack = packet.Decode2();
						int tutorialReward = packet.Decode1();
						int chapterId = (int)packet.Decode4();

						m_resultList.Clear();
						int resultCount = packet.Decode1();
						// Each entry is read in full before an unknown skill id is skipped, which
						// keeps the later entries aligned.
						for (int i=0; i<resultCount; i++)
						{
							int skillId = packet.Decode2();
							int skillCount = packet.Decode2();
							int addCoin = packet.Decode2();
							int hp = (int)packet.Decode4();

							CSVSkillInfo csvSkill = null;
							if (CSVManager.Inst.skillInfo.TryGetValue(skillId, out csvSkill) == false)
							{
								Debug.LogError(string.Format("[SkillPackGacha] Invalid SkillId({0})", skillId));
								continue;
							}

							bool isNew = (UserData.Inst.inven.GetSkillData(skillId) == null) ? true : false;

							CardPackResultData result = new CardPackResultData(csvSkill, skillCount, addCoin, isNew, hp);
							m_resultList.Add(result);
							Debug.LogWarning(string.Format("[SkillPackGacha] Idx:{0} SkillId:{1} ResultCount:{2}", i, skillId, skillCount));	//TEST
						}
						// The order is shuffled before the cards are applied and exposed through
						// resultList.
						BaseShuffle.ShuffleList<CardPackResultData>(m_resultList);

						bool isModified = UserData.Inst.isModifiedForCheckSave;
						UserData.Inst.timestamp = serverTime;
						if (usedCoin > 0)
						{
							// Spent coin, cash and premium packs arrive as positive numbers and
							// are negated here.
							UserData.Inst.UpdateCoinByServer(-usedCoin, LogCoin.UseBuyCardPack);
						}
						if (usedCash > 0)
						{
							UserData.Inst.UpdateCashByServer(-usedCash, LogCash.UseBuyCardPack);
						}
						if (resultPremiumPack > 0) 
						{
							UserData.Inst.UpdateFreePremiumPack(-resultPremiumPack);
						}
						// Only positive values record a tutorial reward or a rewarded chapter, so
						// zero means there is nothing to store.
						if(tutorialReward>0)
						{
							UserData.Inst.dynamic.tutorialReward = tutorialReward;
						}
						if (chapterId>0)
						{
							UserData.Inst.stageReward.AddRewardedChapter(chapterId);
						}
						

						//결과 저장
						for (int i=0; i<resultList.Count; i++)
						{
							CardPackResultData result = resultList[i];
							
							// Cards are applied in shuffled order, and swap coins are credited per
							// card.
							UserData.Inst.PurchaseSkillByServer(result.csv, result.addCount);
							
							if (result.addCoin > 0)
							{
								UserData.Inst.UpdateCoinByServer(result.addCoin, LogCoin.GetChangeCard);
							}
						}
						
						// Here the check runs after currency and cards are applied but before
						// Save.
						if (isModified != UserData.Inst.isModifiedForCheckSave)
						{
							Debug.LogError(string.Format("[SkillPackGacha] Check Modified {0} != {1}", isModified, UserData.Inst.isModifiedForCheckSave));
						}

						if (m_packType == SkillPackType.Free)
						{
							// A free pack uses up one of the remaining coin-pack draws, and the
							// count is clamped at zero.
							UserData.Inst.dynamic.cardPackCoinLeftCount--;
							if (UserData.Inst.dynamic.cardPackCoinLeftCount < 0)
								UserData.Inst.dynamic.cardPackCoinLeftCount = 0;
							
							UserData.Inst.AddQuest(QuestType.SkillCardPackGacha, 1, 0, 0, 0, 0);	//quest
							UserData.Inst.AddAchievement(AchievementType.SkillCardPackCoin);
						}
						else if (m_packType == SkillPackType.PurchaseByCash)
						{
							UserData.Inst.AddQuest(QuestType.SkillCardPackGacha, 1, (int)SkillPackIcon.Premium, 0, 0, 0);	//quest
							UserData.Inst.AddAchievement(AchievementType.SkillCardPackCash);
						}

						for (int i=0; i<resultList.Count; i++)
						{
							CardPackResultData result = resultList[i];
							
							// Card-get quest progress adds resultCount for each card, tagged by
							// skill type and grade.
							UserData.Inst.AddQuest(QuestType.SkillCardGet, result.resultCount, result.csv.skillType, result.csv.grade, 0, 0);	//quest
						}
						UserData.Inst.Save();

						UserData.Inst.SaveToServer();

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
						string text = string.Format(ExLocalization.Instance.GetString(Const.StringKey(178)), (int)rcode);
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
