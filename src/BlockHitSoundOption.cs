/*
 * Plain data holder that pairs hit sound settings with running counters and timestamps, with
 * public fields and no logic of its own.
 */
using UnityEngine;

public class BlockHitSoundOption 
{
	public float volumn = 1.0f;
	public float checkVolumnMin = 0.5f;

	public SoundManager.SoundHitType checkType = SoundManager.SoundHitType.Ver1_00;

	// 아래는 SoundManager에서 사용
	public float volumnSum = 0;
	public float lastPlayTime = 0;
	public int playingCount = 0;

	public int checkHitPlayingCount = 0;
	public int checkVolumnPercent = 0;

	public float checkIgnoreTime = 0;
}
