using UnityEngine;

// 상자 특수 블럭
public class BlockBoxSpecial : BlockBox
{
    // 하나의 특수 블럭은 오직 하나의 기능만 가짐.
    public Const.BoxSpecialType m_specialType;

    public Const.BoxSpecialType specialType
    {
        get { return m_specialType; }
    }

	// 최대 공 생성 수
	public virtual int GetCreateBallCount()
	{
		return 0;
	}
}
