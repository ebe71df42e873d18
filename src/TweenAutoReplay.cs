using UnityEngine;

// Open 後自動播放的TweenAnim
public class TweenAutoReplay : MonoBehaviour
{
    private void Awake()
    {
        m_tweens = gameObject.GetComponents<UITweener> ();
    }

    private void OnEnable()
    {
        int max = m_tweens.Length;
        for (int i = 0; i < max; ++i)
        {
            // Awake has already filled m_tweens, so on each activation every tweener on this
            // object replays from its start.
            m_tweens [i].enabled = true;
            m_tweens [i].ResetToBeginning ();
        }
    }

    public UITweener[] m_tweens;
}
