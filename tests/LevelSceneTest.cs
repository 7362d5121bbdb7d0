using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LevelSceneTest : GameTest {
	static LevelSceneController Level { get { return LevelSceneController.instance; } }

	// The live world button showing world w ("00", "01", ...).
	static GameObject WorldBtn(int w) {
		return EngineHost.SceneObjects().Single(go => go.name == "WorldBtn(Clone)"
			&& go.transform.Find("Text").GetComponent<Text>().text == w.ToString("D2"));
	}

	static float Scale(GameObject go, string child) {
		return go.transform.Find(child).localScale.x;
	}

	static string[] Pages(LuckyPanelMaker maker) {
		return maker.listPanels.Select(p => p.name).OrderBy(n => int.Parse(n)).ToArray();
	}

	// Holds the mouse with that "Mouse Y" for some frames (the list stays within its bounds the
	// whole way), then lets the glide run out.
	void DragY(LuckyPanelMaker maker, float axisY, int frames) {
		EngineHost.SetMouse(true, 0, axisY);
		for (int i = 0; i < frames; i++) {
			Frames(1);
			Assert.InRange(maker.panelMovedPosY, -100f, -maker.areaMinHeight);
		}
		EngineHost.SetMouse(false, 0, 0);
		Frames(60);
	}

	[Fact]
	public void WorldListShowsWhatIsOpenAndAWorldIsUnlockedForItsPrice() {
		PlayerPrefs.SetInt("WorldMax", 1);
		PlayerPrefs.SetInt("Coins", 30);
		Load("LevelScene");
		Assert.Contains("CoinText: 0030", Show());
		for (int w = 0; w < 6; w++) {
			GameObject b = WorldBtn(w);
			Assert.Equal(w <= 1 ? 1 : 0, Scale(b, "Unlocked"));
			Assert.Equal(w == 2 ? 1 : 0, Scale(b, "Unlock"));
			Assert.Equal(w >= 3 ? 1 : 0, Scale(b, "Locked"));
			Assert.Equal(w <= 2, b.GetComponent<Button>().enabled);
		}
		Assert.Equal("40", WorldBtn(2).transform.Find("Unlock").GetComponent<Text>().text);

		// Too few coins: message 0, its video button live or dimmed as a video is ready or not.
		Transform video = Level.msgPanels[0].transform.Find("VideoBtn");
		Run("click 02");
		Assert.True(Level.msgMainPanel.activeInHierarchy && Level.msgPanels[0].activeInHierarchy);
		Assert.True(video.GetComponent<Button>().enabled);
		Assert.Equal(1f, video.Find("Image").GetComponent<Image>().color.a);
		Run("click MsgCloseBtn");
		Device.Ads.VideoReady = false;
		Run("click 02");
		Assert.True(Level.msgMainPanel.activeInHierarchy);
		Assert.False(video.GetComponent<Button>().enabled);
		Assert.Equal(0.25f, video.Find("Image").GetComponent<Image>().color.a);
		Assert.Equal(1, PlayerPrefs.GetInt("WorldMax"));
		Assert.Equal(30, PlayerPrefs.GetInt("Coins"));
		Run("click MsgCloseBtn");

		// Enough coins: the price is spent, WorldMax 2 and the list redrawn with 03 next.
		PlayerPrefs.SetInt("Coins", 100);
		Run("click 02");
		Frames(2);
		Assert.False(Level.msgMainPanel.activeInHierarchy);
		Assert.Equal(2, PlayerPrefs.GetInt("WorldMax"));
		Assert.Contains("CoinText: 0060", Show());
		Assert.Equal(1, Scale(WorldBtn(2), "Unlocked"));
		Assert.Equal(1, Scale(WorldBtn(3), "Unlock"));
		Assert.Equal("60", WorldBtn(3).transform.Find("Unlock").GetComponent<Text>().text);
		Assert.Equal(1, Scale(WorldBtn(4), "Locked"));
	}

	[Fact]
	public void AWorldListsItsLevelsAndAPickedLevelIsPlayedInMainScene() {
		GlobalHelper.LevelDataSet(1, 3, 5, 0, true);
		PlayerPrefs.SetInt("WorldMax", 1);
		Load("LevelScene");
		Run("click 01");
		Frames(2);
		Assert.Contains("LevelText: 01-003", Show());
		Transform page = Level.panelMaker[1].listPanels.Single(p => p.name == "0").transform;
		Assert.Equal(20, page.childCount);
		for (int i = 0; i < page.childCount; i++) {
			GameObject b = page.GetChild(i).gameObject;
			int id = i + 1;
			Assert.Equal(id <= 5, b.GetComponent<Button>().enabled);
			if (id <= 5) {
				Assert.Equal(id.ToString(), b.transform.Find("Text").GetComponent<Text>().text);
			} else {
				Assert.Equal(1, Scale(b, "Locked"));
			}
			Assert.Equal(id == 3, b.GetComponent<Image>().color.Equals(Level.currentItemColor));
		}

		Run("click 4");
		Assert.Contains("scene: MainScene", Show());
		Run("click PlayBtn");
		Assert.Equal(1, PlayerController.world);
		Assert.Equal(4, PlayerController.level);
		Assert.Contains("LevelText: 01-04", Show());
	}

	[Fact]
	public void BackGoesToMainSceneAndLevelsComesBack() {
		Load("LevelScene");
		Run("click BackBtn");
		string screen = Show();
		Assert.Contains("scene: MainScene", screen);
		Assert.Contains("LevelsBtn", screen);
		Run("click LevelsBtn");
		Frames(2);
		screen = Show();
		Assert.Contains("scene: LevelScene", screen);
		Assert.Contains("Text: 00", screen);
	}

	[Fact]
	public void WorldListBuildsOnlyThePagesNearTheViewAsItIsDragged() {
		PlayerPrefs.SetInt("WorldMax", 29);
		Load("LevelScene");
		LuckyPanelMaker worlds = Level.panelMaker[0];
		// Ids 0..30 (world 30 is the one to unlock), 6 a page: 6 pages, 2 each side of the view.
		Assert.Equal(6, worlds.areaTotal);
		Assert.Equal(new[] { "0", "1", "2" }, Pages(worlds));

		// A positive Mouse Y moves the list on to later pages, up to its far bound.
		DragY(worlds, 5, 60);
		Assert.Equal(-worlds.areaMinHeight, worlds.panelMovedPosY);
		Assert.Equal(worlds.panelMovedPosY, worlds.scrollPanel.GetComponent<RectTransform>().anchoredPosition.y);
		Assert.Equal(new[] { "2", "3", "4", "5" }, Pages(worlds));
		Assert.Equal(0f, WorldBtn(30).transform.localPosition.x);

		// A negative one goes back to the start bound.
		DragY(worlds, -5, 60);
		Assert.Equal(-100f, worlds.panelMovedPosY);
		Assert.Equal(new[] { "0", "1" }, Pages(worlds));
		Assert.Throws<InvalidOperationException>(() => WorldBtn(30));
	}

	[Fact]
	public void LevelDrawPanelAtLaysEachPageOfLevelsAlongItsPath() {
		GlobalHelper.LevelDataSet(0, 3, 25, 0, true);
		Load("LevelScene");
		Run("click 00");
		LuckyPanelMaker levels = Level.panelMaker[1];
		levels.DrawPanelsOneAt = Level.LevelDrawPanelAt;
		Level.DrawPanelMaker(1);
		Level.DrawPanelMaker(1); // again in the frame the pages start, before their background copies
		Frames(4);
		Assert.Equal(new[] { "0", "1" }, Pages(levels));

		foreach (GameObject page in levels.listPanels) {
			Transform bg = levels.scrollBgPanel.transform.Find(page.name);
			var lines = Enumerable.Range(0, bg.childCount).Select(i => (RectTransform)bg.GetChild(i)).ToList();
			var buttons = Enumerable.Range(0, page.transform.childCount).Select(i => page.transform.GetChild(i)).ToList();
			Assert.Equal(3, lines.Count(l => l.GetComponent<Image>() != null));
			Assert.Equal(levels.areaItemTotal, buttons.Count(b => b.GetComponent<BtnManager>() != null));

			// The lines run from (0, -100) up the page as placed; the buttons take the same points
			// minus areaPanelHeight / 2 (anchoredPosition). Each lies on one of the lines.
			var shift = new Vector3(0, levels.areaPanelHeight / 2f, 0);
			for (int i = 0; i < buttons.Count; i++) {
				Vector3 at = buttons[i].localPosition + shift;
				float nearest = lines.Min(l => {
					Vector3 a = l.localPosition, b = a + l.localRotation * new Vector3(l.sizeDelta.x, 0, 0);
					Vector3 ab = b - a;
					Vector3 ap = at - a;
					float t = Mathf.Clamp01((ap.x * ab.x + ap.y * ab.y) / (ab.x * ab.x + ab.y * ab.y));
					return (a + ab * t - at).magnitude;
				});
				Assert.True(nearest < 1f, "level " + (int.Parse(page.name) * 20 + i + 1) + " is " + nearest + " off the path");

				int id = int.Parse(page.name) * levels.areaItemTotal + i + 1;
				Assert.Equal(id <= 25, buttons[i].GetComponent<Button>().enabled);
				Assert.Equal(id <= 25 ? 0 : 1, Scale(buttons[i].gameObject, "Locked"));
			}
		}
	}

	// A LuckyPanelMakerX over ids 0..9, 4 a page: 3 pages of width 1000, with a background panel
	// when asked.
	static LuckyPanelMakerX NewPager(bool withBg) {
		var main = new GameObject("Pager");
		main.AddComponent<RectTransform>();
		var area = new GameObject("Page");
		area.AddComponent<RectTransform>();
		var pager = main.AddComponent<LuckyPanelMakerX>();
		pager.mainPanel = main;
		pager.scrollPanel = new GameObject("PagerScroll");
		pager.scrollPanel.AddComponent<RectTransform>();
		pager.scrollPanel.transform.SetParent(main.transform, false);
		if (withBg) {
			pager.scrollBgPanel = new GameObject("PagerScrollBg");
			pager.scrollBgPanel.AddComponent<RectTransform>();
			pager.scrollBgPanel.transform.SetParent(main.transform, false);
		}
		pager.areaPanelPrefab = EngineHost.MakePrefab(area);
		pager.itemTotal = 9;
		pager.areaItemTotal = 4;
		pager.areaPanelWidth = 1000;
		return pager;
	}

	[Fact]
	public void LuckyPanelMakerXSnapsToTheNearestPageWhenADragEnds() {
		LuckyPanelMakerX pager = NewPager(false);
		var scrollRect = pager.scrollPanel.GetComponent<RectTransform>();
		var drawn = new List<int>();
		pager.DrawPanelsOneAt = (id, panels) => drawn.Add(id);
		var ends = new List<string>();
		pager.MoveEndCallBack = (page, total) => ends.Add(page + "/" + total);
		pager.MakeMe();
		pager.updateStatus = true;
		Frames(2);
		Assert.Equal(new[] { 0, 1, 2 }, drawn.OrderBy(i => i));

		EngineHost.SetMouse(true, 5, 0);
		Frames(7);
		Assert.Equal(1750f, scrollRect.anchoredPosition.x);
		Assert.Empty(ends);
		EngineHost.SetMouse(false, 0, 0);
		Frames(40);
		Assert.Equal(2000f, scrollRect.anchoredPosition.x);
		Assert.Equal(new[] { "2/3" }, ends);
		// Page 2 now sits at the view's centre.
		GameObject two = pager.listPanels.Single(p => p.name == "2");
		Assert.Equal(0f, two.transform.localPosition.x + scrollRect.anchoredPosition.x);
	}

	[Fact]
	public void LuckyPanelMakerXKeepsOneBackgroundCopyForEachPageItHolds() {
		LuckyPanelMakerX pager = NewPager(true);
		pager.areaCheckDrawTotal = 0; // only the page in view
		Func<string[]> bgPages = () => Enumerable.Range(0, pager.scrollBgPanel.transform.childCount)
			.Select(i => pager.scrollBgPanel.transform.GetChild(i).gameObject.name).ToArray();
		pager.MakeMe();
		pager.DrawPanelClear(); // in the frame the page starts, before its background copy
		pager.MakeMe();
		pager.updateStatus = true;
		Frames(2);
		Assert.Equal(new[] { "0" }, bgPages());

		// Over to page 1 and straight back: page 1 goes in the frame after it was started.
		EngineHost.SetMouse(true, 20, 0);
		Frames(1);
		EngineHost.SetMouse(true, -20, 0);
		Frames(1);
		EngineHost.SetMouse(false, 0, 0);
		Frames(30);
		Assert.Equal(new[] { "0" }, pager.listPanels.Select(p => p.name));
		Assert.Equal(new[] { "0" }, bgPages());
	}
}
