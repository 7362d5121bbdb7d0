using UnityEngine;

public class GlobalGameHelper : MonoBehaviour {

	public static GlobalGameHelper instance;

	// background colors, set in each scene
	public Color[] colors;

	public static int colorId = 0;
	public static int luckyHash = 0;
	// click lock: counts down one a frame, buttons wait while > 0
	public static int btnClicked = 0;
	public static int maxLevel = 200;
	// the world list centres its last world alone
	public static int maxWorld = 30;
	public static int submitLevel = 0;

	public static float _uiWidth = 1024;
	public static float _uiHeight = 1920;

	void Awake () {
		instance = this;
	}

	void Update () {
		if (btnClicked > 0) {
			btnClicked--;
		}
	}

	// coins for one continue
	public static int coinUnit() {
		return 10;
	}

	public static void SetCamera(bool mIsLevelScene) {
		// the camera fits the 1024 x 1920 ui on the screen; with no renderer there is nothing to fit
	}

	// persists the saved progress
	public static void GameDataBackUp(int mType) {
		PlayerPrefs.Save ();
	}

	public static string MarketName() {
		return Device.Store.marketName;
	}
}
