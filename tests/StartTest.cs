/*
 * Checks that MainScene opens on the home page, with the stored 7 coins shown as C07. Also checks
 * that BgStars stays the very same object across scene loads.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTest : GameTest {
	[Fact]
	public void MainSceneOpensOnTheHomePageWithTheCoinLabel() {
		PlayerPrefs.SetInt("Coins", 7);
		Load("MainScene");
		string screen = Show();
		Assert.Contains("scene: MainScene", screen);
		Assert.Contains("CoinText: C07", screen);
		Assert.Contains("PlayBtn", screen);
	}

	[Fact]
	public void TheStarsAreKeptOnceAcrossSceneLoads() {
		Load("MainScene");
		GameObject stars = EngineHost.SceneObjects().Single(go => go.name == "BgStars");
		Load("LevelScene");
		Load("MainScene");
		// Assert.Same compares identity, so a new copy of the stars would fail.
		Assert.Same(stars, EngineHost.SceneObjects().Single(go => go.name == "BgStars"));
	}
}
