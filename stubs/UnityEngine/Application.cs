// Part of the stand-in for the Unity engine: Application. The host sets persistentDataPath from its
// settings; it plays scenes as the editor does.
namespace UnityEngine {
	public static class Application {
		static string dataPath = "save";

		public static string persistentDataPath {
			get { return dataPath; }
			set {
				dataPath = value;
				System.IO.Directory.CreateDirectory(value);
				PlayerPrefs.Load();
			}
		}

		public static bool isEditor { get { return true; } }
	}
}
