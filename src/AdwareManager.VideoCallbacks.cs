/*
 * Per-network callbacks held until a rewarded video ad finishes playing.
 */
using UnityEngine;


public partial class AdwareManager : MonoBehaviour
{
	private OnVideoAdPlayEnd tapjoyCallback = null;
	private OnVideoAdPlayEnd AdmobCallback = null;
}
