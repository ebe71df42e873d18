/*
 * Scrolls a material's main texture offset from 0 to 1 over each duration along x, y or both,
 * starting again each period. Loop scrolls indefinitely. Times stops after m_times periods and
 * puts the offset back to zero.
 */
using UnityEngine;

public class UVAnimationScrollTextures : MonoBehaviour 
{
	public enum Style
	{
		Times,
		Loop,
	}
	public Style m_stype = Style.Times;

	public enum FrameDirectionX
	{
		None,
		Left,
		Right,
	}
	public FrameDirectionX m_frameX = FrameDirectionX.None;

	public enum FrameDirectionY
	{
		None,
		Up,
		Down,
	}
	public FrameDirectionY m_frameY = FrameDirectionY.None;

	public float duration = 0.5f;	// 한프레임당 시간

	// 플레이 용
	private Material m_material;
	public bool testSimulate;
	private bool   		m_play;
	public int			m_times		= 1;
	private float 		m_startTime;
	private int 		m_cycleTimes;


	void Awake()
	{
		m_material = GetComponent<Renderer>().material;
	}

	void OnEnable()
	{
		Reset();
	}

	void Reset()
	{
		m_play = true;
		m_cycleTimes = 0;
		m_startTime = Time.time;

		SetOffset(Vector2.zero);
	}

	void LateUpdate()
	{
		if( null == m_material )
			return ;

		if (!m_play)
         	return;

		// 변화를 주지 않겠음
		if( m_frameX == FrameDirectionX.None &&
			m_frameY == FrameDirectionY.None )
		{
			return ;
		}

        // Without this guard the loop below would never end, because subtracting zero never brings
        // the elapsed time below it.
        if (duration == 0)
            return;

		float tempCalcTime = Time.time-m_startTime;
		// Consumes whole periods, so a long frame gap can count several cycles at once; what
		// remains is the time into the current period.
		while(tempCalcTime >= duration)
		{
			tempCalcTime -= duration;
			m_startTime += duration;

			switch (m_stype)
			{
				case Style.Loop:
					break;
				case Style.Times:
				{
					++m_cycleTimes;
					if (m_cycleTimes >= m_times)
					{
						 SetOffset(Vector2.zero);
						Stop();
						return ;
					}
				}
				break;
			}
		}

		// m_frameX, m_frameY에 관한 값으로 offset을 만든다.
		Vector2 offset = Vector2.zero;

		// With duration 0.5 and 0.2 s into a period, Right gives 0.4 and Left 0.6; Up and Down
		// follow the same pattern on y.
		switch(m_frameX)
		{
		case FrameDirectionX.Left:	offset.x = 1f - tempCalcTime/duration;	break;
		case FrameDirectionX.Right:	offset.x = tempCalcTime/duration;	break;
		case FrameDirectionX.None:	break;
		}

		switch(m_frameY)
		{
		case FrameDirectionY.Up:	offset.y = tempCalcTime/duration;	break;
		case FrameDirectionY.Down:	offset.y = 1f - tempCalcTime/duration;	break;
		case FrameDirectionY.None:	break;
		}

		// offset을 적용시킨다
		SetOffset(offset);
	}

	void SetOffset(Vector2 offset)
	{
		m_material.mainTextureOffset = offset;
	}

	void Stop()
	{
		m_play = false;
	}
}
