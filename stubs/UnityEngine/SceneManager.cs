// Part of the stand-in for the Unity engine: scene loading. The scenes themselves are built by the host
// (EngineHost.RegisterScene); a load asked for by a script happens at the end of the frame, as in Unity.
namespace UnityEngine.SceneManagement {
	public struct Scene {
		public string name { get; internal set; }
	}

	public static class SceneManager {
		public static Scene GetActiveScene() {
			return new Scene { name = EngineHost.activeScene };
		}

		public static void LoadScene(string sceneName) {
			EngineHost.pendingScene = sceneName;
		}
	}
}
