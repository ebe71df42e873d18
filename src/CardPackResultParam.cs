/// <summary>
/// Carries a card-pack result list, the pack type, the pack icon and the originating shop page into
/// CardPackResultPopup.Init, which casts the PopupParam back to this type. The list reference is
/// stored as given, so later changes the caller makes to that list are visible to the popup.
/// </summary>
public class CardPackResultParam : PopupParam
{
	private PageShop										m_pageShop;
	private System.Collections.Generic.List<CardPackResultData>			m_list;
	private Const.SkillPackType								m_type;
	private Const.SkillPackIcon								m_icon;

	public CardPackResultParam (PopupManager.PopupType popupType, System.Collections.Generic.List<CardPackResultData> list, Const.SkillPackType type, Const.SkillPackIcon icon, PageShop pageShop, Popup.Callback func = null)
		: base (popupType, func)
	{
		// copy list (! not clone. copy reference)
		m_list = list;
		m_pageShop = pageShop;
		m_type = type;
		m_icon = icon;
	}

	public PageShop									pageShop { get { return m_pageShop; } }
	public System.Collections.Generic.List<CardPackResultData>	list { get { return m_list; } }
	public Const.SkillPackType						type { get { return m_type; } }
	public Const.SkillPackIcon						iconType { get { return m_icon; } }
}
