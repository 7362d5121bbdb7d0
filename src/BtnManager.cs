/*
 * Gives a button one action chosen by btnId. Awake adds BtnClicked to the button's onClick.
 * BtnClicked does nothing while GlobalGameHelper.btnClicked is above zero; otherwise it runs the
 * branch for its id, which spends coins through MainController or LevelSceneController, changes
 * PlayerPrefs or loads a scene. btnSubId carries the world for ids 49 and 50 and the level for id
 * 52.
 */
using Honeti;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BtnManager : MonoBehaviour {

	// 0 nothing; 21 video continue; 22 coin continue; 30 use hint; 31 buy a hint;
	// 40 LevelScene; 41 MainScene; 49 unlock world; 50 world button; 52 level button; 600+i language i
	public int btnId = 0;
	public int btnSubId = 0;
	public Button btnSelf;

	void Awake () {
		// An unset btnSelf falls back to the Button on the same object, so the object needs one
		// for the AddListener call.
		if (!btnSelf) {
			btnSelf = GetComponent<Button> ();
		}
		btnSelf.onClick.AddListener (BtnClicked);
	}

	private void BtnClicked() {

		if (GlobalGameHelper.btnClicked > 0) {
			return;
		}

		if (btnId == 21) {
			//video continue
			Device.Ads.ShowRewardedVideo ((bool mIsDone) => {
				PlayerController.instance.GameRestart ();
			});

		} else if (btnId == 22) {
			//coin continue
			int mCoins = GlobalGameHelper.coinUnit ();
			// The continue is paid only when the balance covers coinUnit (10 coins); with fewer,
			// the click does nothing.
			if (GlobalHelper.GetCoins () >= mCoins) {
				MainController.instance.AddCoin (-mCoins);
				PlayerController.instance.GameRestart ();
			}

		} else if (btnId == 30) {
			//use hint
			bool mIsFree = PlayerController.world == 0 && PlayerController.level < 5;
			if (mIsFree || PlayerPrefs.GetInt ("HintTotal") > 0) {
				if (!mIsFree) {
					PlayerController.instance.AddHint (-1);
				}
				PlayerController.instance.StartCoroutine (PlayerController.instance.GamePowerUp ());
			} else {
				PlayerController.instance.hintStorePanel.SetActive (true);
				PlayerController.instance.AddHint (0);
			}

		} else if (btnId == 31) {
			//buy a hint
			if (GlobalHelper.GetCoins () >= PlayerController.hintPrice) {
				MainController.instance.AddCoin (-PlayerController.hintPrice);
				PlayerController.instance.AddHint (1);
			}

		} else if (btnId == 40) {
			SceneManager.LoadScene ("LevelScene");

		} else if (btnId == 41) {
			SceneManager.LoadScene ("MainScene");

		} else if (btnId == 49) {
			//unlock world
			int mPrice = LevelSceneController.worldGetPrice (btnSubId);
			if (GlobalHelper.GetCoins () >= mPrice) {
				LevelSceneController.instance.AddCoin (-mPrice);
				// Buying world btnSubId stores it as "WorldMax" and redraws the world list (panel
				// maker 0).
				PlayerPrefs.SetInt ("WorldMax", btnSubId);
				PlayerPrefs.Save ();
				LevelSceneController.instance.DrawPanelMaker (0);
			} else {
				LevelSceneController.instance.ShowMsg (0);
			}

		} else if (btnId == 50) {
			//world's levels
			PlayerPrefs.SetInt ("World", btnSubId);
			PlayerPrefs.Save ();
			LevelSceneController.instance.TogglePanelMaker (1);

		} else if (btnId == 52) {
			//play the level
			int[] mData = GlobalHelper.LevelDataRead (LevelSceneController.world);
			// Keeps the world's stored levelMax and levelMaxPlayTimes, stores btnSubId as its
			// current level and saves before MainScene loads.
			GlobalHelper.LevelDataSet (LevelSceneController.world, btnSubId, mData [1], mData [2], true);
			SceneManager.LoadScene ("MainScene");

		} else if (btnId >= 600) {
			//language
			I18N.instance._gameLang = I18N.instance._availableLangs [btnId - 600];
			MainController.instance.GamePrepare (6);
		}
	}
}
