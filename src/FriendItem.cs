/*
 * Defines the callbacks a friend row raises and the row itself. FriendItem.Init fills a row from a
 * FriendInfo: a background colour by index, the elo and grade icon, the country flag, and match
 * button text chosen from the parent's IsFriendList answer. Each click handler forwards the row's
 * index and friend to the parent. In the friend list tab, LateUpdate follows the friend's
 * connection state. Through UpdateButtons it switches between the enabled and disabled button sets
 * of the current tab only.
 */
using UnityEngine;

/// <summary>
/// Implemented by the screen that owns FriendItem rows; each row calls back into it with its index
/// and friend.
/// </summary>
public interface IFriendItemParent
{
    void OnFriendItemClickedFriendItem(int index, FriendInfo friendInfo);
    void OnFriendItemClickedListMatch(int index, FriendInfo friendInfo);
    void OnFriendItemClickedDefriend(int index, FriendInfo friendInfo);
    void OnFriendItemClickedInvite(int index, FriendInfo friendInfo);
    void OnFriendItemClickedResRequest(int index, FriendInfo friendInfo, bool accept);
    bool IsFriendList();
}

public class FriendItem : MonoBehaviour
{
    public enum FriendItemType
    {
        InviteItem,
    }

    public UISprite m_goBg;
    public Color[] m_bgColor;

    public IconEloGrade m_goIconEloGrade;
    public UILabel m_goEloNum;

    public GameObject m_goFlag;
    public UITexture m_goFlagTexture;
    public UILabel m_goName;

    public GameObject[] m_goBtnTabEnable;
    public GameObject[] m_goBtnTabDisable;
    public GameObject[] m_goBtDefriend;

    FriendInfo m_friendInfo;
    int m_index;
    /// <summary>
    /// Invalid until Init; its integer value selects which of the three button slots is shown.
    /// </summary>
    FriendPopup.Tab m_tab = FriendPopup.Tab.Invalid;
    IFriendItemParent m_parent;
    bool m_isLastItem;
    bool m_isEnabled = true;

    bool m_isShowDefriend = false;
    public bool isShowDefriend { get { return m_isShowDefriend; } }

    public UILabel[] m_goTextFriendlyMatch;

    public void Init(int index, FriendPopup.Tab tab, FriendInfo friendInfo, IFriendItemParent parent)
    {
        // The guard avoids a modulo by zero; colours cycle by index, so 2 colours give row 5
        // colour 1.
        if (m_bgColor.Length > 0)
        {
            m_goBg.color = m_bgColor[index % m_bgColor.Length];
        }
        m_index = index;
        m_tab = tab;
        m_friendInfo = friendInfo;
        m_parent = parent;

        // Enabled and defriend states are reset because pooled rows are reused for different
        // friends.
        m_isEnabled = true;
        m_isShowDefriend = false;
        UpdateButtons();

        m_goEloNum.text = friendInfo.eloNum.ToString();
        m_goName.text = friendInfo.nickName;
        m_goIconEloGrade.Init(IconEloGrade.State.Box, Const.Inst.GetEloGrade(friendInfo.eloNum));

        // An empty country code falls back to the "none" texture; otherwise the code is the file
        // name under Textures/Flags.
        string path = string.Format("Textures/Flags/{0}", (friendInfo.countryCode == string.Empty) ? "none" : friendInfo.countryCode);
        Texture texture = ResourceManager.Inst.LoadResource(path, typeof(Texture)) as Texture;
        m_goFlagTexture.mainTexture = texture;

        // The parent decides the button text: challenge text when it reports a friend list, invite
        // text otherwise.
        string StringKey_ChallengeToFreindlyMatch = parent.IsFriendList() ? Const.StringKey(Const.Index.DIA_CHALLENGES) : Const.StringKey(Const.Index.PVP_INVITE_TYPE2);
        
        for(int i = 0; i < m_goTextFriendlyMatch.Length; i++)
        {
            if( m_goTextFriendlyMatch[i] != null )
            {
                m_goTextFriendlyMatch[i].SetKey(StringKey_ChallengeToFreindlyMatch);
            }
        }
    }

    void LateUpdate()
    {
        // Only friend list rows track online state; the check runs every frame but updates buttons
        // only when the state changes.
        if (m_tab == FriendPopup.Tab.FriendList)
        {
            if (m_isEnabled != m_friendInfo.isConnected)
            {
                SetEnabled(m_friendInfo.isConnected);
            }
        }
    }

    void UpdateButtons()
    {
        const bool active = true;
        // Expects both button arrays to have at least three entries, one per tab value; the
        // current tab shows its enabled or disabled set by m_isEnabled, and all other sets are
        // hidden.
        for (int i = 0; i < 3; i++)
        {
            if (i == (int)m_tab)
            {
                if (m_goBtnTabEnable[i] != null)
                    m_goBtnTabEnable[i].SetActive((m_isEnabled == active));
                if (m_goBtnTabDisable[i] != null)
                    m_goBtnTabDisable[i].SetActive((m_isEnabled != active));
            }
            else
            {
                if (m_goBtnTabEnable[i] != null)
                    m_goBtnTabEnable[i].SetActive(false);
                if (m_goBtnTabDisable[i] != null)
                    m_goBtnTabDisable[i].SetActive(false);
            }
        }

        // Defriend buttons follow m_isShowDefriend independently of the tab.
        for (int i = 0; i < m_goBtDefriend.Length; i++)
        {
            if (m_goBtDefriend[i] != null)
                m_goBtDefriend[i].SetActive(m_isShowDefriend);
        }
    }

    #region CLiced Event
    public void OnClickedFriendItem()
    {
        m_parent.OnFriendItemClickedFriendItem(m_index, m_friendInfo);
    }

    public void OnClickedListMatch()
    {
        m_parent.OnFriendItemClickedListMatch(m_index, m_friendInfo);
    }

    public void OnClickedListDefriend()
    {
        m_parent.OnFriendItemClickedDefriend(m_index, m_friendInfo);
    }

    public void OnClickedAddInvite()
    {
        m_parent.OnFriendItemClickedInvite(m_index, m_friendInfo);
    }

    public void OnClickedRequestAccept()
    {
        m_parent.OnFriendItemClickedResRequest(m_index, m_friendInfo, true);
    }

    public void OnClickedRequestDecline()
    {
        m_parent.OnFriendItemClickedResRequest(m_index, m_friendInfo, false);
    }
    #endregion

    /// <summary>
    /// In the friend list tab, LateUpdate sets this back to the connection state on the next frame
    /// whenever the two differ.
    /// </summary>
    public void SetEnabled(bool isEnabled)
    {
        m_isEnabled = isEnabled;
        UpdateButtons();
    }

    /// <summary>
    /// Touches only the defriend buttons and leaves the tab button sets unchanged.
    /// </summary>
    public void ShowDefriend(bool isShow)
    {
        m_isShowDefriend = isShow;

        for (int i = 0; i < m_goBtDefriend.Length; i++)
        {
            if (m_goBtDefriend[i] != null)
                m_goBtDefriend[i].SetActive(m_isShowDefriend);
        }
    }
}
