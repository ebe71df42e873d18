/*
 * A normal box whose face animator plays one of two clips at random; each pick schedules the next
 * one after that clip's interval of 1.5 or 2.5 seconds.
 */
using UnityEngine;

public class BlockBoxAttacked : BlockBoxNormal
{
	public Animator m_goAniFace;

	private float m_aniFaceNextTime;
	private string[] AniFaceName = { "Ani_block_box_attack_face_00", "Ani_block_box_attack_face_01" };
	private float[] AniFaceTime = { 1.5f, 2.5f };

	public override void Init(BlockList blockList, int x , int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);
		this.ShowFaceRandomAni();
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();

		// Zero means no face animation has been scheduled yet.
		if(m_aniFaceNextTime!=0f && Time.time>m_aniFaceNextTime)
		{
			ShowFaceRandomAni();
		}
	}

	void ShowFaceRandomAni()
	{
		int randIdx = Random.Range(0, AniFaceName.Length);
		m_aniFaceNextTime = Time.time + AniFaceTime[randIdx];

		if(m_goAniFace.isActiveAndEnabled)
		{
			m_goAniFace.Play(AniFaceName[randIdx]);
		}
	}
}
