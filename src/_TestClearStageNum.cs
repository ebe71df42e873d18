/*
 * Holds labels that nothing in this class reads. In its first LateUpdate it calls
 * NGUITools.DestroyImmediate on its own GameObject, so it removes itself and its children at
 * runtime.
 */
using UnityEngine;

public class _TestClearStageNum : MonoBehaviour 
{
    public UILabel m_goClearStageNum;
	public UILabel m_goTimeScaleNum;

    public UILabel m_goSoundType;
    public UILabel m_goSoundIgnoreTime;
    public UILabel m_goSoundVolumnBallCount;
    public UILabel m_goSoundVolumnDiscountPercent;
    public UILabel m_goSoundVolumnMin;

    public UILabel m_goBlurInterPolation;
    public UILabel m_goBlurDownSample;
    public UILabel m_goBlurIteration;

    private void LateUpdate()
    {
        NGUITools.DestroyImmediate(gameObject);
    }
}
