/*
 * A plain data holder pairing a notification id with its string payload.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace Assets.SimpleAndroidNotifications.Data
{
	public class NotificationCallback
	{
		public int Id;
		public string Data;
	}
}
