/*
 * Plays a sprite-sheet animation on a renderer's material by moving the main texture offset over a
 * grid of tiles, one tile every frameTime seconds. OnEnable restarts from frame 0, and LateUpdate
 * derives the frame from elapsed time. Loop wraps forever, while Times plays m_times cycles and
 * then holds the last frame.
 */
using UnityEngine;

public class UVAnimation : MonoBehaviour 
{
    private Renderer m_renderer;
    public enum Style
    {
        Times,
        Loop,
    }
    public Style m_stype = Style.Times;

    // tile_X, tile_Y, fps 가 놓여진 방식이 명확하지 않아 우선 고정시킵니다.
    public int m_uvTileY = 4;	// 가로 (현재 edit에서 4로 설정되어 있음)
    public int m_uvTileX = 4;	// 세로
    public float frameTime = 0.5f;	// 한프레임당 시간

	// 플레이 용
	public bool testSimulate;
	private Vector2 m_size = Vector2.zero;
	private bool   		m_play;
    public int			m_times		= 1;
    private float 		m_startTime;
    private int 		m_cycleTimes;
    private int 		m_currIndex;


	void Awake()
	{
		m_renderer = GetComponent<Renderer>();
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


        m_uvTileX = Mathf.Max(1, m_uvTileX);
        m_uvTileY = Mathf.Max(1, m_uvTileY);

        // Each tile covers 1 / columns by 1 / rows of the texture, and the counts are clamped to
        // at least 1 above so the division never hits zero.
        m_size.x = 1f/m_uvTileY;
        m_size.y = 1f/m_uvTileX;

        SetMaterial(0);
    }

    void LateUpdate()
    {
        if (!m_play)
            return;

        int MaxFrame = m_uvTileY * m_uvTileX;
        if (MaxFrame == 1)
            return;

        // 이 mesh에 관한 시작시간을 이용해서 어떤 frame의 텍스쳐를 사용해야 suittable한지 구함.
        int temp = (int)((Time.time-m_startTime)/frameTime);
        if (m_currIndex != temp)
        {
            if (temp >= MaxFrame)
            {
                // Moving the start time on by one full cycle makes later frame numbers count from
                // the new cycle.
                m_startTime += frameTime*MaxFrame;
                switch (m_stype)
                {
                    case Style.Loop:
                        temp %= MaxFrame;
                        break;
                    case Style.Times:
                        {
                            ++m_cycleTimes;
                            if (m_cycleTimes >= m_times)
                            {
                                temp = MaxFrame-1;
								Stop();
                            }
                            else
                            {
                                temp = 0;
                            }
                        }
                        break;
                }
            }

            SetMaterial(temp);
        }
    }


    // 원하는 frame의 texture를 만들어준다.
    void SetMaterial(int index)
    {
        m_currIndex = index;

        // Tiles run row by row from the top, with m_uvTileY as the column count: in a 4 x 4 grid,
        // index 6 gives column 2 and row 1, so the offset is (0.5, 1 - 0.25 - 0.25 = 0.5).
        int x = index % m_uvTileY;
        int y = index / m_uvTileY;
        Vector2 uv = new Vector2(x*m_size.x,1-m_size.y-y*m_size.y);

        m_renderer.material.SetTextureOffset("_MainTex", uv);
        m_renderer.material.SetTextureScale("_MainTex", m_size);
    }

    void Stop()
    {
        m_play = false;
    }
}
