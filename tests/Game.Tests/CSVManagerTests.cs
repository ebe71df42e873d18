using System.Collections.Generic;
using Xunit;

public class CSVManagerTests
{
	static CSVManager Loaded()
	{
		Engine.Reset();
		CSVManager.Inst.Load();
		return CSVManager.Inst;
	}

	[Fact]
	public void LoadReadsEveryTableFromTheResourcesWithNoError()
	{
		CSVManager csv = Loaded();

		Assert.Empty(Engine.Errors);
		// A rough check that the tables were not read as empty: more than five stages, and more
		// than one stage group and chapter.
		Assert.True(csv.stageNumMax > 5 && csv.stageTableGroup.Count > 1 && csv.chapterInfo.Count > 1);
		// There must be one grade reward row for each EloGrade value below Max.
		Assert.Equal((int)Const.EloGrade.Max, csv.gradeRewardInfo.Count);
		// The SkillLvMax keys are laid out one per grade, starting at SkillLvMax_Normal, so adding
		// skill.grade to that key picks the key for the skill's grade; each skill's levelMax must
		// equal that value.
		foreach (CSVSkillInfo skill in csv.skillInfo.Values)
			Assert.Equal(skill.levelMax, (int)csv.GetSystemValue(CSVSystemValue.Key.SkillLvMax_Normal + skill.grade));
		Assert.All(csv.questInfoGroup, group => Assert.NotEmpty(group));
		// The tutorial game mode must have at least one PVP stage row.
		Assert.NotEmpty(csv.stagePVPTable[(int)Const.GameMode.Tutorial]);
		Assert.NotNull(csv.GetAttendDateToday());
	}

	[Fact]
	public void ARandomBlockComesFromItsGroupAndEveryBlockOfTheGroupComes()
	{
		CSVManager csv = Loaded();
		List<CSVBlockInfo> group = csv.blockGroup[Const.BlockType.Box];
		// The group needs more than one block, or the coverage check at the end would prove
		// nothing.
		Assert.True(group.Count > 1);

		HashSet<CSVBlockInfo> drawn = new HashSet<CSVBlockInfo>();
		// 300 draws must all have the Box type and between them hit every block of the group, so a
		// block that can never be drawn fails the test.
		for (int i = 0; i < 300; i++)
		{
			CSVBlockInfo block = csv.GetBlockInfoRandom(Const.BlockType.Box);
			Assert.Equal((int)Const.BlockType.Box, block.blockType);
			drawn.Add(block);
		}
		Assert.Equal(group.Count, drawn.Count);
	}

	[Fact]
	public void TheAILevelOfAnEloIsTheRatingLevelWhoseRangeHoldsIt()
	{
		CSVManager csv = Loaded();
		CSVAILevelInfo first = csv.GetAILevelInfo(0);

		// These values sit on both sides of the first level's upper edge. eloNumMax is exclusive,
		// so eloNumMax - 1 stays in the first level and eloNumMax moves on, which the NotEqual
		// check below confirms. 50000 is far past the table, and it must still land in a range
		// that holds it.
		foreach (int elo in new[] { 0, first.eloNumMax - 1, first.eloNumMax, 1234, 2999, 50000 })
		{
			CSVAILevelInfo info = csv.GetAILevelInfo(elo);
			Assert.InRange(elo, info.eloNumMin, info.eloNumMax - 1);
			// Per the assertion message, rating levels have keys below 95.
			Assert.True(info.key < 95, "a rating level, not a beginner or tutorial one");
		}
		Assert.NotEqual(first, csv.GetAILevelInfo(first.eloNumMax));
		// Called with a Key instead of a rating, the lookup must give back the row with that very
		// key.
		Assert.Equal((int)CSVAILevelInfo.Key.Tutorial02, csv.GetAILevelInfo(CSVAILevelInfo.Key.Tutorial02).key);
	}

	[Fact]
	public void TheAttendanceRewardOfADayIsThatDayOfThePeriodsGroup()
	{
		CSVManager csv = Loaded();
		CSVAttendDate today = csv.GetAttendDateToday();
		List<CSVAttendReward> rewards = csv.GetAttendRewardToday();

		// Today's period must hold at least seven reward rows.
		Assert.True(rewards.Count >= 7);
		for (int idx = 0; idx < rewards.Count; idx++)
		{
			// Looking up each index with today's start and end dates must return the same object
			// as GetAttendRewardToday, its idx must equal its position, and its key must be the
			// one that the date row's GetRewardIdx names.
			CSVAttendReward reward = csv.GetAttendReward(today.startDate, today.endDate, idx);
			Assert.Same(rewards[idx], reward);
			Assert.Equal(idx, reward.idx);
			Assert.Equal(today.GetRewardIdx(idx), reward.key);
		}
		// An index past the end gives null. So does an end date one day off, so the lookup matches
		// on both dates, not just on the start.
		Assert.Null(csv.GetAttendReward(today.startDate, today.endDate, rewards.Count));
		Assert.Null(csv.GetAttendReward(today.startDate, today.endDate + 1, 0));
	}

	[Fact]
	public void TheSkillCountAndPriceOfALevelAreReadFromTheGradesRun()
	{
		CSVManager csv = Loaded();
		float lv1 = csv.GetSystemValue(CSVSystemValue.Key.SkillCount_Lv1_Rare);
		float lv2 = csv.GetSystemValue(CSVSystemValue.Key.SkillCount_Lv2_Rare);

		// Level 0 needs no cards. Level n needs the sum of the grade's SkillCount_Lv1 through Lvn
		// values, e.g. Rare level 2 needs lv1 + lv2, each value truncated to int after adding.
		Assert.Equal(0, csv.GetSkillCountForLevel(Const.SkillGrade.Rare, 0));
		Assert.Equal((int)lv1, csv.GetSkillCountForLevel(Const.SkillGrade.Rare, 1));
		Assert.Equal((int)(lv1 + lv2), csv.GetSkillCountForLevel(Const.SkillGrade.Rare, 2));
		// The Epic total must be the same at levels 3 and 9, so no cards are added for Epic levels
		// past 3.
		Assert.Equal(csv.GetSkillCountForLevel(Const.SkillGrade.Epic, 3), csv.GetSkillCountForLevel(Const.SkillGrade.Epic, 9));

		// The price to go up from level n is the ToLv(n+1) system value: Rare at level 1 reads
		// ToLv2, and Normal at level 4 reads ToLv5.
		Assert.Equal((int)csv.GetSystemValue(CSVSystemValue.Key.SkillCardLevelUpPrice_ToLv2_Rare), csv.GetSkillLevelUpPrice(Const.SkillGrade.Rare, 1));
		Assert.Equal((int)csv.GetSystemValue(CSVSystemValue.Key.SkillCardLevelUpPrice_ToLv5_Normal), csv.GetSkillLevelUpPrice(Const.SkillGrade.Normal, 4));
		Assert.Empty(Engine.Errors);
	}
}
