// Stand-in for the Unity engine API: Android Java bridge (does nothing off-device) and Social with no signed-in user.
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public void Call(string methodName, params object[] args) { }
		public FieldType GetStatic<FieldType>(string fieldName) => default;
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { }
	}

	public static class Social
	{
		class LocalUser : ILocalUser { public bool authenticated => false; }
		public static ILocalUser localUser { get; } = new LocalUser();
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser { bool authenticated { get; } }
}
