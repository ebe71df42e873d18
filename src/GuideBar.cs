using UnityEngine;

public class GuideBar : MonoBehaviour
{
	public static int SpriteLengthMin = 70;
	public static int LengthMax = 540;

	public UISprite m_goBarSprite;
	public UISprite m_goBarEffect;
	private int m_length;	// sprite의 데이터 길이가 아니라 하나의 블럭간 거리, sprite의 길이를 인위적으로 늘리고 줄이고 할 수 있어 실제 길이와 차이가 생긴다. 외부에서는 이 길이를 사용하도록 한다.

	public int length { get { return m_length; } }

	public void Reset()
	{
		if (m_goBarEffect != null)
		{
			m_goBarEffect.gameObject.SetActive(false);
		}
	}

	public void Init(int length, bool showEffect)
	{
		length = Mathf.Min(length, LengthMax);
		// sprite는 양쪽 끝 여백이 필요해 실제 길이를 길이와 일치시키면 끝점에 안개가 섞여 보여, 실제 길이를 늘리며 사용한다.
		int width = (int)(m_goBarSprite.drawingDimensions.z - m_goBarSprite.drawingDimensions.x);
		m_goBarSprite.SetDimensions(width, Mathf.Max(length, SpriteLengthMin));
		width = (int)(m_goBarEffect.drawingDimensions.z - m_goBarEffect.drawingDimensions.x);
		// The effect is 42 longer than the bar, e.g. length 100 gives an effect of 142.
		m_goBarEffect.SetDimensions(width, Mathf.Max(length + 42, SpriteLengthMin + 42));
		m_goBarEffect.gameObject.SetActive(showEffect);

		m_length = length;
	}
}
