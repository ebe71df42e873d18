using UnityEngine;


// Texture 切換 Animation
public class TextureAnimation : MonoBehaviour {

    public UITexture m_goTexture;			// animation 을 사용하고 싶은 UITexture.
    public Texture2D[] m_texture;			// animation 에 사용하는 Texture.
    public int m_nextTextureFrame;			// 다음의 Texture 까지의 frame.
    public bool m_loop;						// loop 재생 합니다
    public int m_loopWaitFrame;             // loop 에서 다음까지의 시간

    private int m_textureIdx;				// 현제 표시되어 Texture 의 인덱스
    private int m_frame;					// 다음의 프레임 변경에 때까지의 시간.
    private bool m_isPlay;					// 애니메이션 재생 허가.

    /// <summary>
    /// Runs on every activation and restarts from the first texture, so m_texture must hold at
    /// least one entry.
    /// </summary>
    void OnEnable() {
        InitTexture();
    }

    // 시작을 해서 최초의 Texture 번호로 되돌아갑니다.
    // Animation 시작 scene 로드, Player Active 시 등의 초기화를 실시합니다.
    private void InitTexture() {
        // 최초 texture 로 되돌아갑니다
        m_textureIdx = 0;

        // 애니메이션 간격 설정
        m_frame = m_nextTextureFrame;

        // 최초의 texure 표시
        m_goTexture.mainTexture = m_texture[m_textureIdx];

        // play 허가
        m_isPlay = true;
    }
    public void Play() {
        InitTexture();
    }

    // 다음의 texture 표시
    private void SetNextTexture() {
        m_textureIdx++;

        // 할당과 애니메이션 종료 확인.
        if (m_textureIdx >= m_texture.Length) {
			// loop 의 경우 최초로 돌아갑니다.
			if(!m_loop) {
				m_isPlay = false;
			} else {
                 this.Play();
			 }
			return;
        }

        m_goTexture.mainTexture = m_texture[m_textureIdx];

		// 프레임 설정
		m_frame = m_nextTextureFrame;

        // 마지막 texture 일 경우 다음 을 설정
		if(m_textureIdx == m_texture.Length-1) {
			// The last texture holds longer before looping or stopping. With m_nextTextureFrame 3
			// and m_loopWaitFrame 10 it shows for 13 fixed steps.
			m_frame += m_loopWaitFrame;
		}
    }

    void FixedUpdate() {
        if (m_isPlay) {
            // Counts fixed steps, not rendered frames. m_nextTextureFrame must be at least 1, or
            // the count passes zero and never advances.
            m_frame--;

            // 간격 frame 일 경우 다음의 Texture 표시.
            if (m_frame == 0) {
                SetNextTexture();
            }
        }
    }
}
