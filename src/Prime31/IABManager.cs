/*
 * Provides a scene-bound in-app purchase component that is reached through a lazily cached static
 * instance. The query, purchase and consume calls are empty. A successful purchase looks up its
 * CSV entry by store key, records a tracking event and remembers the entry. It then asks the
 * server for the item, and the server callback uses the remembered entry to pick a simple notice
 * or a package popup. Failed or cancelled purchases only close the loading overlay.
 */
using System;

namespace Prime31
{
	public class IABManager : UnityEngine.MonoBehaviour
	{
		public enum CurrencyCode
		{
			Invalid = -1,
			USD = 0,
			KRW = 1,
			CNY = 2
		}

		/// <summary>
		/// On first access a GameObject named "IABManager" carrying this component must exist,
		/// because the Find result is used without a null check.
		/// </summary>
		public static IABManager Inst 
		{
			get
			{
				if( m_inst == null )
				{
					UnityEngine.GameObject root = UnityEngine.GameObject.Find("IABManager");
					m_inst = root.GetComponent<IABManager>();
				}
				return m_inst;
			}
		}
		/// <summary>
		/// The Invalid default turns into CNY on first read, so this getter never returns Invalid.
		/// </summary>
		public CurrencyCode currencyCode 
		{
			get
			{
				if( m_currencyCode == CurrencyCode.Invalid )
				{
					m_currencyCode = CurrencyCode.CNY;
				}
				return m_currencyCode;
			}
		}

		public bool  requestVR
		{ 
			get{ return m_requestVR; }
			set{ m_requestVR = value; }
		}
		public string productId
		{ 
			get{ return m_productId; }
			set{ m_productId = value; }
		}

		private bool m_requestVR = false;
		private string m_productId;

		private static IABManager m_inst = null;
		private CurrencyCode m_currencyCode = CurrencyCode.Invalid;

		/// <summary>
		/// Set by OnSuccessPurchaseInAPP and read by CallbackGetPurchaseItem to choose the result
		/// UI.
		/// </summary>
		private CSVInAppPurchaseInfo m_csvInAppPurchaseSuccess = null;


		void Start ()
		{

		}

		public void QueryInventory( string[] productIds )
		{
		}

		public void Purchase( string productId )
		{
		}

		public void Purchase( string productId, string payload )
		{
		}

		public void Consume( string productId )
		{
		}

		public void Consume( string[] productIds )
		{

		}

		public void OnFailedPurchaseInApp()
		{
			UnityEngine.Debug.Log( "[Debug] OnFailedPurchaseInApp" );
			PopupManager.Inst.CloseLoading();
		}
		public void OnCancelledPurchaseInApp()
		{
			UnityEngine.Debug.Log( "[Debug] OnCancelledPurchaseInApp" );
			PopupManager.Inst.CloseLoading();
		}


		// productID == ios : "Store_Cash_0100", google : "store_cash_100"
		public void OnSuccessPurchaseInAPP( string productID, int marketCode )
		{
			var data = CSVManager.Inst.inAppPurchaseInfo;
			// Linear scan for the first entry whose googleKey equals productID; tracking always
			// reports priceDollar as USD, whatever currencyCode holds.
			foreach( var pair in data )
			{
				CSVInAppPurchaseInfo info = pair.Value;
				if( info.googleKey == productID )
				{
					switch( (Const.ItemCategory)info.itemCategory )
					{
					case Const.ItemCategory.Cash:
						UserData.Inst.TrackPurchase( "Cash", "USD", info.priceDollar, info.itemCategory, info.count, marketCode, info.key );
						break;
					case Const.ItemCategory.Package:
						UserData.Inst.TrackPurchase( "Package", "USD", info.priceDollar, info.itemCategory, info.count, marketCode, info.key );
						break;
					default:
						UnityEngine.Debug.LogError("[IABManager] OnSuccessPurchaseInAPP Invalid ItemCategory : " + info.itemCategory);
						break;
					}

					// Stored for any matched entry, including unknown categories.
					m_csvInAppPurchaseSuccess = info;
					break;
				}
			}

			// The server request goes out even when no CSV entry matched; in that case the
			// callback shows the generic notice.
			UnityEngine.Coroutine co = StartCoroutine(
				ProtocolManager.Inst.GetUserPurchaseItem(productID, marketCode,
				                                         new ProtocolManager.Callback(CallbackGetPurchaseItem)) );
		}

		public void CallbackGetPurchaseItem(int ret, ProtocolError error, int errorCode)
		{
			switch( (ProtocolState)ret )
			{
			case ProtocolState.Ok:
				// A null entry means no CSV match, so only the generic completion notice is shown.
				if( m_csvInAppPurchaseSuccess == null )
				{
					PopupManager.Inst.AddNoticeSimple( Notice.Type.Ok, StringKey.Shop_PurchaseComplete, null, false );
				}
				else
				{
					switch( (Const.ItemCategory)m_csvInAppPurchaseSuccess.itemCategory )
					{
					case Const.ItemCategory.Cash:
						PopupManager.Inst.AddNoticeSimple( Notice.Type.Ok, StringKey.Shop_PurchaseComplete, null, false );
						break;
					case Const.ItemCategory.Package:
						PopupManager.Inst.AddPopup( new PremiumPackageResultParam( PopupManager.PopupType.PremiumPackagePurchase, m_csvInAppPurchaseSuccess.key, null ), false );
						break;
					default:
						UnityEngine.Debug.LogError("[IABManager] CallbackGetPurchaseItem Invalid ItemCategory : " + m_csvInAppPurchaseSuccess.itemCategory);
						break;
					}

					// The entry is cleared only after an Ok response.
					m_csvInAppPurchaseSuccess = null;
				}
				break;
			case ProtocolState.Error:
				// 20 is passed as the notice's string key for protocol errors.
				PopupManager.Inst.AddProtocolErroNotice( 20, (int)error, errorCode, null );
				break;
			default:
				UnityEngine.Debug.LogError("[CallbackGetPurchaseItem] Invalid Ret : " + ret);
				break;
			}
		}
	}
}
