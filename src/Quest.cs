/// <summary>
/// Quest types that show a skill name or the play-time gauge colour in QuestItem; numbered after
/// Const.QuestType.
/// </summary>
public class Quest
{
	public enum Type { NormalWinWithSkillCnt = 101, RankWinWithSkillCnt, RankPlayTime }
}
