/*
 * Feature switches exposed as static read-only properties. Each getter returns a fixed constant,
 * so turning a feature on or off means editing its value here.
 */
using UnityEngine;

public class Content
{
	public static bool isEnablePackageShop
	{
		get { return false; }
	}
	public static bool isEnableTerms
	{
		get { return false; }
	}
	public static bool isEnableRating
	{
		get { return false; }
	}
	public static bool isEnableShowAd
	{
		get { return true; }
	}
	public static bool isEnableSkillPreview
	{
		get { return true; }
	}
	public static bool isAINameChinaOnly
	{
		get { return true; }
	}
	public static bool isChinaPriceOnly
	{
		get { return true; }
	}
	/// <summary>
	/// The name is inverted: true means in-app purchases are turned off.
	/// </summary>
	public static bool isInAppPurchaseDisable
	{
		get { return true; }
	}
	public static bool isOptionChina
	{
		get { return true; }
	}
	public static bool isEnableGuestId
	{
		get { return false; }
	}
	public static bool isEnableSystemCmd
	{
		get { return false; }
	}
	public static bool isShowFPS
	{
		get { return false; }
	}
	public static bool isShowAIBall
	{
		get { return false; }
	}
}
