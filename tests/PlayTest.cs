/*
 * Plays the level through scripted taps and checks the screen text, saved PlayerPrefs, ad counters
 * and scene objects that result. Most tests call StartLevel, aim each tap with TapAimed, then wait
 * with Seconds or Frames before reading the screen with Show, because pages and saves appear only
 * after that time. Some tests first seed PlayerPrefs or GlobalHelper level data so the level
 * starts from a known state.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTest : GameTest {
	/// <summary>
	/// The getter reads the singleton on every access, so after a scene load it gives that scene's
	/// controller.
	/// </summary>
	PlayerController player { get { return PlayerController.instance; } }

	// Waits for the orbiting stone to face a free spot (clear) or another stone, then taps.
	void TapAimed(bool clear) {
		// Polls for at most 3000 frames; if no suitable aim turns up in that time, the test fails.
		for (int i = 0; i < 3000; i++) {
			if (player.stickStatus == 1 && MainController.instance.gameIsRunning > 0) {
				// The landing point is the stone's local direction scaled to centerRadius, then
				// mapped into world space through the planet's transform.
				Vector3 landing = player.planetParent.transform.TransformPoint(player.stickObject.transform.localPosition.normalized * player.centerRadius);
				// Distance to the closest block, leaving out the orbiting stone itself.
				float nearest = EngineHost.SceneObjects().Where(go => go != player.stickObject && go.GetComponent<BlockManager>() != null)
					.Min(go => (go.transform.position - landing).magnitude);
				// A clear shot needs more than 1.6 units of room and a hit needs a block within
				// 0.5, so for distances in between the loop keeps waiting.
				if (clear ? nearest > 1.6f : nearest < 0.5f) {
					Run("click TapArea");
					// Four frames let the shot resolve before the next aim is checked.
					Frames(4);
					return;
				}
			}
			Frames(1);
		}
		Assert.Fail("no shot found");
	}

	void StartLevel() {
		Load("MainScene");
		Run("click PlayBtn");
		Frames(6);
	}

	[Fact]
	public void ClearShotsFinishTheLevelAndSaveTheNext() {
		StartLevel();
		for (int i = 0; i < 5; i++) {
			TapAimed(true);
		}
		Seconds(2);
		string log = output.ToString();
		Assert.Contains("SuccessText: SUCCESS", Show());
		Assert.Equal(new[] { 2, 2, 0 }, GlobalHelper.LevelDataRead(0));
		Assert.Equal(1, PlayerPrefs.GetInt("TotalLevel"));
		Assert.Contains("SubmitScore TotalLevel 1", log);
	}

	[Fact]
	public void LandingOnAStoneLosesCountsThePlayAndShowsAds() {
		// The loss is expected to raise PlayTimes from 60 to 61, show one more interstitial and
		// show the banner.
		PlayerPrefs.SetInt("PlayTimes", 60);
		GlobalHelper.playTimesNow = 5;
		int shown = Device.Ads.interstitialsShown;
		StartLevel();
		TapAimed(false);
		Seconds(2);
		Assert.Contains("SuccessText: GAME OVER", Show());
		Assert.Equal(61, PlayerPrefs.GetInt("PlayTimes"));
		Assert.Equal(shown + 1, Device.Ads.interstitialsShown);
		Assert.True(Device.Ads.bannerShown);
	}

	[Fact]
	public void TheMapOfALevelIsTheSameEachTime() {
		StartLevel();
		var first = MapStones();
		TapAimed(false);
		Seconds(2);
		// Restarts after the loss, so the stone layout can be compared with the first run.
		Run("click TapToStartBtn");
		Frames(3);
		Assert.Equal(first, MapStones());
		// No two stones share a position.
		Assert.Equal(first.Length, first.Distinct().Count());
	}

	string[] MapStones() {
		// Takes only blocks of itemType 0 and sorts their position strings, so the comparison
		// ignores scene order.
		return EngineHost.SceneObjects().Where(go => go.GetComponent<BlockManager>() != null && go.GetComponent<BlockManager>().itemType == 0)
			.Select(go => go.transform.localPosition).Select(p => p.x + "," + p.y + "," + p.z).OrderBy(p => p).ToArray();
	}

	// Level 10 needs 6 stones; 5 landed and then a loss, with more than 5 plays, offer a continue.
	void LoseWithAContinue() {
		PlayerPrefs.SetInt("PlayTimes", 10);
		PlayerPrefs.SetInt("WorldMax", 1);
		PlayerPrefs.SetInt("Coins", 30);
		GlobalHelper.LevelDataSet(0, 10, 10, 0, true);
		StartLevel();
		for (int i = 0; i < 5; i++) {
			TapAimed(true);
		}
		TapAimed(false);
		// 1.2 seconds is enough for the continue offer to appear, but not for the game-over page.
		Seconds(1.2f);
	}

	[Fact]
	public void CoinsBuyAContinueOfTheSameLevel() {
		LoseWithAContinue();
		string screen = Show();
		Assert.Contains("VideoContinueBtn", screen);
		Assert.Contains("CoinContinueBtn", screen);
		// The coin continue takes 30 coins down to 20 and sets gameIsRunning to 3 at once. Three
		// frames later the stone orbits again on level 10.
		Run("click CoinContinueBtn");
		Assert.Equal(20, GlobalHelper.GetCoins());
		Assert.Equal(3, MainController.instance.gameIsRunning);
		Frames(3);
		Assert.Equal(1, player.stickStatus);
		Assert.Equal(10, PlayerController.level);
	}

	[Fact]
	public void AContinueNotTakenEndsOnTheGameOverPage() {
		LoseWithAContinue();
		// Counting from the loss, the offer is still shown at 5.2 seconds and has given way to the
		// game-over page by 6.7.
		Seconds(4);
		Assert.DoesNotContain("GAME OVER", Show());
		Seconds(1.5f);
		Assert.Contains("SuccessText: GAME OVER", Show());
	}

	[Fact]
	public void TheShieldBreaksTheStoneItLandsOn() {
		StartLevel();
		Run("click HintBtn");
		Assert.True(player.stickObject.transform.Find("Status").GetChild(0).gameObject.activeSelf);
		int stones = MapStones().Length;
		// With the shield on, landing on a stone keeps the game running, removes that stone and
		// sets the score to 4.
		TapAimed(false);
		Frames(3);
		Assert.Equal(1, MainController.instance.gameIsRunning);
		Assert.Equal(stones - 1, MapStones().Length);
		Assert.Contains("ScoreText: 4", Show());
	}

	[Fact]
	public void HintsAreSpentAndBoughtWithCoins() {
		PlayerPrefs.SetInt("Coins", 15);
		GlobalHelper.LevelDataSet(0, 6, 6, 0, true);
		Load("MainScene");
		Run("click PlayBtn");
		// Pressed before any frame has run, HintBtn does not open the store. After five frames, a
		// second press does.
		Run("click HintBtn");
		Assert.False(player.hintStorePanel.activeSelf);
		Frames(5);
		Run("click HintBtn");
		Assert.True(player.hintStorePanel.activeSelf);
		Run("click BuyHintBtn");
		// Each buy costs 5 coins, so two buys take 15 down to 5.
		Run("click BuyHintBtn");
		Assert.Equal(5, GlobalHelper.GetCoins());
		Assert.Contains("HintTotalText: 1", Show());
		Run("click HintStoreCloseBtn");
		// Using the one hint brings HintTotal to 0 and sets the stone's itemStatus to 1.
		Run("click HintBtn");
		Assert.Equal(0, PlayerPrefs.GetInt("HintTotal"));
		Assert.Equal(1, player.stickObject.GetComponent<BlockManager>().itemStatus);
	}

	[Fact]
	public void TimePlayedTurnsIntoCoinsAtThePageChange() {
		StartLevel();
		TapAimed(true);
		// The played time before the loss is expected to give 2 coins, shown as C02 with a +2
		// popup.
		Frames(41, 1f);
		TapAimed(false);
		Seconds(2);
		Assert.Equal(2, GlobalHelper.GetCoins());
		string screen = Show();
		Assert.Contains("CoinText: C02", screen);
		Assert.Contains("CoinAddText(Clone): +2", screen);
	}

	[Fact]
	public void TheLanguagePageSwitchesLanguage() {
		Load("MainScene");
		Run("click LanguageBtn");
		string screen = Show();
		Assert.Contains("LangBtnText: English", screen);
		Assert.Contains("LangBtnText: 中文", screen);
		// Exactly one language button is enabled at this point.
		Assert.Single(EngineHost.SceneObjects(), go => go.name == "LangBtn(Clone)" && go.GetComponent<UnityEngine.UI.Button>().enabled);
		Run("click 中文");
		Assert.Equal("成功", Honeti.I18N.instance.getValue("^success"));
		// Clicking the already chosen language hits a disabled button, which the log records.
		Run("click 中文");
		Assert.Contains("button is disabled", output.ToString());
		// The choice still holds after LevelScene loads.
		Load("LevelScene");
		Assert.Equal("成功", Honeti.I18N.instance.getValue("^success"));
	}

	[Fact]
	public void Keypad1WritesAScreenshot() {
		Load("MainScene");
		Run("key Keypad1");
		Assert.Single(System.IO.Directory.GetFiles(dataDir, "*.png"));
	}

	[Fact]
	public void TheRecordLineComparesTheScoreWithTheBestsAsTheGameBegan() {
		PlayerPrefs.SetInt("HighScore", 1);
		StartLevel();
		TapAimed(true);
		TapAimed(true);
		TapAimed(false);
		Seconds(2);
		Assert.Equal(2, PlayerPrefs.GetInt("HighScore"));
		Assert.Equal(1, ScoreManager.instance.OldHighScore);
		player.gameMode = 1;
		// Record shows 001 from OldHighScore, not the new best of 2, and today shows 000.
		MainController.instance.GamePrepare(1);
		string screen = Show();
		Assert.Contains("RecordScoreText: 001", screen);
		Assert.Contains("TodayScoreText: 000", screen);
		Assert.Contains("RecordMsgText: New Best Score!", screen);
		// After Reset, OldTodayHighScore is expected to hold the 2 just scored.
		ScoreManager.instance.Reset();
		Assert.Equal(2, ScoreManager.instance.OldTodayHighScore);
	}
}
