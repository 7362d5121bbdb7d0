/*
 * Runs the world and level selection screen. Two LuckyPanelMaker instances build paged button
 * lists: index 0 for worlds and index 1 for levels, each given its draw callback in Start.
 * DrawPanelMaker loads progress from PlayerPrefs or GlobalHelper.LevelDataRead into the static
 * world and level fields before rebuilding a maker, and the draw callbacks read those fields to
 * mark each button as current, selectable, purchasable or locked. TogglePanelMaker redraws the
 * chosen maker and slides both makers and their UI panels, with a counter blocking new toggles
 * while tweens are outstanding. A message overlay and a coin label complete the screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class LevelSceneController : MonoBehaviour {
    /// <summary>
    /// Static, so the value outlives this controller; DrawPanelMaker and TogglePanelMaker reload it
    /// from the "World" pref.
    /// </summary>
    public static int world = 0;
    public static int worldMax;

    public static int level;
    public static int levelMax;
    /// <summary>
    /// Third value returned by GlobalHelper.LevelDataRead for the current world.
    /// </summary>
    public static int levelMaxPlayTimes;
    public Color bgColor;
    public Image bgImage;
    public Text coinText;
    public Text levelText;
    public Color currentItemColor;

    public GameObject worldPanelBtnPrefab;
    public GameObject worldBtnPointPrefab;
    public Color[] worldBtnColors;

    public GameObject levelPanelBtnPrefab;
    public LineRenderer linePrefab;
    public Image lineImagePrefab;

    /// <summary>
    /// Index 0 pages worlds and index 1 pages levels; panelMakerUIMainPanel uses the same indices
    /// and slides together with each maker's mainPanel.
    /// </summary>
    public List<LuckyPanelMaker> panelMaker = new List<LuckyPanelMaker>();
    public List<GameObject> panelMakerUIMainPanel = new List<GameObject>();

    /// <summary>
    /// The unlock price grows by 20 coins per world and is capped at 2000. For example, world 7
    /// costs 140, and world 150 would cost 3000 but is clamped to 2000.
    /// </summary>
    public static int worldGetPrice(int mWorld) {
        var price = mWorld * 20;
        if(price > 2000) {
            price = 2000;
        }
        return price;
    }

    private float mouseMovedX = 0;
    private float lastFrameMousePositionX = 100000;

    /// <summary>
    /// Holds which maker, 0 for worlds or 1 for levels, was last drawn.
    /// </summary>
    private int showObjectId = 0;
    /// <summary>
    /// Read in Awake, before Start stores 1 in the pref, so the first-visit hint in
    /// WorldDrawPanelAt still appears during this first visit.
    /// </summary>
    private int levelHelpIsUsed;

    void Awake() {
        // A second controller removes itself and returns before reassigning instance, so the first
        // controller stays in charge.
        if(instance) {
            DestroyImmediate(gameObject);
            return;
        }
        instance = this;

        levelHelpIsUsed = PlayerPrefs.GetInt("HelpLevelUsed", 0);
    }

    public static LevelSceneController instance;
    void Start() {
        GlobalGameHelper.SetCamera(true);
        GlobalHelper.AdHideBannerTry();
        // Adding zero coins only refreshes coinText.
        AddCoin(0);

        msgMainPanel.SetActive(false);

        // Both callbacks are set before the first DrawPanelMaker call. Each takes a page id and
        // that page's panel array.
        panelMaker[0].DrawPanelsOneAt = WorldDrawPanelAt;
        panelMaker[1].DrawPanelsOneAt = LevelDrawPanelAtList;
        DrawPanelMaker(0);

        // Only the pref changes here; the cached field keeps 0 for the rest of this scene.
        if(levelHelpIsUsed == 0) {
            PlayerPrefs.SetInt("HelpLevelUsed", 1);
        }
    }

    /// <summary>
    /// For mType 0 or 1, this clears that maker, reloads its progress values, sets its item count
    /// and current id, and rebuilds it. Any other value does nothing except set showObjectId.
    /// </summary>
    public void DrawPanelMaker(int mType) {
        showObjectId = mType;

        if(mType == 0) {
            panelMaker[0].DrawPanelClear();
            world = PlayerPrefs.GetInt("World");
            worldMax = PlayerPrefs.GetInt("WorldMax");

            // Counts worlds 0 through worldMax, capped at GlobalGameHelper.maxWorld; for example,
            // worldMax 3 gives 4 items.
            panelMaker[0].itemTotal = worldMax + 1;
            if(panelMaker[0].itemTotal > GlobalGameHelper.maxWorld) {
                panelMaker[0].itemTotal = GlobalGameHelper.maxWorld;
            }
            panelMaker[0].itemNowId = world;

            panelMaker[0].updateStatus = true;

            panelMaker[0].MakeMe();
        }
        else if(mType == 1) {
            panelMaker[1].DrawPanelClear();
            // Element 0 is the current level, element 1 is the highest unlocked level and element
            // 2 goes to levelMaxPlayTimes. The clamps keep the current level at 1 or more and the
            // maximum between the current level and maxLevel, so {0, 0, n} becomes {1, 1, n}.
            var levelInfo = GlobalHelper.LevelDataRead(world);
            if(levelInfo[0] < 1) levelInfo[0] = 1;
            if(levelInfo[1] < levelInfo[0]) levelInfo[1] = levelInfo[0];
            if(levelInfo[1] > GlobalGameHelper.maxLevel) levelInfo[1] = GlobalGameHelper.maxLevel;

            level = levelInfo[0];
            levelMax = levelInfo[1];
            levelMaxPlayTimes = levelInfo[2];

            // Shows, for example, "02-015" for world 2, level 15.
            levelText.text = string.Format("{0:D2}-{1:D3}", world, level);

            // Counts levels up to levelMax plus one, capped at GlobalGameHelper.maxLevel.
            panelMaker[1].itemTotal = levelInfo[1] + 1;
            if(panelMaker[1].itemTotal > GlobalGameHelper.maxLevel) {
                panelMaker[1].itemTotal = GlobalGameHelper.maxLevel;
            }
            panelMaker[1].itemNowId = levelInfo[0];

            panelMaker[1].updateStatus = true;

            panelMaker[1].MakeMe();
        }
    }

    /// <summary>
    /// Counts outstanding slide tweens; any positive value makes TogglePanelMaker return at once.
    /// </summary>
    private int togglePanelRunningStatus;
    private void TogglePanelCompleted() {
        // Each of the four slide tweens calls this on completion, and the clamp holds the counter
        // at zero after the first two.
        togglePanelRunningStatus--;
        if(togglePanelRunningStatus < 0) {
            togglePanelRunningStatus = 0;
        }
    }
    public void TogglePanelMaker(int mType) {
        if(togglePanelRunningStatus > 0) {
            return;
        }
        togglePanelRunningStatus = 2;

        // For worlds, the level maker stops updating. For levels, DrawPanelMaker sets
        // panelMaker[1].updateStatus itself, and the world maker is stopped afterwards.
        if(mType == 0) {
            panelMaker[0].updateStatus = true;
            panelMaker[1].updateStatus = false;
            world = PlayerPrefs.GetInt("World");
            DrawPanelMaker(mType);
        }
        else if(mType == 1) {
            world = PlayerPrefs.GetInt("World");
            DrawPanelMaker(mType);
            panelMaker[0].updateStatus = false;
        }
        showObjectId = mType;

        // t is the duration of every slide and colour tween here; at 0 the moves have no visible
        // animation.
        float t = 0;
        // Lists the makers in move order: the one being shown first, then the other.
        int[] sort = new int[] { 0, 1 };

        if(mType == 1) {
            sort[0] = 1;
            sort[1] = 0;
        }

        for(int i = 0; i < 2; i++) {
            var target = panelMaker[sort[i]];
            target.mainPanel.transform.DOKill();
            var uiTarget = panelMakerUIMainPanel[sort[i]];
            uiTarget.transform.DOKill();
            // The shown panel and its UI panel are first placed at x 1536, then every panel moves
            // left by _uiWidth relative to its current position.
            var movePoint = new Vector3(1536, 0, 0);
            if(i == 0) {
                target.mainPanel.GetComponent<RectTransform>().anchoredPosition = movePoint;
                target.mainPanel.transform.DOLocalMoveX(-GlobalGameHelper._uiWidth, t).SetRelative(true).OnComplete(TogglePanelCompleted);

                uiTarget.GetComponent<RectTransform>().anchoredPosition = movePoint;
                uiTarget.transform.DOLocalMoveX(-GlobalGameHelper._uiWidth, t).SetRelative(true).OnComplete(TogglePanelCompleted);
            }
            else {
                target.mainPanel.transform.DOLocalMoveX(-GlobalGameHelper._uiWidth, t).SetRelative(true).OnComplete(TogglePanelCompleted);
                uiTarget.transform.DOLocalMoveX(-GlobalGameHelper._uiWidth, t).SetRelative(true).OnComplete(TogglePanelCompleted);
            }
        }

        bgImage.DOKill();
        // The background fades toward the chosen maker's bgColor.
        bgImage.DOColor(panelMaker[mType].bgColor, t);
    }

    /// <summary>
    /// Fills one page of world buttons into mPanels[0]. Page p covers world ids from p times
    /// areaItemTotal upward; with areaItemTotal 6, page 1 shows worlds 6 to 11 and stops early
    /// after maxWorld.
    /// </summary>
    public void WorldDrawPanelAt(int mPageId, GameObject[] mPanels) {
        var target = panelMaker[0];
        var pagePanel = mPanels[0];

        var worldGroup = target.areaItemTotal;
        var idPage = mPageId * worldGroup;
        for(int i = 0; i < worldGroup; i++) {
            var showId = i + idPage;
            if(showId > GlobalGameHelper.maxWorld) {
                break;
            }

            // Places buttons in two columns at x -180 and 180, with rows 350 apart starting 150
            // below the top. For example, i 3 is the right column, second row, at y = height/2 -
            // 500. The button for maxWorld is centred.
            var movePoint = new Vector3(i % 2 == 0 ? -180 : 180, 0);
            movePoint.y = (target.areaPanelHeight / 2f) - 150 - Mathf.Floor(i / 2) * 350;
            if(showId == GlobalGameHelper.maxWorld) {
                movePoint.x = 0;
            }

            var btnObject = Instantiate(worldPanelBtnPrefab, movePoint, Quaternion.identity);
            btnObject.transform.SetParent(pagePanel.transform, false);

            var btnManager = btnObject.GetComponent<BtnManager>();

            // Colours cycle by index through six entries, so worldBtnColors needs at least six.
            var currentColor = worldBtnColors[i % 6];

            Image panelColor = btnObject.GetComponent<Image>();
            var loc = btnObject.transform.Find("Text");
            Text text = loc.GetComponent<Text>();

            loc = btnObject.transform.Find("Unlock");
            Text unlockText = loc.GetComponent<Text>();

            loc = btnObject.transform.Find("Unlocked");
            Image unLockedColor = loc.GetComponent<Image>();

            text.color = currentColor;
            unLockedColor.color = currentColor;

            // Id -1 shows the Arcade sprite with no number, and when unlocked it gets btnId 51.
            if(showId == -1) {
                text.text = string.Empty;

                unLockedColor.transform.localScale = new Vector3(1, 1);
                unLockedColor.sprite = Resources.Load<Sprite>("Selrelia/Images/Btn/Btn_Arcade");
            }
            else {
                text.text = string.Format("{0:D2}", showId);
            }

            // On the first visit, world 1's button pulses its alpha toward 0.2 in an endless loop.
            if(showId == 1 && levelHelpIsUsed == 0) {
                btnObject.GetComponent<Image>().DOFade(0.2f, 0.5f).SetLoops(-1);
            }

            btnObject.GetComponent<Image>().color = new Color(0, 0, 0, 0.6f);
            // Worlds up to worldMax are selectable; the current one is dimmed and the others are
            // filled with their cycle colour and white text. The next world gets btnId 49 and
            // shows its worldGetPrice. Later worlds are disabled, with the Locked child scaled up
            // to show.
            if(showId <= worldMax) {
                btnManager.btnSubId = showId;

                if(showId == world) {
                    panelColor.color = new Color(0, 0, 0, 0.3f);
                }
                else {
                    panelColor.color = currentColor;
                    text.color = Color.white;
                    unLockedColor.color = Color.white;
                }

                if(showId == -1) {
                    btnManager.btnId = 51;
                }
                else {
                    unLockedColor.transform.localScale = new Vector3(1, 1);
                }
            }
            else if(showId == (worldMax + 1)) {
                btnManager.btnId = 49;
                btnManager.btnSubId = showId;

                unlockText.transform.localScale = new Vector3(1, 1);
                unlockText.text = LevelSceneController.worldGetPrice(showId).ToString();
            }
            else {
                btnManager.btnId = 0;
                btnManager.btnSelf.enabled = false;
                loc = btnObject.transform.Find("Locked");
                loc.localScale = new Vector3(1, 1);
            }
        }
    }

    /// <summary>
    /// Lays out level buttons in a grid of 4 columns with 160 px cells and 20 px gaps. leftX =
    /// -(640 + 60)/2 + 80 = -270, so the columns sit at -270, -90, 90 and 270, and rows start 130
    /// below the top.
    /// </summary>
    public void LevelDrawPanelAtList(int mPageId, GameObject[] mPanels) {
        var target = panelMaker[1];
        var pagePanel = mPanels[0];

        var panelHeight = target.areaPanelHeight;
        var centerY = panelHeight / 2f;

        var levelGroup = target.areaItemTotal;

        var pageId = mPageId * levelGroup;

        var horizontalCount = 4.0f;
        var panelMargin = 20f;
        var panelSize = 160.0f;

        var leftX = -(panelSize * horizontalCount + (horizontalCount - 1) * panelMargin) / 2 + panelSize / 2;

        var verticalCount = 5.0f;
        var panelMarginVertical = 20.0f;
        var panelSizeVertical = 160.0f;

        var upY = centerY - panelSizeVertical / 2 - 50;
        for(int i = 0; i < levelGroup; i++) {
            // Level ids are 1-based; page 0 with areaItemTotal 20 shows levels 1 to 20.
            var showId = i + pageId + 1;
            if(showId > GlobalGameHelper.maxLevel) {
                break;
            }

            // Division by the float 4.0 gives the row; for example, i 6 lands in column 2 (x 90),
            // row 1 (y = upY - 180).
            var xID = i % horizontalCount;
            var yID = Mathf.FloorToInt(i / horizontalCount);

            var X = leftX + (panelSize + panelMargin) * xID;
            var Y = upY - (panelSizeVertical + panelMarginVertical) * yID;
            var movePoint = new Vector3(X, Y);

            var btnObject = Instantiate(levelPanelBtnPrefab, movePoint, Quaternion.identity);
            btnObject.transform.SetParent(pagePanel.transform, false);
            var btnManager = btnObject.GetComponent<BtnManager>();

            // Levels up to levelMax are clickable and the current one is highlighted. Later levels
            // are disabled and faded, with the number hidden and the lock shown.
            if(showId <= levelMax) {
                btnManager.btnSubId = showId;

                var txt = btnObject.transform.Find("Text").GetComponent<Text>();
                txt.text = showId.ToString();

                if(showId == level) {
                    btnObject.GetComponent<Image>().color = currentItemColor;
                }
            }
            else {
                btnManager.btnId = 0;
                btnManager.btnSelf.enabled = false;
                btnObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.1f);
                btnObject.transform.Find("Text").localScale = new Vector3(0, 0);
                btnObject.transform.Find("Locked").localScale = new Vector3(1, 1);
            }
        }
    }

    /// <summary>
    /// Places level buttons along a zigzag path instead of a grid. The path is seeded by a hash of
    /// world, page and luckyHash, so a given page always gets the same layout. Four points run from
    /// (0, -100) to (0, -100 + panelHeight), and the two middle points are pushed to opposite
    /// sides. Line images for the path go into mPanels[1], and buttons are spaced evenly along its
    /// length.
    /// </summary>
    public void LevelDrawPanelAt(int mPageId, GameObject[] mPanels) {
        var target = panelMaker[1];
        var pagePanel = mPanels[0];

        var panelHeight = target.areaPanelHeight;
        var centerY = panelHeight / 2f;

        var hashString = string.Format("LevelDrawPanelAt World {0}, Page {1}, Hash {2}", world, mPageId, GlobalGameHelper.luckyHash);
        var levelColor = Color.white;

        // Hash parity picks the starting side: 1 stays 1 and 0 becomes -1.
        var pointPreDirection = (int)(GlobalHelper.RandomXXHashGetCode(hashString + " direction") % 2);
        if(pointPreDirection == 0) {
            pointPreDirection = -1;
        }

        var count = 4;
        var X = 0;
        var Y = -100;
        var bgPoints = new Vector2[count];
        bgPoints[0] = new Vector2(X, Y);
        bgPoints[count - 1] = new Vector2(X, Y + panelHeight);

        var preMaxOffSet = 400;
        var preMinOffSet = 0;

        // Runs for the two middle points; the second flips direction, so the two bends sit on
        // opposite sides. offSetX falls in [preMinOffSet, preMaxOffSet), and offSetY is Y + 200 +
        // i*300 plus 0 to 299, both taken from the same hash value.
        for(var i = 0; i < count - 2; i++) {
            if(i % 2 == 1) {
                pointPreDirection *= -1;
            }

            var hashString2 = hashString + "Pos " + i.ToString();
            var offSetX = (int)(GlobalHelper.RandomXXHashGetCode(hashString2) % (preMaxOffSet - preMinOffSet)) + preMinOffSet;
            var offSetY = (int)(GlobalHelper.RandomXXHashGetCode(hashString2) % 300) + Y + 200 + i * 300;

            if(i % 2 == 0 && offSetX < preMaxOffSet / 2) //每2組過一半x的限制，
            {
                // For example, a first offset of 50 raises the minimum to 150, so the next offset
                // falls in [150, 400).
                preMinOffSet = (int)(preMaxOffSet / 2 - offSetX);
            }

            bgPoints[i + 1] = new Vector2(X + offSetX * pointPreDirection, offSetY);
        }

        var levelGroup = target.areaItemTotal;

        var pointColor = levelColor;
        var magnitudes = new float[count - 1];
        var lineLength = 0f;
        var Cos = new float[count - 1];
        var atans = new float[count - 1];
        var Sin = new float[count - 1];

        // Each segment image is as wide as the segment, pivots at its left middle, sits at the
        // segment start and is rotated by the atan2 angle. The cached sin and cos let buttons step
        // along it.
        for(var i = 0; i < count - 1; i++) {
            var lineImage = Instantiate<Image>(lineImagePrefab);
            lineImage.transform.SetParent(mPanels[1].transform, false);

            var rt = lineImage.GetComponent<RectTransform>();
            var lineVector = bgPoints[i + 1] - bgPoints[i];
            magnitudes[i] = lineVector.magnitude;
            lineLength += magnitudes[i];

            rt.sizeDelta = new Vector2(magnitudes[i], rt.sizeDelta.y);
            rt.pivot = new Vector2(0, 0.5f);
            rt.localPosition = bgPoints[i];

            atans[i] = Mathf.Atan2(lineVector.y, lineVector.x);
            rt.localRotation = Quaternion.Euler(0, 0, atans[i] * Mathf.Rad2Deg);

            Sin[i] = Mathf.Sin(atans[i]);
            Cos[i] = Mathf.Cos(atans[i]);

            lineImage.color = pointColor;
        }

        // Step between buttons along the path; a path 1500 long with 20 items per page gives 75.
        var addX = lineLength / target.areaItemTotal;

        var moveCount = 0;
        var totalDistance = 0f;
        var itemTotal = target.areaItemTotal;
        var idPage = mPageId * levelGroup;

        for(int i = 0; i < itemTotal; i++) {
            var showId = i + idPage + 1;

            // A button's position is its segment's start point plus the distance travelled along
            // that segment's direction.
            var moveX = totalDistance * Cos[moveCount] + bgPoints[moveCount].x;
            var moveY = totalDistance * Sin[moveCount] + bgPoints[moveCount].y;

            // On the last page, the final button snaps to the end point of the path.
            if(i == itemTotal - 1 && mPageId == target.areaTotal - 1) {
                moveCount = count - 2;
                moveX = bgPoints[count - 1].x;
                moveY = bgPoints[count - 1].y;
            }

            var movePoint = new Vector3(moveX, moveY - centerY);
            var btnObject = Instantiate(levelPanelBtnPrefab, movePoint, Quaternion.identity);
            btnObject.transform.SetParent(pagePanel.transform, false);

            var rt = btnObject.GetComponent<RectTransform>();
            rt.anchoredPosition = movePoint;
            // Buttons are turned to the segment angle minus 90 degrees.
            rt.localRotation = Quaternion.Euler(0, 0, atans[moveCount] * Mathf.Rad2Deg - 90);

            BtnManager btnManager = btnObject.GetComponent<BtnManager>();
            if(showId <= levelMax) {

                btnManager.btnSubId = showId;
                btnObject.transform.Find("Text").GetComponent<Text>().text = showId.ToString();

                if(showId == level) {
                    btnObject.GetComponent<Image>().color = currentItemColor;
                }
            }
            else {
                btnManager.btnId = 0;
                btnManager.btnSelf.enabled = false;

                btnObject.transform.Find("Text").localScale = new Vector3(0, 0);
                btnObject.transform.Find("Locked").localScale = new Vector3(1, 1);
            }

            // When the next step passes the end of the current segment, the leftover distance
            // carries into the next segment, skipping any segments shorter than the remainder.
            if(totalDistance + addX > magnitudes[moveCount]) {
                totalDistance = totalDistance + addX - magnitudes[moveCount];
                moveCount += 1;
                if(moveCount > count - 1) {
                    moveCount = count - 1;
                }
                else {
                    while(moveCount < count - 1 && totalDistance > magnitudes[moveCount]) {
                        totalDistance -= magnitudes[moveCount];
                        moveCount += 1;
                        if(moveCount >= count - 1) {
                            break;
                        }
                    }
                }
            }
            else {
                totalDistance += addX;
            }
        }
    }

    void Update() {
        Input.GetMouseButton(0);
    }

    /// <summary>
    /// Passes the amount to GlobalHelper, then shows the total padded to four digits; 37 shows as
    /// "0037".
    /// </summary>
    public void AddCoin(int mAddCoinTotal) {
        GlobalHelper.AddCoins(mAddCoinTotal);
        coinText.text = string.Format("{0:D4}", GlobalHelper.GetCoins());
    }

    public GameObject msgMainPanel;
    public List<GameObject> msgPanels = new List<GameObject>();
    /// <summary>
    /// Shows the overlay and only the panel at index mType, hiding the rest; an index out of range
    /// hides every panel. On panel 0, VideoBtn is enabled at full opacity only when an ad video is
    /// ready, and otherwise it is disabled and drawn at 25% alpha.
    /// </summary>
    public void ShowMsg(int mType) {
        msgMainPanel.SetActive(true);
        msgMainPanel.transform.localScale = new Vector3(1, 1, 1);
        for(int i = 0; i < msgPanels.Count; i++) {
            if(i == mType) {
                msgPanels[i].SetActive(true);
                msgPanels[i].transform.localScale = new Vector3(1, 1, 1);
                if(i == 0) {
                    var found = msgPanels[i].transform.Find("VideoBtn");
                    if(!GlobalHelper.AdVideoReady()) {
                        found.GetComponent<Button>().enabled = false;
                        found.Find("Image").GetComponent<Image>().color = new Color(1, 1, 1, 0.25f);
                    }
                    else {
                        found.GetComponent<Button>().enabled = true;
                        found.Find("Image").GetComponent<Image>().color = new Color(1, 1, 1, 1);
                    }
                }
            }
            else {
                msgPanels[i].SetActive(false);
            }
        }
    }

    public void HideMsg() {
        msgMainPanel.SetActive(false);
    }
}
