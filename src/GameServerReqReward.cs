/*
 * Requests a reward of one kind (attendance, quest, achievement or grade-up) and applies what the
 * server grants to local user data. Init takes the kind from param00 and forwards the other three
 * parameters unchanged. OnPacket reads the response strictly in wire order: a result code, the
 * server time, the echoed kind, a block specific to that kind, then coin, cash and premium-pack
 * amounts and a list of skill cards. Each kind's block picks the log tags, pack type and popup
 * icons from its CSV row. The shared tail then updates currency and cards, queues popups and saves
 * locally and to the server.
 */
using UnityEngine;
using System.Collections.Generic;
using static Const;

public class GameServerReqReward : GameServerJob
{
	/// <summary>
	/// Holds the kind sent in the request. It is kept only to compare with the kind the server
	/// echoes back.
	/// </summary>
	RewardType m_rewardType = RewardType.Reward_None;

	public GameServerReqReward(){}

	public override void Init(int param00=0, int param01=0, int param02=0, int param03=0)
	{
		base.Init(param00, param01, param02, param03);

		m_rewardType = (RewardType)param00;
		GameServerManager.Inst.SendReqReward(m_rewardType, param01, param02, param03);
	}
	
	public override void OnPacket(ReceivePacket packet)
	{
		enGeneralServerPacket packetType = packet.packetType;
		switch (packetType)
		{
		case enGeneralServerPacket.ksResReward:
			{
				// Only kSuccess carries a payload, so on any error code no further bytes are read.
				ErrRetCode rcode = (ErrRetCode)packet.Decode1();
				switch(rcode)
				{
				case ErrRetCode.kSuccess:
					{
						int serverTime = (int)packet.Decode4();
						// These defaults stay in place when the kind is unknown or its CSV row is
						// missing, and the popups then use None or empty icon names.
						LogCoin logCoin = LogCoin.None;
						LogCash logCash = LogCash.None;
						ItemCategory category = ItemCategory.None;
						SkillPackType skillPackType = SkillPackType.None;
						SkillPackIcon skillPackIcon = SkillPackIcon.None;
						string iconName = string.Empty;
						string glowIconName = string.Empty;

						RewardType resRewardType = (RewardType)packet.Decode1();
						// A mismatch is only logged. Decoding continues with the kind the server
						// sent, because the bytes that follow are laid out for that kind.
						if (m_rewardType != resRewardType)
						{
							Debug.LogError(string.Format("[GameServerReqReward] Invalid RewardType {0}/{1}", m_rewardType, resRewardType));
						}

						switch (resRewardType)
						{
						case RewardType.Reward_Attend:
							{
								logCoin = LogCoin.GetAttendReward;
								logCash = LogCash.GetAttendReward;
								skillPackType = SkillPackType.RewardByAttend;

								int startDate = (int)packet.Decode4();
								int endDate = (int)packet.Decode4();
								int lastDate = (int)packet.Decode4();
								int rewardCount = packet.Decode2();

								// rewardCount is one-based while the CSV reward rows are
								// zero-based. For example, a count of 3 looks up index 2.
								int index = rewardCount-1;
								CSVAttendDate csvAttdate = CSVManager.Inst.GetAttendDate(startDate, endDate);
								CSVAttendReward csvAttendReward = CSVManager.Inst.GetAttendReward(startDate, endDate, index);
								if (csvAttdate == null || csvAttendReward == null)
								{
									Debug.LogError(string.Format("[GameServerReqReward] Invalid AttendDate({0}, {1}, {2})", startDate, endDate, index));
								}
								else
								{
									category = (ItemCategory)csvAttendReward.itemCategory;
									// Skill and card-pack rows keep their icon enum in itemIndex,
									// and coin rows use the Free icon. Cash and item rows name
									// image assets instead. Any other category keeps the defaults.
									if (csvAttendReward.itemCategory == (int)ItemCategory.Skill || csvAttendReward.itemCategory == (int)ItemCategory.CardPack)
									{
										skillPackIcon = (SkillPackIcon)csvAttendReward.itemIndex;
									}
									else if (csvAttendReward.itemCategory == (int)ItemCategory.Coin)
									{
										skillPackIcon = SkillPackIcon.Free;
									}
									else if (csvAttendReward.itemCategory == (int)ItemCategory.Cash || csvAttendReward.itemCategory == (int)ItemCategory.Item)
									{
										iconName = csvAttendReward.iconName;
										glowIconName = csvAttendReward.iconGlowName;
									}
								}

								// The attendance window is stored even when the CSV lookup failed,
								// so local state follows the server either way.
								UserData.Inst.userEvent.attendData.startDate = startDate;
								UserData.Inst.userEvent.attendData.endDate = endDate;
								UserData.Inst.userEvent.attendData.lastDate = lastDate;
								UserData.Inst.userEvent.attendData.rewardCount = rewardCount;
							}
							break;
						case RewardType.Reward_Quest:
							{
								logCoin = LogCoin.GetQuestReward;
								logCash = LogCash.GetQuestReward;
								skillPackType = SkillPackType.RewardByQuest;

								int questType = packet.Decode1();
								int levelIdx = packet.Decode1();
								int skillPackResultCount = (int)packet.Decode4();
								int startTimestamp = (int)packet.Decode4();

								CSVQuestInfo csv = null;
								// Quest rewards are keyed by levelIdx. If there is no row, the
								// icons and category stay at their defaults.
								if (CSVManager.Inst.questInfo.TryGetValue(levelIdx, out csv))
								{
									category = (ItemCategory)csv.itemCategory;
									if (csv.itemCategory == (int)ItemCategory.Skill || csv.itemCategory == (int)ItemCategory.CardPack)
									{
										skillPackIcon = (SkillPackIcon)csv.itemIndex;
									}
									else if (csv.itemCategory == (int)ItemCategory.Cash || csv.itemCategory == (int)ItemCategory.Item)
									{
										iconName = csv.iconName;
										glowIconName = csv.iconGlowName;
									}
								}

								// 퀘스트 한번이라도 보상시 더이상 보상 시작 시간 갱신 하지 않도록 서버로 보낸 시간이 같을 때만 보상처리 합니다.
								if (UserData.Inst.dynamic.todayDate == startTimestamp)
								{
									QuestData questData = UserData.Inst.userEvent.GetQuest(questType);
									questData.isRewardedByServer = true;
								}
							}
							break;
						case RewardType.Reward_Achieve:
							{
								logCoin = LogCoin.GetAttendReward;
								logCash = LogCash.GetAttendReward;
								skillPackType = SkillPackType.RewardByAttend;

								int achieveType = packet.Decode1();
								int levelIdx = packet.Decode1();
								int hp = (int)packet.Decode4();

								// A missing achievement record means local data disagrees with the
								// server, so a notice sends the player back to login. The rest of
								// the packet is still decoded.
								AchievementData achievementData = UserData.Inst.userEvent.GetAchievementData((AchievementType)achieveType);
								if (achievementData == null)
								{
									Debug.LogError("[GameServerJob] Invalid AchievementData : "+achieveType);
									PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(98), StageManager.Inst.CallbackResetAndGotoLogin, false);
								}
								else
								{
									CSVAchievementInfo csv = achievementData.csv;
									if (csv != null)
									{
										category = (ItemCategory)csv.itemCategory;
										if (csv.itemCategory == (int)ItemCategory.Skill || csv.itemCategory == (int)ItemCategory.CardPack)
										{
											skillPackIcon = (SkillPackIcon)csv.itemIndex;
										}
										else if (csv.itemCategory == (int)ItemCategory.Coin)
										{
											skillPackIcon = SkillPackIcon.Free;
										}
										else if (csv.itemCategory == (int)ItemCategory.Cash || csv.itemCategory == (int)ItemCategory.Item)
										{
											iconName = csv.iconName;
											glowIconName = csv.iconGlowName;
										}
									}

									// The stored level index is replaced with the one the server
									// returned.
									achievementData.idx = levelIdx;
								}
							}
							break;
						case RewardType.Reward_GradeUp:
							{
								logCoin = LogCoin.GetGradeUpReward;
								logCash = LogCash.GetGradeUpReward;
								skillPackType = SkillPackType.RewardByGradeUp;

								int gradeRewardCount = packet.Decode1();
								// The count includes the reward just granted, so its row is at
								// count minus one. For example, a count of 1 reads row 0.
								int idx = gradeRewardCount - 1;
								CSVGradeRewardInfo csv = CSVManager.Inst.gradeRewardInfo[idx];
								if (csv != null)
								{
									category = (ItemCategory)csv.itemCategory;
									if (csv.itemCategory == (int)ItemCategory.Skill || csv.itemCategory == (int)ItemCategory.CardPack)
									{
										skillPackIcon = (SkillPackIcon)csv.itemIndex;
									}
									else if (csv.itemCategory == (int)ItemCategory.Coin)
									{
										skillPackIcon = SkillPackIcon.Free;
									}
									else if (csv.itemCategory == (int)ItemCategory.Cash || csv.itemCategory == (int)ItemCategory.Item)
									{
										iconName = csv.iconName;
										glowIconName = csv.iconGlowName;
									}
								}
								// The new count is saved at once, and the shared tail below saves
								// again after applying currency and cards.
								UserData.Inst.pvp.gradeRewardCount = gradeRewardCount;
								UserData.Inst.Save();
							}
							break;
						default:
							Debug.LogError(string.Format("[GameServerReqReward] Invalid RewardType {0}", resRewardType));
							break;
						}

						// These fields follow the kind-specific block. For an unrecognized kind no
						// block is read before them.
						int usedCoin = (int)packet.Decode4();
						int usedCash = (int)packet.Decode4();
						int resultPremiumPack = packet.Decode2();

						// 스킬팩
						List<CardPackResultData> resultList = new List<CardPackResultData>();
						// Each card entry holds three two-byte values (skill id, count, bonus
						// coin) and one four-byte value. An entry with an unknown skill id is
						// skipped only after all its bytes are read, so the stream stays aligned.
						int resultCount = packet.Decode1();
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
							
							// isNew is decided before the loop below adds the cards, so it
							// reflects the inventory as it was before this reward.
							bool isNew = (UserData.Inst.inven.GetSkillData(skillId) == null) ? true : false;
							
							CardPackResultData result = new CardPackResultData(csvSkill, skillCount, addCoin, isNew, hp);
							resultList.Add(result);
							Debug.LogWarning(string.Format("[SkillPackGacha] Idx:{0} SkillId:{1} ResultCount:{2}", i, skillId, skillCount));	//TEST
						}
						// The order is randomized before anything is applied or shown. The
						// single-skill popup below shows whichever card ends up last.
						BaseShuffle.ShuffleList<CardPackResultData>(resultList);

						// This snapshots the modified flag. It is compared again after both saves,
						// and any difference is logged as an error.
						bool isModified = UserData.Inst.isModifiedForCheckSave;
						UserData.Inst.timestamp = serverTime;
						if (usedCoin > 0)
						{
							// Reward amounts are grants and are passed unchanged, whereas the
							// gacha job negates the amounts it spends.
							UserData.Inst.UpdateCoinByServer(usedCoin, logCoin);
							PopupManager.Inst.AddPopup(new RewardItemParam(PopupManager.PopupType.RewardItemPopup, usedCoin, false, iconName, glowIconName, null), false);
						}
						if (usedCash > 0)
						{
							UserData.Inst.UpdateCashByServer(usedCash, logCash);
							PopupManager.Inst.AddPopup(new RewardItemParam(PopupManager.PopupType.RewardItemPopup, usedCash, true, iconName, glowIconName, null), false);
						}
						if (resultPremiumPack > 0)
						{
							// Free premium packs are added, and a notice formats the count into a
							// localized message.
							UserData.Inst.UpdateFreePremiumPack(resultPremiumPack);
							string text = string.Format(ExLocalization.Instance.GetString(Const.StringKey(180)), resultPremiumPack);
							PopupManager.Inst.AddNoticeSimpleText(Notice.Type.Ok, text, null, false);
						}

						if (resultList.Count > 0)
						{
							//결과 저장
							for (int i=0; i<resultList.Count; i++)
							{
								CardPackResultData result = resultList[i];
								
								// Each card's count goes into the inventory, and any bonus coin
								// from the card is credited separately.
								UserData.Inst.PurchaseSkillByServer(result.csv, result.addCount);

								if (result.addCoin > 0)
								{
									UserData.Inst.UpdateCoinByServer(result.addCoin, LogCoin.GetChangeCard);
								}

								UserData.Inst.AddQuest(QuestType.SkillCardGet, result.resultCount, result.csv.skillType, result.csv.grade, 0, 0);	//quest
							}

							// A Skill-category reward shows only the last card of the shuffled
							// list. Any other category shows the whole list with the pack type and
							// icon chosen above.
							if (category == Const.ItemCategory.Skill)
							{
								PopupManager.Inst.AddPopup(new GetSkillCardParam(PopupManager.PopupType.GetSkillCardPopup, resultList[resultList.Count-1], null), false);
							}
							else
							{
								// The cast requires the first lobby page to be the shop page.
								PageShop pageShop = (PageShop)LobbyStage.Inst.pageList.pageList[0];	//ShopPage Inst는 여기만 있음
								PopupManager.Inst.AddPopup(new CardPackResultParam(PopupManager.PopupType.CardPackResult, resultList, skillPackType, skillPackIcon, pageShop, null), false);
							}
						}
						// User data is saved locally first and then pushed to the server.
						UserData.Inst.Save();

						UserData.Inst.SaveToServer();
						
						if (isModified != UserData.Inst.isModifiedForCheckSave)
						{
							Debug.LogError(string.Format("[GetReward] Check Modified {0} != {1}", isModified, UserData.Inst.isModifiedForCheckSave));
						}

						SetSuccess(true);
					}
					break;
				// These three codes show a fixed notice and reset to login. Any other code shows a
				// notice with the numeric code formatted in.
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
						string text = string.Format(ExLocalization.Instance.GetString(Const.StringKey(258)), (int)rcode);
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
