/*
 * Drives the game's menu pages as one scene-wide singleton: it shows and hides the page objects in
 * gamePages, fills in result, continue, language and match screens, and hands out coins earned by
 * play time. GamePrepare(id) is the hub: it first hides every page but page 0, pays out coins,
 * then runs the branch for the requested page and finally records it in gamePageId.
 * GamePrepareToggle reads gamePageId to rebuild the page set that lies under an overlay page.
 * Update adds to the static coinTimer during play, and GamePrepare turns that time into coins. The
 * continue page returns to the results page by itself after a five-second coroutine.
 */
using DG.Tweening;
using Honeti;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, and set again in Update if it is empty; the static helpers below use it
    /// without a null check.
    /// </summary>
    public static MainController instance = null;

    public GameObject homeGameCube;
    public GameObject homeGameCubeLine;
    public Camera cam;
    public Canvas mainCanvas;
    public RectTransform mainCanvasRect;

    [HideInInspector]
    public int gameIsRunning = 0;
    [HideInInspector]
    public int gamePageId = 0;
    public GameObject msgMainPage;
    public GameObject[] msgPages;

    /// <summary>
    /// Starts at -2, so the first mapGetRandColorId call has no current color to exclude.
    /// </summary>
    public int mapColorId = -2;


    public GameObject langBtnPrefab;

    public List<GameObject> gamePages = new List<GameObject>();

    public GameObject gameArcadeModePanel;
    public GameObject gameLevelModePanel;
    public Text gameOverScoreText;
    public Text gameOverRecordScoreText;
    public Text gameOverRecordNowScoreText;
    public Text gameOverRecordMsgText;
    public Text coinText;
    public GameObject coinAddTextPrefab;
    /// <summary>
    /// Seconds of play not yet turned into coins. It is static, so the total outlives this
    /// instance, and GamePrepare removes one coin's worth of 20 s for each coin it pays.
    /// </summary>
    public static float coinTimer;

    public Image gameContinueVideoBar;
    public Image gameContinueCoinBar;
    public Color gameBarDisableColor;
    public Color[] gameBarEnableColors;

    [HideInInspector]
    public int gameIsPrepared = 1;

    public GameObject gameUnlockBtn;
    public GameObject gameUnlockSettingBtn;
    public GameObject gameUnlockLevelBtn;
    /// <summary>
    /// Start position of each button. The jump tweens move the buttons, so each visit to the
    /// results page resets them to these positions first.
    /// </summary>
    Vector3 gameUnlockBtnZeroPos;
    Vector3 gameUnlockSettingBtnZeroPos;
    Vector3 gameUnlockLevelBtnZeroPos;

    public Text gameOverSuccess;
    public Text gameOverTapToStart;

    public GameObject gameOverScoreBg;
    public Color gameOverSuccessColor;
    public Color gameOverFailedColor;

    // Use this for initialization
    void Awake()
    {
        // A second copy is destroyed at once, so the first instance stays the one the static
        // methods use.
        if (instance)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            instance = this;
        }
    }


    void Start()
    {
        GlobalGameHelper.SetCamera(false);

        // The unlock buttons are optional, so each one is checked before its position is read.
        if (gameUnlockBtn)
        {
            gameUnlockBtnZeroPos = gameUnlockBtn.transform.localPosition;
        }

        if (gameUnlockSettingBtn)
        {
            gameUnlockSettingBtnZeroPos = gameUnlockSettingBtn.transform.localPosition;
        }
        if (gameUnlockLevelBtn)
        {
            gameUnlockLevelBtnZeroPos = gameUnlockLevelBtn.transform.localPosition;
        }
        for (int i = 0; i < gamePages.Count; i++)
        {
            // Resets every page to full scale before the first GamePrepare.
            gamePages[i].transform.localScale = new Vector3(1f, 1f, 1f);
        }

        GamePrepare(0);
    }
    /// <summary>
    /// mapColorId moves to a new random palette index, but the background ends as the fixed dark
    /// grey set last.
    /// </summary>
    public static void mapBgColorChange()
    {
        instance.mapColorId = mapGetRandColorId(instance.mapColorId);
        instance.cam.backgroundColor = GlobalGameHelper.instance.colors[instance.mapColorId];

        instance.cam.backgroundColor = new Color(0x20 / 255f, 0x20 / 255f, 0x20 / 255f);
    }

    /// <summary>
    /// Picks a random palette index that differs from mNowId. Passing -1 uses the current
    /// mapColorId, and any negative id allows every index. With 5 colors and mNowId 2, the draw is
    /// from 0 to 3, and a draw of 2 becomes 4, so the result is one of 0, 1, 3 or 4.
    /// </summary>
    public static int mapGetRandColorId(int mNowId)
    {
        //-1 不包括自己
        int mTotal = GlobalGameHelper.instance.colors.Length;
        if (mNowId == -1)
        {
            mNowId = instance.mapColorId;
        }
        if (mNowId > -1)
        {
            mTotal -= 1;
        }
        int randColor = UnityEngine.Random.Range(0, mTotal);
        if (mNowId > -1 && randColor == mNowId)
        {
            randColor = GlobalGameHelper.instance.colors.Length - 1;
        }

        return randColor;
    }

    /// <summary>
    /// Saves the coins through GlobalHelper and then shows the new total with at least two digits;
    /// 5 coins shows as "C05". It is also called with 0 to refresh the label.
    /// </summary>
    public void AddCoin(int mAddCoinTotal)
    {
        GlobalHelper.AddCoins(mAddCoinTotal);
        coinText.text = string.Format("C{0:D2}", GlobalHelper.GetCoins());
    }

    /// <summary>
    /// Returns the stored "HelpLevelUsed" value. While that value is still below 1, it returns -1
    /// if the player has fewer than 3 plays or fewer than 3 coins. A result of 0 therefore means
    /// unused but eligible.
    /// </summary>
    int GamePrepareCheckLevelUsed()
    {
        //未游戏过，0
        int mLevelIsUsed = PlayerPrefs.GetInt("HelpLevelUsed", 0);
        if (mLevelIsUsed < 1)
        {
            if (GlobalHelper.GetPlayTimes() < 3 || GlobalHelper.GetCoins() < 3)
            {
                return -1;
            }
        }
        return mLevelIsUsed;
    }

    /// <summary>
    /// Index 0 is skipped because every branch of GamePrepare decides on its own whether page 0 is
    /// shown.
    /// </summary>
    public void GamePrepareHide()
    {
        for (int i = 0; i < gamePages.Count; i++)
        {
            if (i != 0)
            {
                GamePrepareHide(i);
            }
        }
    }
    public void GamePrepareShow(int mPageId)
    {
        gamePages[mPageId].SetActive(true);
    }
    public void GamePrepareHide(int mPageId)
    {
        gamePages[mPageId].SetActive(false);
    }
    /// <summary>
    /// Page 0 swaps itself for page 1. Page 1 also brings up pages 0, 4 and 2; the page 2 branch
    /// shows 2 and 3 on its own. Other ids do nothing.
    /// </summary>
    public void GamePrepareToggle(int mPageId)
    {
        if (mPageId == 0)
        {
            GamePrepareHide(0);
            GamePrepareShow(1);
        }
        else if (mPageId == 1)
        {
            GamePrepareShow(0);
            GamePrepareShow(4);
            GamePrepareShow(2);
        }
    }


    public void GamePrepare(int mPageId)
    {
        GamePrepareHide();

        // Restarts the menu music only when sound status is 0, a music type is set, the target is
        // not the continue page and no music is playing.
        if (SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType > 0 && mPageId != 2 && !SoundManager.instance.IsMusicOn())
        {
            SoundManager.instance.Stop();
            SoundManager.instance.PlayMusic(SoundManager.instance.beginMusic, true);
        }

        //加金币咯
        var mMax = 20;
        int mAddCoinTotal = 0;
        // Pays one coin per full 20 s and keeps the remainder. A coinTimer of 47 gives 2 coins and
        // leaves 7.
        if (coinTimer >= mMax)
        {
            mAddCoinTotal = (int)(coinTimer / mMax);
            coinTimer -= mAddCoinTotal * mMax;
        }

        AddCoin(mAddCoinTotal);
        // The floating "+n" label is skipped in a networked match with match type 1, and it is
        // destroyed after 2.5 s.
        if (mAddCoinTotal > 0 && !(PlayerController.instance.gameMode > 0 && LuckyP2PNet.instance.gameMatchType == 1))
        {
            var mObj = Instantiate(coinAddTextPrefab);
            var mText = mObj.GetComponent<Text>();
            mText.text = string.Format("+{0}", mAddCoinTotal);
            mObj.transform.SetParent(gamePages[0].transform, false);
            Destroy(mObj, 2.5f);

        }





        // Page 0 is hidden when page 0 is requested, because the toggle then shows page 1 in its
        // place. For every other page it stays visible behind the page.
        if (mPageId == 0)
        {
            GamePrepareHide(0);
        }
        else
        {
            GamePrepareShow(0);
        }

        if (mPageId == 0)
        {
            GamePrepareCall();
            GamePrepareToggle(mPageId);

            //隐藏广告
            GlobalHelper.AdHideBannerTry();
        }
        else if (mPageId == 1)
        {
            bool mIsLevelInfo = false;

            // The level layout is used for a world index of 0 or more in game mode 0; anything
            // else uses the arcade panel.
            if (PlayerController.world > -1 && PlayerController.instance.gameMode == 0)
            {
                mIsLevelInfo = true;
            }

            // Stays transparent white in arcade mode. In level mode it takes the success or
            // failure color at alpha 0, so the fades below bring the text in from invisible.
            Color mGameResultTapColor = new Color(1, 1, 1, 0);
            if (mIsLevelInfo)
            {
                gameArcadeModePanel.SetActive(false);
                gameLevelModePanel.SetActive(true);

                PlayerController.instance.scoreTxt.gameObject.SetActive(false);

                if (PlayerController.instance.gameOverType == 1)
                {
                    mGameResultTapColor = gameOverSuccessColor;
                    mGameResultTapColor.a = 0;
                }
                else
                {
                    mGameResultTapColor = gameOverFailedColor;
                    mGameResultTapColor.a = 0;
                }
            }
            else
            {
                gameArcadeModePanel.SetActive(true);
                gameLevelModePanel.SetActive(false);
            }
            // Chooses the next palette index with GlobalHelper.RandomGetDifferentInt, using the
            // current colorId and the last palette index. The background panel then tweens to that
            // color over 3 s.
            GlobalGameHelper.colorId = GlobalHelper.RandomGetDifferentInt(GlobalGameHelper.colorId, GlobalGameHelper.instance.colors.Length - 1, 0);


            PlayerController.instance.bgPanel0.GetComponent<Image>().DOColor(GlobalGameHelper.instance.colors[GlobalGameHelper.colorId], 3f);


            GamePrepareToggle(mPageId);

            // Stops any earlier fade before the color is reset, so a quick return to this page
            // starts a fresh fade.
            gameOverTapToStart.DOKill();
            gameOverTapToStart.color = mGameResultTapColor;
            gameOverTapToStart.DOFade(1, 1.5f).SetDelay(0.5f);

            if (mIsLevelInfo)
            {
                gameOverSuccess.DOKill();
                gameOverSuccess.color = mGameResultTapColor;
                gameOverSuccess.DOFade(1, 1.5f);

                if (PlayerController.instance.gameOverType == 1)
                {
                    gameOverSuccess.text = I18N.instance.getValue("^success").ToUpper();
                }
                else
                {
                    gameOverSuccess.text = I18N.instance.getValue("^game_over").ToUpper();
                }

            }
            else
            {
                // Shown with at least three digits, so 42 appears as "042". In a type-1 networked
                // match the totals for games played and won replace both values.
                gameOverRecordScoreText.text = string.Format("{0:D3}", ScoreManager.instance.OldHighScore);
                gameOverRecordNowScoreText.text = string.Format("{0:D3}", ScoreManager.instance.OldTodayHighScore);

                //显示分数信息
                if (PlayerController.instance.gameMode > 0 && LuckyP2PNet.instance.gameMatchType == 1)
                {
                    gameOverRecordScoreText.text = string.Format("{0:D3}", PlayerP2PNet.instance.privateGameTotal);
                    gameOverRecordNowScoreText.text = string.Format("{0:D3}", PlayerP2PNet.instance.privateGameWinTotal);
                }

                // A score above today's old best picks a message: "^high_score" if it also beats
                // the all-time best, otherwise "^high_score_now". Otherwise the message is empty.
                if (ScoreManager.instance.Score > ScoreManager.instance.OldTodayHighScore)
                {
                    if (ScoreManager.instance.Score > ScoreManager.instance.OldHighScore)
                    {
                        //歷史
                        gameOverRecordMsgText.text = I18N.instance.getValue("^high_score");
                    }
                    else
                    {
                        gameOverRecordMsgText.text = I18N.instance.getValue("^high_score_now");
                    }
                }
                else
                {
                    gameOverRecordMsgText.text = string.Empty;
                }
            }

            // Runs only on first arrival from another page, so calling GamePrepare(1) again does
            // not submit the score or count the play twice.
            if (gamePageId != mPageId)
            {
                if (ScoreManager.instance.Score > ScoreManager.instance.OldTodayHighScore)
                {
                    GlobalMarketHelper.SubmitScore(0, ScoreManager.instance.Score);
                }

                GlobalHelper.AddPlayTimes();

                if (GlobalHelper.AdIsDisable() == 0)
                {
                    var adShowNumber = 6;
                    // An interstitial ad shows only after more than 18 plays in total and at least
                    // 6 plays in the current count.
                    if ((GlobalHelper.GetPlayTimes() > adShowNumber * 3) && ((GlobalHelper.playTimesNow) >= adShowNumber))
                    {
                        GlobalHelper.AdShowPage();
                    }
                }
            }

            if (gameIsPrepared < 1)
            {
                Invoke("GamePrepareCall", 0.25f);
            }

            //解锁闪动
            bool mStatusFlash = true;

            if (gameUnlockSettingBtn)
            {
                // DOKill(true) finishes any running jump before the button is put back at its
                // saved position, so the next loop starts from there.
                gameUnlockSettingBtn.transform.DOKill(true);
                gameUnlockSettingBtn.transform.localPosition = gameUnlockSettingBtnZeroPos;

                // The endless relative jump draws attention when the level help is unused but
                // eligible and at least 20 coins are held.
                if (GamePrepareCheckLevelUsed() == 0 && GlobalHelper.GetCoins() >= 20)
                {
                    gameUnlockSettingBtn.transform
         .DOLocalJump(new Vector3(0, 0, 0), 30f, 1, 1f)
         .SetRelative()
         .SetLoops(-1);
                    mStatusFlash = true;
                }
            }
            if (gameUnlockBtn)
            {
                gameUnlockBtn.transform.DOKill(true);
                gameUnlockBtn.transform.localPosition = gameUnlockBtnZeroPos;
            }

            if (!mStatusFlash && gameUnlockBtn && GlobalHelper.GetCoins() >= 100)
            {
                gameUnlockBtn.transform
      .DOLocalJump(new Vector3(0, 0, 0), 30f, 1, 1f)
      .SetRelative()
      .SetLoops(-1);
                mStatusFlash = true;
            }
        }
        else if (mPageId == 2)
        {
            GamePrepareShow(2);
            GamePrepareShow(3);

            gamePages[3].transform.DOKill();
            // Slides in from x = -1024, one UI width to the left, to 0 with an overshoot over 0.5 s.
            gamePages[3].transform.localPosition = new Vector3(-GlobalGameHelper._uiWidth, 0);
            gamePages[3].transform.DOLocalMoveX(0, 0.5f).SetEase(Ease.OutBack);

            // The video bar starts full and drains over 5 s, matching the coroutine that leaves
            // this page after the same time.
            gameContinueVideoBar.fillAmount = 1;


            var videoContinueSprite = Resources.Load<Sprite>("Selrelia/Images/Btn/Btn_WatchAd0");
            var coinContinueSprite = Resources.Load<Sprite>("Selrelia/Images/Btn/Btn_CoinContinue");
            var videoContinueBtn = gameContinueVideoBar.transform.parent.GetComponent<Button>();
            var coinContinueBtn = gameContinueCoinBar.transform.parent.GetComponent<Button>();

            var videoContinueImage = videoContinueBtn.transform.Find("Image").GetComponent<Image>();
            var coinContinueImage = coinContinueBtn.transform.Find("Image").GetComponent<Image>();

            var videoContinueBtnManager = videoContinueBtn.GetComponent<BtnManager>();
            var coinContinueBtnManager = coinContinueBtn.GetComponent<BtnManager>();

            videoContinueBtnManager.btnId = 21;
            coinContinueBtnManager.btnId = 22;

            videoContinueImage.sprite = videoContinueSprite;
            coinContinueImage.sprite = coinContinueSprite;

            // The coin button is greyed and disabled when a coin continue is not allowed or no
            // video ad is ready. With no video ready, the two sprites are swapped and the video
            // button takes id 22, so the working button offers the coin continue.
            if (!PlayerController.instance.GameContinueCanUseCoin() || !GlobalHelper.AdVideoReady())
            {
                coinContinueBtn.enabled = false;
                coinContinueBtn.image.color = gameBarDisableColor;


                if (!GlobalHelper.AdVideoReady())
                {
                    //交换按钮
                    videoContinueImage.sprite = coinContinueSprite;
                    coinContinueImage.sprite = videoContinueSprite;
                    videoContinueBtnManager.btnId = 22;

                }
            }
            else
            {
                coinContinueBtn.enabled = true;
                coinContinueBtn.image.color = gameBarEnableColors[1];
            }

            gameContinueVideoBar.DOKill();
            // The coroutine is started on the bar's own component, so the StopAllCoroutines calls
            // in GameContinueCallBack can cancel the timeout.
            gameContinueVideoBar.StartCoroutine(GameContinueCall(gameContinueVideoBar));
            gameContinueVideoBar.DOFillAmount(0, 5);
        }
        else if (mPageId == 5)
        {
            // Rebuilds the page set of the last non-overlay page and then shows this page on top.
            GamePrepareToggle(gamePageId);
            GamePrepareShow(mPageId);
        }
        else if (mPageId == 6)
        {
            GamePrepareToggle(gamePageId);
            GamePrepareShow(mPageId);


            //清空已有的
            for (int i = 0; i < gamePages[mPageId].transform.childCount; i++)
            {
                GameObject msgObj = gamePages[mPageId].transform.GetChild(i).gameObject;
                if (msgObj.name.Contains("LangBtn"))
                {
                    DestroyImmediate(msgObj);
                    i--;
                }
            }

            var langTotal = I18N.instance._availableLangs.Count;
            float langBtnHeight = 170f;
            // Buttons sit in two columns at x = -190 and 190, with rows 170 apart that start at
            // langTotal × 170 / 4. With 5 languages the rows fall at y = 212.5, 42.5 and -127.5,
            // and the fifth button sits alone at -190.
            float langBtnHeightStart = langTotal * langBtnHeight / 4;
            var langBackup = I18N.instance._gameLang;
            var langPositionStep = 0;

            for (int i = 0; i < langTotal; i++)
            {

                //创建对应按钮
                var langBtnObj = GameObject.Instantiate(langBtnPrefab, new Vector3(i % 2 == 0 ? -190 : 190, langBtnHeightStart - (langPositionStep) * langBtnHeight, 0), Quaternion.identity);
                langBtnObj.transform.SetParent(gamePages[mPageId].transform, false);

                var langBtnTxt = langBtnObj.GetComponentInChildren<Text>();
                // Switches the active language for a moment so "^language_name" reads each
                // language's own name. The saved language is restored after the loop.
                I18N.instance._gameLang = I18N.instance._availableLangs[i];
                langBtnTxt.text = I18N.instance.getValue("^language_name");

                var langBtn = langBtnObj.GetComponent<BtnManager>();
                // Button ids begin at 600, one per language index in the available list.
                langBtn.btnId = 600 + i;

                //是当前使用的语言
                if (I18N.instance._gameLang == langBackup)
                {
                    // The language already in use gets a disabled, grey button.
                    langBtnObj.GetComponent<Button>().enabled = false;
                    langBtnObj.GetComponent<Image>().color = new Color(0x5d / 255f, 0x5d / 255f, 0x5d / 255f);
                }
                if (i % 2 == 1)
                {
                    langPositionStep++;
                }
            }

            I18N.instance._gameLang = langBackup;
        }
        else if (mPageId == 8)
        {
            // On the first visit only the rules message is shown, and a saved flag makes later
            // visits open page 8 and start the server coroutine.
            int mIsReaded = PlayerPrefs.GetInt("HelpP2PRuleReaded", 0);
            if (mIsReaded == 0)
            {
                PlayerPrefs.SetInt("HelpP2PRuleReaded", 1);
                PlayerPrefs.Save();
                GameShowMsg(0);
            }
            else
            {

                GamePrepareShow(8);
                StartCoroutine(LuckyP2PNet.instance.GameServerStart());
            }
        }
        else if (mPageId == 9)
        {
            GamePrepareShow(9);
            PlayerP2PNet.instance.StartAddUserName();
        }
        else if (mPageId == 10)
        {
            GamePrepareShow(10);
        }

        if (gamePageId != mPageId)
        {
            // Overlay pages 5 to 7 are left out, so gamePageId still names the page beneath them.
            if (mPageId < 5 || mPageId > 7)
            {
                gamePageId = mPageId;
            }
        }
    }

    /// <summary>
    /// Also called by name through Invoke from the results page, so renaming it breaks that delayed
    /// call.
    /// </summary>
    public void GamePrepareCall()
    {
        gameIsPrepared = 1;
    }

    //page change call
    public void GameContinueCallBack()
    {
        // If the player has already left page 2, the timeout does nothing. Otherwise it stops both
        // bars' coroutines, stops music of type 2 and opens the results page.
        if (instance.gamePageId == 2)
        {
            gameContinueCoinBar.StopAllCoroutines();
            gameContinueVideoBar.StopAllCoroutines();
            if (SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType == 2)
            {
                SoundManager.instance.Stop();
            }
            instance.GamePrepare(1);
        }

    }


    IEnumerator GameContinueCall(Image mObject)
    {

        yield return new WaitForSeconds(5);
        GameContinueCallBack();

    }

    /// <summary>
    /// Ids outside msgPages are ignored. A valid id shows the message layer with only that message
    /// page on.
    /// </summary>
    public void GameShowMsg(int mId, string mValA = "", string mValB = "", string mValC = "")
    {
        if (mId < msgPages.Length)
        {
            msgMainPage.SetActive(true);
            for (int i = 0; i < msgPages.Length; i++)
            {
                if (i == mId)
                {
                    msgPages[i].SetActive(true);
                }
                else
                {
                    msgPages[i].SetActive(false);
                }
            }

            if (mId == 0)
            {
                var msgRuleTran = msgPages[0].transform.Find("Text");
                if (msgRuleTran)
                {
                    // Puts scoreMaxOffset + 1 in place of each "@" in the rules text. Later calls
                    // find no "@" left and leave the text as it is.
                    msgRuleTran.GetComponent<Text>().text = msgRuleTran.GetComponent<Text>().text.Replace("@", (PlayerP2PNet.instance.scoreMaxOffset + 1).ToString());
                }
            }
        }
    }

    public void GameHideMsg()
    {
        msgMainPage.SetActive(false);
    }



    void Update()
    {
        // Restores the reference if it was lost, so static callers keep a target.
        if (!instance)
        {
            instance = this;
        }

        if (gameIsRunning == 1)
        {
            // Play time counts in game mode 0, or in any mode while the network game status is 1.
            if (PlayerController.instance.gameMode == 0 || PlayerP2PNet.gameStatus == 1f)
            {
                coinTimer += Time.deltaTime;
            }
        }
    }
}
