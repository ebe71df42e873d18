using TapjoyUnity.Internal.DisabledInLib;
using TapjoyUnity.Internal.UnityCompat;
using UnityEngine;
using UnityEngine.SceneManagement;
using SceneCompat = TapjoyUnity.Internal.UnityCompat.SceneCompat;

namespace TapjoyUnity.Internal
{
	public sealed class TapjoyUnityInit : MonoBehaviour
	{
		void Awake()
		{
			if (initialized)
				return;
			initialized = true;

#if UNITY_ANDROID
			ApiBindingAndroid.Install();
#endif

			SceneManager.activeSceneChanged += (oldScene, newScene) => {
				UnityDependency.OnActiveSceneChanged(Wrap(oldScene), Wrap(newScene));
			};

			SceneManager.sceneLoaded += (scene, mode) => {
				UnityDependency.OnSceneLoaded(Wrap(scene), (int)mode);
			};

			SceneManager.sceneUnloaded += (scene) => {
				UnityDependency.OnSceneUnloaded(Wrap(scene));
			};

			UnityDependency.sceneCount = () => SceneManager.sceneCount;
			UnityDependency.GetActiveScene = () => Wrap(SceneManager.GetActiveScene());
			UnityDependency.GetSceneAt = (index) => Wrap(SceneManager.GetSceneAt(index));
			UnityDependency.ToJson = JsonUtility.ToJson;
		}

		static SceneCompat Wrap(Scene scene)
		{
			return new SceneCompat(scene, scene.IsValid(), scene.buildIndex, scene.name, scene.path);
		}

		static bool initialized = false;
	}
}
