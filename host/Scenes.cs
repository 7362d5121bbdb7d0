// The start that does Unity's part: the scenes MainScene and LevelScene, built in code (objects, fields,
// prefabs, named children and button wiring, as the scripts expect them), and the host's settings.
using System;
using Honeti;
using UnityEngine;
using UnityEngine.UI;

public static class Settings {
	/// <summary>
	/// Replaced by Apply and read by BuildMainScene.
	/// </summary>
	public static string serverHost = "localhost";

	// Data folder (Application.persistentDataPath, created), match server host (into the scene's
	// LuckyP2PNet.serverMatchUri) and this device's address (Network.player.ipAddress).
	public static void Apply(string dataDir, string server, string ip) {
		Application.persistentDataPath = dataDir;
		serverHost = server;
		Network.localAddress = ip;
	}
}

public static class Scenes {
	public static void Register() {
		// The names must match those loaded by Program and by BtnManager's SceneManager.LoadScene
		// calls.
		EngineHost.RegisterScene("MainScene", BuildMainScene);
		EngineHost.RegisterScene("LevelScene", BuildLevelScene);
	}

	// ---- small builders ----

	static GameObject Node(string name, GameObject parent) {
		var go = new GameObject(name);
		// Each node gets a RectTransform, so code can cast its transform, as done for the tap area
		// and the canvas root.
		go.AddComponent<RectTransform>();
		if (parent != null) {
			// worldPositionStays false keeps the local position relative to the new parent.
			go.transform.SetParent(parent.transform, false);
		}
		return go;
	}

	static GameObject Node(string name, GameObject parent, float x, float y) {
		var go = Node(name, parent);
		go.transform.localPosition = new Vector3(x, y, 0);
		return go;
	}

	static Text Label(string name, GameObject parent, string text, float x = 0, float y = 0) {
		var t = Node(name, parent, x, y).AddComponent<Text>();
		t.text = text;
		return t;
	}

	static Image Picture(string name, GameObject parent, float x = 0, float y = 0) {
		return Node(name, parent, x, y).AddComponent<Image>();
	}

	// A button with an Image and a child Text "<name>Text" (none for a null label); the actions are its
	// onClick listeners.
	static Button Btn(string name, GameObject parent, string label, float x, float y, params Action[] actions) {
		var go = Node(name, parent, x, y);
		go.AddComponent<Image>();
		var b = go.AddComponent<Button>();
		if (label != null) {
			// The child is named "<name>Text"; the game-over page finds "TapToStartBtnText" by
			// that name.
			Label(name + "Text", go, label);
		}
		foreach (Action a in actions) {
			// Each action becomes its own listener, in the given order, so paired actions such as
			// join-and-show-page run first to last.
			b.onClick.AddListener(() => a());
		}
		return b;
	}

	// A button that acts through its BtnManager (not wired here).
	static Button IdBtn(string name, GameObject parent, string label, float x, float y, int btnId) {
		var b = Btn(name, parent, label, x, y);
		// btnId chooses what BtnManager.BtnClicked does, e.g. 40 loads LevelScene and 41
		// MainScene.
		b.gameObject.AddComponent<BtnManager>().btnId = btnId;
		return b;
	}

	static InputField Field(string name, GameObject parent, float x, float y) {
		// A background Image "<name>Bg" is placed at the same position as a sibling, before the
		// field itself.
		Picture(name + "Bg", parent, x, y);
		return Node(name, parent, x, y).AddComponent<InputField>();
	}

	static GameObject Page(string name, GameObject parent) {
		var go = Node(name, parent);
		// Pages start inactive, so OnScreen treats them as hidden until they are shown.
		go.SetActive(false);
		return go;
	}

	static void SharedObjects(Color[] colors) {
		// Both scenes get these objects: GlobalGameHelper with the colours, SoundManager with
		// named empty clips, I18N and the star background.
		var helper = new GameObject("GlobalGameHelper").AddComponent<GlobalGameHelper>();
		helper.colors = colors;

		var sound = new GameObject("SoundManager").AddComponent<SoundManager>();
		sound.beginMusic = Clip("BeginMusic");
		sound.gameMusic = Clip("GameMusic");
		sound.tapAudio = Clip("TapAudio");
		sound.scoreAudio = Clip("ScoreAudio");
		sound.gameOverSuccess = Clip("GameOverSuccess");
		sound.gameOver = Clip("GameOver");

		new GameObject("I18N").AddComponent<I18N>();
		new GameObject("BgStars").AddComponent<BgStarManager>();
	}

	static AudioClip Clip(string name) {
		var clip = new AudioClip();
		clip.name = name;
		return clip;
	}

	static Color Rgb(int rgb) {
		// Splits 0xRRGGBB into fractions of 255; e.g. 0xfeca57 gives 254, 202, 87, which is about
		// 0.996, 0.792, 0.341, with alpha 1.
		return new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f, 1f);
	}

	static Camera SceneCamera() {
		var go = new GameObject("MainCamera");
		// Placed 20 units back on z, looking toward the origin where the planet turns.
		go.transform.localPosition = new Vector3(0, 0, -20);
		var cam = go.AddComponent<Camera>();
		cam.backgroundColor = Rgb(0x202020);
		return cam;
	}

	static GameObject Canvas(out Canvas canvas) {
		var go = Node("Canvas", null);
		canvas = go.AddComponent<Canvas>();
		return go;
	}

	// ---- MainScene ----

	public static void BuildMainScene() {
		Color[] colors = { Rgb(0x2e86de), Rgb(0x10ac84), Rgb(0xee5253), Rgb(0xff9f43), Rgb(0x8854d0) };
		SharedObjects(colors);

		var main = new GameObject("MainController").AddComponent<MainController>();
		new GameObject("MainSceneController").AddComponent<MainSceneController>();
		var player = new GameObject("PlayerController").AddComponent<PlayerController>();
		new GameObject("ScoreManager").AddComponent<ScoreManager>();
		var lucky = new GameObject("LuckyP2PNet").AddComponent<LuckyP2PNet>();
		// Takes the host given on the command line; Settings.Apply must have run before this
		// build.
		lucky.serverMatchUri = Settings.serverHost;
		var p2p = new GameObject("PlayerP2PNet").AddComponent<PlayerP2PNet>();

		Camera cam = SceneCamera();
		cam.gameObject.AddComponent<ScreenShot>();
		// The same camera is handed to MainController and PlayerController.
		main.cam = cam;
		player.gameCameraMain = cam;

		// The 3D world: the planet turns at the origin.
		var planetParent = new GameObject("PlanetParent");
		var groundParent = new GameObject("GroundParent");
		player.planetParent = planetParent;
		player.groundParent = groundParent;

		// Prefabs.
		var planet = new GameObject("Planet");
		planet.AddComponent<Rigidbody>();
		planet.AddComponent<BoxCollider>();
		new GameObject("Body").transform.SetParent(planet.transform, false);
		// The planet prefab has a Rigidbody, a BoxCollider and a child "Body".
		player.stickPrefab = EngineHost.MakePrefab(planet);

		var stone = new GameObject("Stone");
		stone.AddComponent<BlockManager>();
		stone.AddComponent<MeshRenderer>();
		// Stones carry BlockManager and a trigger-sized sphere so BlockManager.OnTriggerEnter sees
		// contacts; the Shield under Status starts inactive.
		stone.AddComponent<SphereCollider>().radius = 0.5f;
		var status = new GameObject("Status");
		status.transform.SetParent(stone.transform, false);
		var shield = new GameObject("Shield");
		shield.AddComponent<MeshRenderer>();
		shield.transform.SetParent(status.transform, false);
		shield.SetActive(false);
		player.stonePrefab = EngineHost.MakePrefab(stone);
		// One prefab serves as both the stone and the block.
		player.blockPrefab = player.stonePrefab;

		player.stoneEffectPrefab = Effect("StoneEffect");
		player.stoneBreakEffectPrefab = Effect("StoneBreakEffect");
		player.successEffectPrefab = Effect("SuccessEffect");
		player.blockColors = new Color[] { Rgb(0xfeca57), Rgb(0xff6b6b), Rgb(0x48dbfb), Rgb(0x1dd1a1), Rgb(0xc8d6e5) };

		var coinAdd = Node("CoinAddText", null);
		coinAdd.AddComponent<Text>();
		main.coinAddTextPrefab = EngineHost.MakePrefab(coinAdd);

		var langBtn = Node("LangBtn", null);
		langBtn.AddComponent<Image>();
		langBtn.AddComponent<Button>();
		langBtn.AddComponent<BtnManager>();
		Label("LangBtnText", langBtn, "");
		// The language button prefab has an empty label; copies are added to the language page.
		main.langBtnPrefab = EngineHost.MakePrefab(langBtn);

		// The UI.
		Canvas canvas;
		var root = Canvas(out canvas);
		main.mainCanvas = canvas;
		main.mainCanvasRect = (RectTransform)root.transform;

		player.bgPanel0 = Picture("BgPanel0", root).gameObject;
		player.bgPanel1 = Picture("BgPanel1", root).gameObject;

		// The order of pageNames fixes each page's index, matching the GamePrepare numbers wired
		// below; e.g. "2 Players" passes 8, and P2PPage is index 8.
		var pages = new GameObject[12];
		string[] pageNames = { "BasePage", "HomePage", "GameHudPage", "ContinuePage", "GameOverPage", "InfoPage",
			"LanguagePage", "HelpPage", "P2PPage", "UserNamePage", "RoomPage", "P2PGamePage" };
		for (int i = 0; i < pages.Length; i++) {
			pages[i] = Page(pageNames[i], root);
			// Pages are added to gamePages in the same order, so list index equals page number.
			main.gamePages.Add(pages[i]);
		}

		// 0: the base under every page but home (the "+N" coins appear here).

		// 1: home.
		Label("TitleText", pages[1], "Tap to fire stones at the planet", 0, 600);
		Btn("PlayBtn", pages[1], "Play", 0, -300, () => player.GameStart());
		// Id 40 loads LevelScene through BtnManager.
		var levelsBtn = IdBtn("LevelsBtn", pages[1], "Levels", -250, -500, 40);
		Btn("P2PBtn", pages[1], "2 Players", 250, -500, () => main.GamePrepare(8));
		Btn("LanguageBtn", pages[1], "Language", -250, -700, () => main.GamePrepare(6));
		Btn("InfoBtn", pages[1], "How to play", 250, -700, () => main.GamePrepare(5));
		main.gameUnlockLevelBtn = levelsBtn.gameObject;

		// 2: the game (also under the continue and game-over pages): level and score labels, a
		// full-screen tap area, the hint button and the hint store.
		player.levelTxt = Label("LevelText", pages[2], "00-01", 0, 860);
		player.scoreTxt = Label("ScoreText", pages[2], "0", 0, 700);
		// The tap area has no label and spans the whole 1024 x 1920 UI, so a tap anywhere fires a
		// stone.
		var tap = Btn("TapArea", pages[2], null, 0, 0, () => player.GameOneTap());
		((RectTransform)tap.transform).sizeDelta = new Vector2(GlobalGameHelper._uiWidth, GlobalGameHelper._uiHeight);
		var hint = IdBtn("HintBtn", pages[2], "Hint", 400, -800, 30);
		Picture("Image", hint.gameObject);
		// The hint count starts from PlayerPrefs "HintTotal", the same key BtnManager reads and
		// changes.
		player.hintTotalText = Label("HintTotalText", hint.gameObject, PlayerPrefs.GetInt("HintTotal").ToString(), 40, 40);
		player.hintBtn = hint;
		// The hint button starts hidden; BtnManager id 30 spends a hint and id 31 buys one.
		hint.gameObject.SetActive(false);
		var store = Node("HintStorePanel", pages[2]);
		store.AddComponent<Image>();
		Label("HintStoreText", store, "Buy a hint for " + PlayerController.hintPrice + " coins", 0, 150);
		IdBtn("BuyHintBtn", store, "Buy a hint", 0, 0, 31);
		Btn("HintStoreCloseBtn", store, "Close", 0, -150, () => store.SetActive(false));
		player.hintStorePanel = store;

		// 3: continue after a loss: video or coins, each a button with a child "Image" and a fill bar.
		Label("ContinueText", pages[3], "Continue?", 0, 300);
		// The returned fill bars are kept by MainController; the buttons act through ids 21
		// (video) and 22 (coins).
		main.gameContinueVideoBar = ContinueButton("VideoContinueBtn", pages[3], "Watch a video", 100, 21);
		main.gameContinueCoinBar = ContinueButton("CoinContinueBtn", pages[3], "Use coins", -100, 22);
		Btn("NoThanksBtn", pages[3], "No thanks", 0, -300, () => main.GameContinueCallBack());
		main.gameBarDisableColor = new Color(0.36f, 0.36f, 0.36f, 1f);
		main.gameBarEnableColors = new Color[] { Color.white, Rgb(0xfeca57) };

		// 4: game over: tap to play again, arcade (records) or level (result) panel.
		var again = Btn("TapToStartBtn", pages[4], "", 0, -400, () => player.GameStart());
		// Created with an empty label, then its child text is found by the "<name>Text" rule and
		// set.
		main.gameOverTapToStart = again.transform.Find("TapToStartBtnText").GetComponent<Text>();
		main.gameOverTapToStart.text = "Tap to play";
		var arcade = Node("ArcadeModePanel", pages[4]);
		var scoreBg = Picture("OverScoreBg", arcade, 0, 300).gameObject;
		main.gameOverScoreBg = scoreBg;
		main.gameOverScoreText = Label("OverScoreText", scoreBg, "");
		main.gameOverRecordScoreText = Label("RecordScoreText", arcade, "000", -200, 100);
		main.gameOverRecordNowScoreText = Label("TodayScoreText", arcade, "000", 200, 100);
		main.gameOverRecordMsgText = Label("RecordMsgText", arcade, "", 0, 0);
		main.gameArcadeModePanel = arcade;
		var levelMode = Node("LevelModePanel", pages[4]);
		main.gameOverSuccess = Label("SuccessText", levelMode, "", 0, 200);
		main.gameLevelModePanel = levelMode;
		main.gameUnlockSettingBtn = IdBtn("OverLevelsBtn", pages[4], "Levels", -250, -650, 40).gameObject;
		Btn("HomeBtn", pages[4], "Home", 250, -650, () => main.GamePrepare(0));
		main.gameOverSuccessColor = Rgb(0xfeca57);
		main.gameOverFailedColor = Rgb(0xff6b6b);

		// 5: an overlay over home.
		Label("InfoText", pages[5], "Tap to fire a stone at the turning planet. A stone that lands on another stone ends the level.", 0, 100);
		Btn("InfoCloseBtn", pages[5], "Close", 0, -300, () => main.GamePrepare(0));

		// 6: languages (the LangBtn copies are added here).
		Label("LanguageTitleText", pages[6], "Language", 0, 700);
		Btn("LanguageBackBtn", pages[6], "Back", 0, -700, () => main.GamePrepare(0));

		// 7: help while the first games start.
		player.helpFinger = Picture("HelpFinger", pages[7], 0, -200);
		player.helpText = Label("HelpText", pages[7], "Tap to fire a stone", 0, 0);

		// 8: P2P.
		Label("P2PTitleText", pages[8], "2 Players", 0, 700);
		Btn("PublicGameBtn", pages[8], "Find a game", 0, 300, () => p2p.PublicFindGame());
		// LuckyP2PNet only reads the match server's answers in P2P mode (gameMode 1), which
		// PrivateGameWillStart sets, so the private room page is entered through it.
		Btn("RoomPageBtn", pages[8], "Private room", 0, 0, () => p2p.PrivateGameWillStart(), () => main.GamePrepare(10));
		Btn("UserNameBtn", pages[8], "User name", 0, -300, () => main.GamePrepare(9));
		Label("PortLabelText", pages[8], "Port", -200, -500);
		p2p.p2pPortInput = Field("PortInput", pages[8], 100, -500);
		Btn("RulesBtn", pages[8], "Rules", -250, -700, () => main.GameShowMsg(0));
		Btn("P2PBackBtn", pages[8], "Back", 250, -700, () => main.GamePrepare(0));

		// 9: user name.
		Label("UserNameLabelText", pages[9], "Your name", 0, 200);
		p2p.privateGameUserName = Field("UserNameInput", pages[9], 0, 0);
		Btn("UserNameOkBtn", pages[9], "OK", 0, -300, () => main.GamePrepare(8));

		// 10: private room: create (id, players, share, start) or join (id typed in).
		Label("RoomIdLabelText", pages[10], "Room", -200, 700);
		p2p.privateGameCreateRoomIDText = Label("RoomIdText", pages[10], "", 100, 700);
		p2p.privateGameRoomPlayersTotalText = Label("RoomPlayersTotalText", pages[10], "", 0, 600);
		p2p.privateGameCreateRoomPlayerText = Label("RoomPlayersText", pages[10], "", 0, 400);
		// Creates the room and then shows page 10 again.
		Btn("CreateRoomBtn", pages[10], "Create a room", 0, 300, () => lucky.GameCreateRoom(), () => main.GamePrepare(10));
		Btn("ShareRoomBtn", pages[10], "Share", -250, 150, () => lucky.GameShareRoomID());
		Btn("StartRoomBtn", pages[10], "Start", 250, 150, () => p2p.PrivateGameStart());
		var roomInput = Field("RoomIdInput", pages[10], 0, -150);
		p2p.privateGameRoomId = roomInput;
		// The field's own Text shows what was typed (Unity's InputField text component).
		var roomInputText = Label("RoomIdInputText", roomInput.gameObject, "");
		// The label becomes the field's text component and is also handed to PlayerP2PNet as the
		// join room id text.
		roomInput.textComponent = roomInputText;
		p2p.privateGameJoinRoomIDText = roomInputText;
		Btn("JoinRoomBtn", pages[10], "Join", 0, -350, () => lucky.GameJoinRoom());
		// Leaving P2P mode reloads the scene (the only way back to gameMode 0).
		IdBtn("RoomLeaveBtn", pages[10], "Leave", 0, -700, 41);

		// 11: a P2P game: loading, waiting, players and scores, the result, then again or leave.
		var loading = Node("LoadingPanel", pages[11]);
		Label("LoadingText", loading, "Loading...", 0, 500);
		p2p.gameStartLoading = loading;
		var waiting = Node("WaitingPanel", pages[11]);
		Label("WaitingText", waiting, "Waiting for players...", 0, 400);
		p2p.game2PButton = waiting;
		var priv = Node("PrivateGamePanel", pages[11]);
		p2p.privateGameInfoText = Label("PlayersInfoText", priv, "", -300, 700);
		p2p.privateGameWinnerText = Label("WinnerText", priv, "", 0, 600);
		p2p.privateGamePanel = priv;
		var pub = Node("PublicGamePanel", pages[11]);
		p2p.gamePlayerScoreText = Label("OtherScoreText", pub, "0", 300, 700);
		p2p.publicGamePanel = pub;
		p2p.gameOverText = Label("P2POverText", pages[11], "", 0, 300);
		Btn("FindAgainBtn", pages[11], "Find a game", -300, -850, () => p2p.PublicFindGame());
		Btn("RematchBtn", pages[11], "New round", 0, -850, () => lucky.GameReCreatedRoom());
		IdBtn("P2PExitBtn", pages[11], "Leave", 300, -850, 41);

		// The coin label sits above every page.
		main.coinText = Label("CoinText", root, "C00", 400, 900);

		// Messages over everything: msg 0 is the P2P rules; OK goes on to the P2P page.
		var msgMain = Node("MsgMainPage", root);
		var rules = Node("RulesMsg", msgMain);
		Label("Text", rules, "You lose when you fall @ behind the leader; the last one playing wins.");
		// OK hides the message and then opens the P2P page.
		Btn("MsgOkBtn", msgMain, "OK", 0, -400, () => main.GameHideMsg(), () => main.GamePrepare(8));
		main.msgMainPage = msgMain;
		// Message index 0 is the rules, the one the Rules button shows with GameShowMsg(0).
		main.msgPages = new GameObject[] { rules };
		msgMain.SetActive(false);
	}

	static ParticleSystem Effect(string name) {
		var go = new GameObject(name);
		var ps = go.AddComponent<ParticleSystem>();
		// The prefab is made from the object, and the ParticleSystem on that same object is
		// returned.
		EngineHost.MakePrefab(go);
		return ps;
	}

	// A continue button (BtnManager with the given id) with a child "Image" and a fill bar, returned.
	static Image ContinueButton(string name, GameObject parent, string label, float y, int btnId) {
		var b = IdBtn(name, parent, label, 0, y, btnId);
		Picture("Image", b.gameObject, -300, 0);
		// The bar's name swaps "Btn" for "Bar", e.g. "VideoContinueBtn" gives "VideoContinueBar".
		return Picture(name.Replace("Btn", "Bar"), b.gameObject, 0, -60);
	}

	// ---- LevelScene ----

	public static void BuildLevelScene() {
		Color[] colors = { Rgb(0x2e86de), Rgb(0x10ac84), Rgb(0xee5253), Rgb(0xff9f43), Rgb(0x8854d0) };
		SharedObjects(colors);
		var level = new GameObject("LevelSceneController").AddComponent<LevelSceneController>();
		// The LevelScene camera is not kept by any field here.
		SceneCamera();
		level.bgColor = Rgb(0x222f3e);
		level.currentItemColor = Rgb(0xfeca57);
		level.worldBtnColors = new Color[] { Rgb(0x2e86de), Rgb(0x10ac84), Rgb(0xee5253), Rgb(0xff9f43), Rgb(0x8854d0), Rgb(0x00d2d3) };

		// Prefabs: world button, level button, path line, scroller page.
		var worldBtn = Node("WorldBtn", null);
		worldBtn.AddComponent<Image>();
		worldBtn.AddComponent<Button>();
		worldBtn.AddComponent<BtnManager>().btnId = 50;
		Label("Text", worldBtn, "");
		// The labels and markers start at zero scale, so OnScreen and Show treat them as hidden
		// until a script gives them a scale.
		Label("Unlock", worldBtn, "", 0, -80).transform.localScale = Vector3.zero;
		Picture("Unlocked", worldBtn, 0, 60).transform.localScale = Vector3.zero;
		Node("Locked", worldBtn, 0, 60).transform.localScale = Vector3.zero;
		level.worldPanelBtnPrefab = EngineHost.MakePrefab(worldBtn);

		var levelBtn = Node("LevelBtn", null);
		levelBtn.AddComponent<Image>();
		levelBtn.AddComponent<Button>();
		// Id 52 plays the level given in btnSubId.
		levelBtn.AddComponent<BtnManager>().btnId = 52;
		((RectTransform)levelBtn.transform).sizeDelta = new Vector2(160, 160);
		Label("Text", levelBtn, "");
		Node("Locked", levelBtn).transform.localScale = Vector3.zero;
		level.levelPanelBtnPrefab = EngineHost.MakePrefab(levelBtn);

		var line = Node("LineImage", null);
		var lineImage = line.AddComponent<Image>();
		((RectTransform)line.transform).sizeDelta = new Vector2(100, 8);
		EngineHost.MakePrefab(line);
		// The prefab is the line object; its Image is what LevelSceneController gets.
		level.lineImagePrefab = lineImage;

		var area = Node("AreaPanel", null);
		// One page prefab with a "Loading" child is shared by both scrollers.
		Node("Loading", area);
		EngineHost.MakePrefab(area);

		// The UI.
		Canvas canvas;
		var root = Canvas(out canvas);
		level.bgImage = Picture("BgImage", root);
		level.bgImage.color = level.bgColor;

		// Two paged scrollers side by side: worlds on screen (x 512), levels off to the right (x 1536).
		var worlds = Maker("WorldList", root, 512, area, 6, 1050, false, level.bgColor);
		var levels = Maker("LevelList", root, 1536, area, 20, 1000, true, Rgb(0x341f97));
		// Order sets the index: 0 is worlds and 1 is levels, as used by TogglePanelMaker and
		// BtnManager id 50.
		level.panelMaker.Add(worlds);
		level.panelMaker.Add(levels);

		var worldUi = Node("WorldUIPanel", root, 512, 0);
		// -512 from the panel's 512 puts the title at x 0.
		Label("WorldTitleText", worldUi, "Worlds", -512, 850);
		Btn("CurrentLevelsBtn", worldUi, "Levels", -200, -850, () => level.TogglePanelMaker(1));
		var levelUi = Node("LevelUIPanel", root, 1536, 0);
		level.levelText = Label("LevelText", levelUi, "", -512, 850);
		Btn("WorldsBtn", levelUi, "Worlds", -800, -850, () => level.TogglePanelMaker(0));
		level.panelMakerUIMainPanel.Add(worldUi);
		level.panelMakerUIMainPanel.Add(levelUi);

		level.coinText = Label("CoinText", root, "0000", 400, 900);
		IdBtn("BackBtn", root, "Back", -400, 900, 41);

		// Message 0: too few coins to unlock a world; a video button (child "Image") and close.
		var msgMain = Node("MsgMainPanel", root);
		var coinsMsg = Node("CoinsMsgPanel", msgMain);
		Label("CoinsMsgText", coinsMsg, "Not enough coins", 0, 200);
		// The video button only closes the message here.
		var video = Btn("VideoBtn", coinsMsg, "Watch a video", 0, 0, () => level.HideMsg());
		Picture("Image", video.gameObject, -200, 0);
		Btn("MsgCloseBtn", coinsMsg, "Close", 0, -200, () => level.HideMsg());
		level.msgMainPanel = msgMain;
		// msgPanels[0] is the not-enough-coins panel that BtnManager id 49 shows with ShowMsg(0).
		level.msgPanels.Add(coinsMsg);
		msgMain.SetActive(false);
	}

	static LuckyPanelMaker Maker(string name, GameObject root, float x, GameObject areaPrefab, int perPage, float pageHeight, bool withBg, Color bg) {
		var main = Node(name + "Panel", root, x, 0);
		var maker = main.AddComponent<LuckyPanelMaker>();
		maker.mainPanel = main;
		if (withBg) {
			// Only a scroller made with withBg gets the "<name>ScrollBg" node; the other leaves
			// scrollBgPanel unset.
			maker.scrollBgPanel = Node(name + "ScrollBg", main);
		}
		maker.scrollPanel = Node(name + "Scroll", main);
		maker.areaPanelPrefab = areaPrefab;
		maker.areaItemTotal = perPage;
		maker.areaPanelHeight = pageHeight;
		maker.bgColor = bg;
		return maker;
	}
}
