/*
 * Forwards drags on this object to one of two scroll views, a horizontal one and a vertical one,
 * picking the view once per touch from the first few drag events. OnDrag sums the deltas until
 * dragTickCount events have arrived, then compares the weighted sums and presses the winning view.
 * Later drags and mouse scrolls go to that view until OnPress(false) releases it and clears the
 * state. Awake logs an error for any view whose movement does not match its slot.
 */
using UnityEngine;

/// <summary>
/// 这是个新自定义系列 用于水平与竖直两个ScrollView滑动 当两个都满足条件时 选择准确滑动的那个
/// </summary>
[AddComponentMenu("NGUI/Interaction/Drag Scroll View Double")]
public class UIDragScrollViewDouble : MonoBehaviour {

    /// <summary>
    /// These multipliers are shared by all instances. Vertical motion counts 1.5 times, so a drag
    /// must be clearly horizontal to pick the horizontal view.
    /// </summary>
    public static float m_horizontalDeltaMulti = 1;
    public static float m_verticalDeltaMulti = 1.5f;
	// 被刷 水平
	public UIScrollView scrollViewHorizontal;

    // 被刷 竖直
    public UIScrollView scrollViewVertical;

    [HideInInspector][SerializeField] UIScrollView draggablePanel;
    Transform mTrans;
    UIScrollView mScroll;

    int currTickCount = 0;
    int dragTickCount = 2;
    Vector2 deltaAll = new Vector2();

    // 确认 如果不好的话 报警告
    private void Awake()
    {
        if(scrollViewHorizontal != null && scrollViewHorizontal.movement != UIScrollView.Movement.Horizontal)
        {
            Debug.LogError("[UIDragScrollViewDouble] scrollViewHorizontal movement error : " + scrollViewHorizontal.movement);
        }

        if(scrollViewVertical != null && scrollViewVertical.movement != UIScrollView.Movement.Vertical)
        {
            Debug.LogError("[UIDragScrollViewDouble] scrollViewVertical movement error : " + scrollViewVertical.movement);
        }
    }

    void OnEnable()
    {
        mTrans = transform;

		// When no view is assigned, a lone draggablePanel is moved into the slot matching its
		// movement and then cleared, so the move happens only once.
		if(scrollViewHorizontal == null && scrollViewVertical == null && draggablePanel != null )
		{
			if(draggablePanel.movement == UIScrollView.Movement.Horizontal)
			{
				scrollViewHorizontal = draggablePanel;
			}
			else if(draggablePanel.movement == UIScrollView.Movement.Vertical)
			{
				scrollViewVertical = draggablePanel;
			}
			else
			{
                Debug.LogError("[UIDragScrollViewDouble] draggablePanel Cannot forward to scrollview!!");
			}
			draggablePanel = null;
		}
    }
    
    // 按下检查
    void OnPress(bool pressed)
    {
        if (!pressed)
        {
            if(mScroll)
            {
                mScroll.Press(false);
            }
            mScroll = null;
            currTickCount = 0;
            deltaAll = Vector2.zero;
        }
    }

    // Drag ScrollView
    void OnDrag(Vector2 delta)
    {
        if(mScroll == null)
        {
            // 除非有Touch连续指定Tick 不然不判定
            ++currTickCount;
            deltaAll += delta;
            if(currTickCount >= dragTickCount)
            {
                float deltaAllX = deltaAll.x * m_horizontalDeltaMulti;
                float deltaAllY = deltaAll.y * m_verticalDeltaMulti;

                // For example, a sum of (10, 8) weighs 10 against 12, so the vertical view wins.
                // On a tie, or if the winning view is unassigned, nothing is chosen and the check
                // repeats on every later event. The deciding event only presses the view; dragging
                // begins with the next event.
                if(Mathf.Abs(deltaAllX) > Mathf.Abs(deltaAllY) && scrollViewHorizontal)
                {
                    mScroll = scrollViewHorizontal;
                    mScroll.Press(true);
                }
                else if(Mathf.Abs(deltaAllX) < Mathf.Abs(deltaAllY) && scrollViewVertical)
                {
                    mScroll = scrollViewVertical;
                    mScroll.Press(true);
                }
            }
            else
            {
                deltaAll += delta;
            }
        }
        else
        {
            if (mScroll && NGUITools.GetActive(this)) {
			    mScroll.Drag();
		    }
        }
    }

	// 滚动鼠标检查
    void OnScroll (float delta)
	{
		// Scrolling is forwarded only after a drag has picked a view.
		if (mScroll && NGUITools.GetActive(this))
		{
			mScroll.Scroll(delta);
		}
	}
}
