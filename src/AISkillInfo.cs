/*
 * Plain data holder that pairs a skill id with a level and a lineY value.
 */
using UnityEngine;

public class AISkillInfo
{
	public int skillId;
	public int level;
	public int lineY;
}
