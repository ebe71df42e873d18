using UnityEngine;


/// <summary>
/// Result codes returned by the server. Zero is success, negatives are protocol, version and
/// session failures, positives are rule failures grouped by feature.
/// </summary>
public class ResponseCode
{ 
    /// <summary>
    /// Far below the other negatives so a maintenance reply never collides with a protocol error
    /// code.
    /// </summary>
    public const int ServerMaintenance  = -9999;    //서버점검중
    
    //InApp과 PowerUp 회수가 맞지 않음
    public const int InvalidShopItem    = -17;  // 아이템 타입이 샵 타입이 아니다
    public const int InvalidInAppItem   = -16;  // 아이템 타입이 인앱 타입이 아니다
    public const int InvalidPurchaseItem= -15;  // 해당서버의 구매 아이템 상품가격 종류에 맞지 않습니다.
    public const int MVersionChanged	= -14;	// 점검 버전이 바뀌었습니다.
    public const int BVersionChanged	= -13;	// 메시지 클라이언트 문제 : 프로젝션/VAR 버전이 바뀌었습니다.
    public const int EncryptionError	= -12;	// 메시지 클라이언트 문제 : 암호화 오류입니다.
    public const int ParamsMismatch	    = -11;	// 메시지 클라이언트 문제 : 파라미터 형식이 일치하지 않습니다.
    public const int ParamsCountMismatch= -10;	// 메시지 클라이언트 문제 : 파라미터 갯수가 일치하지 않습니다.
    public const int QueryFailed		= -9;       // Query 결과가 실패했습니다.  
    public const int DiffVersionNum		= -8;	    // 서버 버전이 다릅니다.
    public const int HttpCheckFailed	= -7;	    // 컨트롤러에서 Http가 실패했습니다.
    public const int DiffTimestamp		= -6;	    // 타임스템프가 다릅니다.
    public const int InvalidAuthority	= -5;	    // 유효하지 않은 권한입니다.
    public const int BFVersionChanged	= -4;	    // 바이너리 버전이 바뀌었습니다.
    public const int SessionDisconnected = -3;	// 세션이 이미 종료되었습니다.
    public const int AlreadyExist		= -2;	    // 이미 존재합니다.
    public const int InvalidParams		= -1;	    // 올바르지 않은 값의 매개변수입니다.
    public const int Success			= 0;	    // 성공

    // 회원가입 시
    public const int InvalidID          = 2;	// 잘못된 ID
    public const int ExistedID          = 3;	// 이미 존재하는 아이디
    public const int NotAllowedIdLen    = 4;  // 허용되지 않은 아이디 길이
    public const int NotAllowedIdChar   = 5;    // ID 에 허용되지 않은 글자가 사용됨

    // 로그인/로그아웃 시
    public const int BlockedUser        = 8;    // 차단된 유저임을 알립니다.
    public const int QuitAccount        = 9;    // DB에 계정이 없고 삭제된 플레이어 입니다.
    public const int Join               = 10;   // 회원가입 필요.

    // 셀렉저장 시
    public const int InvalidMail        = 11;   // 유효하지 않은 이메일 입니다.
    public const int InvalidUserAccount = 12;   // 유효하지 않은 계정 입니다.

    // 셀렉 불러오기 시
    public const int DiffFacebookID     = 13;   // 서로 다른 페이스북 ID.
    public const int EmptyAuthID        = 14;   // 인증키 없음
    public const int DiffAuthID         = 15;   // 인증키 상이

    // 친구추가 시
    public const int FriendLimit        = 16;   // 더 이상 친구를 추가할 수 없습니다.

    // 상점
    public const int PriceLack          = 17;   // 구매하기엔 돈이 모자랍니다.

    public const int InvalidCharacter   = 20;   // 유효하지 않은 캐릭터입니다   // 같은 캐릭터는 선택할 수 없습니다.
    public const int NoHaveHeart        = 21;   // 하트가 0개입니다.
    public const int MaxHeart           = 22;   // 최대 하트 개수를 초과했습니다.
    
    public const int InvalidProduct     = 30;   // 유효하지 않은 상품입니다.   // 상품이 존재하지 않습니다.
    public const int NotEnoughGold      = 31;   // Gold가 충분하지 않습니다.
    public const int NotEnoughCash      = 32;   // Cash가 충분하지 않습니다.
    public const int PriceMismatch      = 33;   // 가격불일치
    public const int ProductIsLocked    = 36;   // 스킬 잠김
    public const int PetFullAtPetEgg    = 37;   // 펫의 경험치가 꽉찼습니다.

    public const int NotEnoughFruit             = 61;   // 과일이 충분하지 않습니다.
    public const int NotEnoughFruitPoint        = 62;   // 교환할 포상금이 충분하지 않습니다.
    public const int NotTodayFruit              = 63;   // 오늘 받을수있는 과일이 아님.
    public const int LimitOverExchangeCount		= 64;   // 포상금 교환 가능 횟수가 넘었음
    
    public const int BillingServiceFailed       = 91;   // 빌링 승인 처리 실패
    
    public const int InvalidMissionID           = 121;  // 잘못된 미션 아이디
    public const int InvalidMissionIndex        = 122;  // 잘못된 미션 인덱스
    public const int InvalidMissionPost         = 123;  // 서버가 클라이언트에서 보낸 미션 데이터를 서버와 대조하여 수령할수있는 미션 보상인지 인증하는 과정에 발견된 무결성 문제
    public const int MissionAlreadyComplete		= 124;  // 해당 미션을 이미 완수함.

    public const int AlreadyMarketReviewed      = 131;  // 이미 마켓 리뷰했음
}

public static class Extension
{
    #region CValue Extention
	/// <summary>
	/// Null or empty gives -1, not 0, so callers can tell a missing value from a real zero. Any
	/// other non-numeric text throws FormatException from int.Parse.
	/// </summary>
	public static int ToInt(this string s)
    {
        if (string.IsNullOrEmpty(s)) return -1;
        return int.Parse(s);
    }

    /// <summary>
    /// Null or empty gives 0, because an unsigned type has no -1 sentinel. Negative or non-numeric
    /// text throws.
    /// </summary>
    public static uint ToUInt(this string s)
    {
        if (string.IsNullOrEmpty(s)) return 0;
        return uint.Parse(s);
    }

    public static float ToFloat(this string s)
    {
        if (string.IsNullOrEmpty(s)) return 0;
        return (float)System.Convert.ToDouble(s);
    }

    /// <summary>
    /// Same -1 sentinel for empty input as ToInt.
    /// </summary>
    public static long Tolong(this string s)
    {
        if (string.IsNullOrEmpty(s)) return -1;
        return long.Parse(s);
    }

    /// <summary>
    /// Only the six exact spellings are recognised; "True" or " 1" logs an error and returns false.
    /// </summary>
    public static bool ToBool(this string s)
    {
        if (s == "1" || s == "true" || s == "TRUE") return true;
        if (s == "0" || s == "false" || s == "FALSE") return false;

        Debug.LogError("[logic] Invalid string ToBool!! : " + s);

        return false;
    }

    public static int ToInt(this bool b)
    {
        if (b == true) return 1;
        return 0;
    }
    #endregion

    /// <summary>
    /// Replaces only world x and y and keeps the current z, so depth ordering is not disturbed.
    /// </summary>
    public static void SetPosition(this Transform t, Vector2 v)
    {
        Vector3 pos = t.position;
        pos.x = v.x;
        pos.y = v.y;
        t.position = pos;
    }

    public static void SetPosition(this Transform t, float x, float y)
    {
        Vector3 pos = t.position;
        pos.x = x;
        pos.y = y;
        t.position = pos;
    }

    /// <summary>
    /// Local-space version: keeps localPosition.z.
    /// </summary>
    public static void SetLocalPosition(this Transform t, Vector2 v)
    {
        Vector3 pos = t.localPosition;
        pos.x = v.x;
        pos.y = v.y;
        t.localPosition = pos;
    }

    public static void SetLocalPosition(this Transform t, float x, float y)
    {
        Vector3 pos = t.localPosition;
        pos.x = x;
        pos.y = y;
        t.localPosition = pos;
    }

    /// <summary>
    /// Despite the name, these three act on localPosition, not world position.
    /// </summary>
    public static void SetPosX(this Transform t, float x)
    {
        Vector3 pos = t.localPosition;
        pos.x = x;
        t.localPosition = pos;
    }

    public static void SetPosY(this Transform t, float y)
    {
        Vector3 pos = t.localPosition;
        pos.y = y;
        t.localPosition = pos;
    }

    public static void SetPosZ(this Transform t, float z)
    {
        Vector3 pos = t.localPosition;
        pos.z = z;
        t.localPosition = pos;
    }

    /// <summary>
    /// NGUI widgets expose colour as a value type, so it is read, changed and assigned back;
    /// changing label.color.a directly would not compile.
    /// </summary>
    public static void SetAlpha(this UILabel label, float a)
    {
        Color newColor = label.color;
        newColor.a = a;
        label.color = newColor;
    }

    public static void SetAlpha(this UISprite sprite, float a)
    {
        Color newColor = sprite.color;
        newColor.a = a;
       sprite.color = newColor;
    }

    public static void SetAlpha(this SpriteRenderer r, float a)
    {
        Color newColor = r.color;
        newColor.a = a;
        r.color = newColor;
    }

    public static void SetAlpha(this UITexture r, float a)
    {
        Color newColor = r.color;
        newColor.a = a;
        r.color = newColor;
    }

    /// <summary>
    /// Color is a struct, so these take the caller's colour by reference and change it in place.
    /// </summary>
    public static void SetRGB(this ref Color c, float r, float g, float b)
    {
        c.r = r;
        c.g = g;
        c.b = b;
    }
    
    public static void SetColorWithoutAlpha(this ref Color c, Color newColor)
    {
        c.r = newColor.r;
        c.g = newColor.g;
        c.b = newColor.b;
    }

    #region Xml Extension (FGS only)
    /////////////////////////////////////////////////////////////////////////////////////////////////
    //                                    Xml Extension
    /////////////////////////////////////////////////////////////////////////////////////////////////    
    public static string GetInnerValue(this System.Xml.XmlDocument xml, string key)
    {
        // key is an XPath expression. A missing node gives an empty string, so callers cannot tell
        // an absent node from an empty one.
        System.Xml.XmlNode node = xml.SelectSingleNode(key);
        if (node == null) return string.Empty;
        return node.InnerText;
    }

    public static string GetAttrValue(this System.Xml.XmlDocument xml, string key, string attrKey)
    {
        System.Xml.XmlNode node = xml.SelectSingleNode(key);
        if (node == null) return string.Empty;
        System.Xml.XmlAttribute attr = node.Attributes[attrKey];
        if (attr == null) return string.Empty;
        return attr.Value;
    }

    /// <summary>
    /// node must not be null. Attributes is null for non-element nodes, which would throw here.
    /// </summary>
    public static string GetAttrValue(this System.Xml.XmlNode node, string key)
    {
        System.Xml.XmlAttribute attr = node.Attributes[key];
        if (attr == null) return string.Empty;
        return attr.Value;
    }

    public static string GetInnerValue(this System.Xml.XmlNode node, string key)
    {
        // key is an XPath expression relative to node, as in the XmlDocument overload.
        System.Xml.XmlNode child = node.SelectSingleNode(key);
        if (child == null) return string.Empty;
        return child.InnerText;
    }
    #endregion
   
    /// <summary>
    /// Sets the layer on this object and every descendant, depth first.
    /// </summary>
    public static void ChangeLayersRecursively(this Transform trans, int layer)
    {
        trans.gameObject.layer = layer;
        foreach (Transform child in trans)
        {
            child.ChangeLayersRecursively(layer);
        }
    }

}
