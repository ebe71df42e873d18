/*
 * Bridges Unity to the current Android activity for a push registration id. Awake caches the
 * activity, GetRegistrationId and Destroy forward calls to it by name, and SetRegistrationId
 * stores an id passed back into RegId.
 */
using UnityEngine;

public class GCMManager : MonoBehaviour {
	
	public static GCMManager Instance = null;
	
	AndroidJavaObject m_curActivity = null;
	string m_regId = string.Empty;

	public string RegId{
		get{
			return m_regId;
		}
		set{
			this.m_regId = value;
		}
	}

	void Awake() {
		
		// Only the first instance claims the static slot; a later one still caches the activity
		// but never replaces Instance.
		if( Instance == null ) {
			Instance = this;
		}
		
		AndroidJavaClass unityPlayer = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
		m_curActivity = unityPlayer.GetStatic<AndroidJavaObject>( "currentActivity" );
	}

	void OnDestroy() {
		// 폐기.
		if( Instance == this ) {
			Instance = null;
		}
	}

	public void GetRegistrationId(){
		if(m_curActivity != null)
		{
			m_curActivity.Call("GetRegistrationId");
		}
	}

	public void SetRegistrationId(string arg){
		// An empty id is ignored, so an id stored earlier is kept.
		if(arg != string.Empty){
			RegId = arg;
		}
	}


	public void Destroy(){
		if(m_curActivity != null)
		{
			m_curActivity.Call("Destroy");
		}
	}

}
