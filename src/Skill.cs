public class Skill
{
	// Indexes of SkillData.GetParam.
	public enum Idx { Param1 = 1 }
}
