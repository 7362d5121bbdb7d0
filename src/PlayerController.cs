/*
 * Runs one round of a tap-to-launch game: a globe of spheres spins under groundParent while a
 * single stone orbits under planetParent, and a tap sends it toward the centre until it lands and
 * scores. GameStart resets the scene, computes the level target and how many continues are
 * allowed, and rebuilds the globe and the first stone. Update moves the current stone through the
 * stickStatus values 1 (orbiting), 2 (flying), 3 and 4 (landing). Each landing adds a point, and
 * GameScoreUpdated either ends the level through GameOver or spawns the next stone. GameOver
 * stores progress and hands control back to MainController for a continue offer or the result
 * screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

public class PlayerController : MonoBehaviour {

	public static int hintPrice = 10;
	public int gameMode = 0;
	public string gameMode0Hash = string.Empty;
	/// <summary>
	/// Counter appended to the colour seed of each new stone; GameStart resets it so a level's
	/// stone colours repeat on every play.
	/// </summary>
	private int gameDrawMapId = 0;
	public Text scoreTxt, levelTxt;

	public float ballRadius = 0.5f;
	/// <summary>
	/// +1 on odd levels, -1 on even ones; it sets the globe's spin direction, and the stone orbits
	/// the opposite way.
	/// </summary>
	private int centerDirection = 1;
	public float centerRadius = 4f;

	/// <summary>
	/// Number of sphere positions on the globe; the position arrays below hold 210 entries, so this
	/// must stay at or below 210.
	/// </summary>
	public int ballMaxNum = 125, stickNowId = -1;
	private Vector3 ballScale, ballFireFromPos;
	/// <summary>
	/// ballAngles are unit directions, ballVectors the same points at centerRadius, and ballLinePos
	/// the points at centerRadius minus ballRadius.
	/// </summary>
	private Vector3[] ballVectors = new Vector3[210];
	private Vector3[] ballAngles = new Vector3[210];
	private Vector3[] ballLinePos = new Vector3[210];
	public GameObject stickPrefab, stonePrefab, blockPrefab;
	public GameObject planetParent;
	public Camera gameCameraMain = null;
	public ParticleSystem stoneEffectPrefab, stoneBreakEffectPrefab, successEffectPrefab;
	public GameObject stickObject;
	private Vector3 stoneZeroPos = new Vector3 (1.4f, 0, 0);
	public Color[] blockColors;
	private int blockTextureType = 0;
	private Texture[] blockTexture = new Texture[5];
	/// <summary>
	/// -1 idle, 1 orbiting and waiting for a tap, 2 flying toward the centre, 3 just landed, 4
	/// scoring on the next frame.
	/// </summary>
	public int stickStatus = -1;
	private List<BlockManager> blockManagerList = new List<BlockManager>();
	/// <summary>
	/// Each stone's itemTag is the list count at its creation, which GameDrawDestroyStone later
	/// uses as the index.
	/// </summary>
	private List<BlockManager> stoneManagerList = new List<BlockManager>();
	public int stickSpeedDirection = -1;
	private float stickSpeed = 10;

	/// <summary>
	/// Stones the player must land to clear the level; at zero or below the score shows as a plain
	/// count.
	/// </summary>
	public static int levelTarget = -1;
	public static int level = 1, levelMax = 1;
	private int gameContinueTotalMax = 1;
	/// <summary>
	/// gameContinueTotalMax caps how many continues one round can earn; gameContinueTotalRate is
	/// the score needed for each continue after the first.
	/// </summary>
	private float gameContinueTotalRate = 10000, gamePowerUpMaxTime = 10f;
	/// <summary>
	/// Last level started and how many times in a row it was started; this feeds the retry bonus
	/// when the level is not levelMax.
	/// </summary>
	private static int gameContinueLastLevel = -1, gameContinueLastLevelPlayTimes = 0;
	public static int world = 0, worldMax = 0;
	public static int levelMaxPlayTimes;
	private Vector3 stickZeroPos = Vector3.zero;
	public static PlayerController instance;
	public int gameOverType = 0;
	public Text hintTotalText;
	public GameObject hintStorePanel;
	public Image hintCoinBar, hintVideoBar, hintStoreBar;
	public Button hintBtn;
	private Vector2 hintBtnStartPos;
	public static int hintIsUsed = 0;
	public GameObject bgPanel0, bgPanel1, groundParent;
	private float bgColorTime = 0;
	public string levelSeeds = string.Empty;
	private bool helpIsShowing = false;
	private int helpStep = 0;
	private float helpStepOneMover = 0;
	public Image helpFinger;
	public Text helpText;
	private GameObject helpStepMark;
	private string gameSaveDataPath;
	/// <summary>
	/// Keeps the first controller as the shared instance and destroys any later copy immediately.
	/// </summary>
	void Awake(){

		if (instance) {
			DestroyImmediate (gameObject);
		} else {
			instance = this;
		}
	}
	// Use this for initialization
	void Start () {

		bgPanel0.GetComponent<Image>().color = GlobalGameHelper.instance.colors[GlobalGameHelper.colorId];
		hintStorePanel.transform.localScale = new Vector3(1,1,1);
		hintStorePanel.gameObject.SetActive(false);
		hintBtnStartPos = hintBtn.transform.localPosition;
		// Read before GameGetLevelData, because GameContinueCanUseCoin checks it.
		worldMax = PlayerPrefs.GetInt("WorldMax");

		GameGetLevelData();
		// Each world keeps its own save file; GameSaveDataClear relies on this path being set
		// here.
		gameSaveDataPath = Application.persistentDataPath + "/LevelWorld_"+world.ToString()+".txt";

		// The unlocked list is stored with leading and trailing commas, so the default ",0,"
		// splits into "", "0", "" and has three entries; the first and last entries are always
		// empty.
		stickUnlocked = PlayerPrefs.GetString("StickUnlocked",",0,");
		stickIdArray = stickUnlocked.Split(','); 

		ScoreManager.ScoreUpdated = GameScoreUpdated;
		ballMaxNum = 125;
		// The globe grows by 0.02 per world; in world 5 the radius is 4.1.
		centerRadius = centerRadius + world * 0.02f;
		ballScale = new Vector3 (ballRadius * 2, ballRadius * 2, ballRadius * 2);
		for (int i = 0; i < groundParent.transform.childCount; i++) {
			Destroy (groundParent.transform.GetChild (i).gameObject);
		}
		// Spreads ballMaxNum points evenly over a sphere: y steps by off = 2/125 = 0.016 starting
		// at -0.992, r is the radius of the latitude circle at that height, and phi turns by the
		// golden angle of about 2.4 radians per point, so neighbours never line up.
		float indices = 2;
		float off = indices / ballMaxNum;
		float goldenAngle = Mathf.PI * (3 - Mathf.Sqrt (5));
		float radiusTmp = centerRadius - ballRadius;
		for (int i = 0; i < ballMaxNum; i++) {
			// from -1 to 1, both included
			float y = i * off - 1 + (off / 2);
			float r = Mathf.Sqrt(1 - y * y); 
			float phi = i * goldenAngle;
			ballAngles [i] = new Vector3( Mathf.Cos(phi) * r, y, Mathf.Sin(phi) * r);
			ballVectors[i] = ballAngles[i] * centerRadius;
			ballLinePos [i] = ballAngles [i] * radiusTmp;
		}
		// Start only draws the decorative globe with random colours; a real level is built by
		// GameStart.
		GameDrawOneStick ();
		StartCoroutine (GameDrawMap());

	}

	/// <summary>
	/// ScoreManager calls this for each point. From the fifth point on, continues equal 1 plus
	/// floor((score - 5) / rate), capped at gameContinueTotalMax; with rate 2 and a cap of 3, a
	/// score of 9 gives 1 + 2 = 3.
	/// </summary>
	private void GameScoreUpdated(int mScore) {

		if (mScore  >= 5) {
			gameContinueTotal = 1;
		}
		if (scoreTxt) {
			
			if (levelTarget > 0) {
				// Shows how many stones are still needed, not the score.
				scoreTxt.text = (levelTarget - ScoreManager.instance.Score).ToString();
				if (gameContinueTotal >= 1) {
					int mtmp = Mathf.FloorToInt ((mScore - 5) / gameContinueTotalRate);
					if (mtmp > 0) {
						gameContinueTotal += mtmp;
					}
					if (gameContinueTotal > gameContinueTotalMax) {
						gameContinueTotal = gameContinueTotalMax;
					}
				}
			} else {
				scoreTxt.text = mScore.ToString();
			}
			if (gameMode > 0) {
				//P2

			} else {

			}
			// The new stone spawns where the previous one was fired from, so the orbit carries on
			// from that point.
			if (levelTarget > 0 && mScore >= levelTarget) {
				//level done
				gameOverType = 1;
				StartCoroutine (GameOver ());
			} else {
				
				//draw next stick

				StartCoroutine (GameDrawOneStone (ballFireFromPos, 0));
			}

		}
	}
	/// <summary>
	/// LevelDataRead supplies the current level, the highest level reached and the play count at
	/// that highest level.
	/// </summary>
	public void GameGetLevelData() {

		world = PlayerPrefs.GetInt("World");

		int[] mData = GlobalHelper.LevelDataRead (world);
		level = mData [0];
		levelMax = mData[1];
		levelMaxPlayTimes = mData [2];

		if (level < 1) {
			level = 1;
		}

		// All seeded random choices for the level (positions and colours) derive from this string,
		// so a level always lays out the same way for the same world, level and luckyHash.
		levelSeeds = string.Format ("world: {0}, level {1}, packId {2} ", world, level, GlobalGameHelper.luckyHash);

	}

	/// <summary>
	/// Requires enough coins for one unit, plus either a world beyond the first or at least two
	/// unlocked sticks; Length &gt; 3 means two or more ids sit between the empty ends.
	/// </summary>
	public bool GameContinueCanUseCoin() {
		if (worldMax > 0 && GlobalHelper.GetCoins () >= GlobalGameHelper.coinUnit ()) {
			return true;
		} else {
			//stick
			if (stickIdArray.Length > 3 && GlobalHelper.GetCoins () >= GlobalGameHelper.coinUnit ()) {
				return true;
			}
		}
		return false;
	}

	private int stickLastId = -2;
	private string stickUnlocked = string.Empty;
	private int stickId = 0;
	private string[] stickIdArray;
	private int stickRandomId = -1;
	private int[] stickRandomArray;
	/// <summary>
	/// A stored id of -1 means random. The random order is built from indices 1 to Length-2, which
	/// skips the empty first and last entries, and one entry is used per call until the array is
	/// rebuilt. If stickUnlocked is empty, stickNowId keeps its previous value.
	/// </summary>
	public int GameGetStickId() {

		stickId = PlayerPrefs.GetInt("StickId",0);

		if (stickId == -1) {//random stick
			if (stickUnlocked != string.Empty) {

				if (stickIdArray.Length < 3) {
					stickId = 0;
					stickNowId = stickId;
					PlayerPrefs.SetInt ("StickId", 0);
					PlayerPrefs.Save ();
				} else {
					if (stickRandomId < 0 || stickRandomId >= stickRandomArray.Length-1) {
						//random
						stickRandomArray = GlobalHelper.RandomGetArray (1, stickIdArray.Length - 2, stickIdArray.Length - 2);
						stickRandomId = 0;
					} else {
						stickRandomId++;
					}
					stickNowId = int.Parse (stickIdArray [stickRandomArray [stickRandomId]]);
				}
			}

		} else {
			stickNowId = stickId;
		}
		return stickNowId;
	}

	/// <summary>
	/// Places the central body at the origin under groundParent so it spins with the spheres. Its
	/// scale is 2 × centerRadius − ballRadius, which is 7.5 at the default radius.
	/// </summary>
	private GameObject GameDrawOneStick() {
		GameObject mBlock = Instantiate(stickPrefab);
		mBlock.transform.SetParent (groundParent.transform, false);
		float tmp = centerRadius * 2 - ballRadius;

		mBlock.transform.localScale = new Vector3( tmp, tmp,tmp);

		// stickObject is replaced by the stone as soon as GameDrawOneStone runs.
		stickObject = mBlock;
		stickObject.transform.localPosition = stickZeroPos;

		return mBlock;

	}
	private void GameDrawCameraPos (bool mIsUpdated = false) {

	}

	public IEnumerator GameDrawMap(int mType = 0) {
		// Waits one frame so the Destroy calls issued in GameStart have finished before new
		// children are added.
		yield return null;

		if (mType == 0) {
			for (int i = 0; i < ballMaxNum; i++) {

				GameObject mBlock = Instantiate(stonePrefab);
				mBlock.transform.SetParent (groundParent.transform, false);

				mBlock.transform.localScale = ballScale;
				mBlock.transform.localPosition = ballVectors [i];

				mBlock.GetComponent<MeshRenderer> ().material.color = blockColors [Random.Range(0,5)];

			}
		} else {

			// The pre-placed count is a share of the globe that grows with level, minus the
			// target. Level 10 gives about 125 × 0.24 ≈ 30, less a target of 6.
			int mStoneTotal = (int)(ballMaxNum * (0.2f + level * 0.004f));
			mStoneTotal -= levelTarget;

			// Positions and colours come from levelSeeds, so the same level shows the same layout
			// on every retry.
			int[] ballIds = GlobalHelper.RandomGetArrayBySeed (0, ballMaxNum - 1, mStoneTotal, levelSeeds+" Map ");

			for (int i = 0; i < mStoneTotal; i++) {

				GameObject mBlock = Instantiate(stonePrefab);
				mBlock.transform.SetParent (groundParent.transform, false);

				mBlock.transform.localScale = ballScale;
				mBlock.transform.localPosition = ballVectors [ballIds[i]];

				mBlock.GetComponent<MeshRenderer> ().material.color = blockColors [GlobalHelper.RandomXXHashGetCodeInt(levelSeeds+" Map Color "+i) % 5];

			}
				
		}

		yield break;
	}


	/// <summary>
	/// Plays the effect under the stone's own parent, then removes the stone from the list.
	/// </summary>
	public void GameDrawDestroyStoneObject(BlockManager mManager) {
		if (mManager.gameObject) {
			ParticleSystem mStickParticle = Instantiate(stoneEffectPrefab);
			mStickParticle.transform.SetParent( mManager.gameObject.transform.parent,false);
			mStickParticle.transform.localPosition = mManager.transform.localPosition;
			Destroy (mStickParticle.gameObject, 5f);
			Destroy (mManager.gameObject);
			stoneManagerList.Remove (mManager);
		}
	}

	/// <summary>
	/// Works by list index. The entry stays in the list, marked itemStatus -1, so other stones keep
	/// their indices; in multiplayer the score and stone id are reported to the peer.
	/// </summary>
	public void GameDrawDestroyStone(int mId, bool mIsScore) {

		if (mId < stoneManagerList.Count && stoneManagerList[mId] && stoneManagerList[mId].gameObject) {

			stoneManagerList [mId].itemStatus = -1;
			ParticleSystem mStickParticle = Instantiate(stoneEffectPrefab);
			mStickParticle.transform.SetParent(groundParent.transform,false);
			mStickParticle.transform.localPosition = stoneManagerList[mId].transform.localPosition;
			Destroy (mStickParticle.gameObject, 6f);
			Destroy (stoneManagerList[mId].gameObject);

		}

		if (mIsScore) {
			if (gameMode > 0) {
				PlayerP2PNet.instance.GameP2PScoreUpdated (ScoreManager.instance.Score, mId);
			}

		}
	}

	/// <summary>
	/// Spawns under planetParent, which does not spin, so Update alone moves the stone. itemType 2
	/// marks a flying stone, and Update switches it to 1 when it lands. Setting stickStatus to 1
	/// starts the orbit.
	/// </summary>
	private IEnumerator GameDrawOneStone(Vector3 mPos, int mAreaId = 0) {

		yield return null;

		GameObject mBlock = Instantiate(stonePrefab);
		mBlock.transform.SetParent (planetParent.transform, false);

		BlockManager mBlockManager = mBlock.GetComponent<BlockManager> ();
		mBlockManager.itemTag = stoneManagerList.Count;
		mBlockManager.itemType = 2;
		stoneManagerList.Add (mBlockManager);

		mBlock.transform.localPosition = mPos;

		mBlock.GetComponent<MeshRenderer> ().material.color = blockColors [GlobalHelper.RandomXXHashGetCodeInt(levelSeeds+" Stone Color "+gameDrawMapId) % 5];
		mBlock.transform.localScale = ballScale;

		stickObject = mBlock;
		stickStatus = 1;
		gameDrawMapId++;

		yield return null;

	}
	IEnumerator GameDrawMapLevel() {
		yield return null;

	}

	public void GameStart() {
		// Runs only while no round is active, so repeated taps on start do nothing.
		if (MainController.instance.gameIsRunning < 1) {

			if (gameMode == 0) {
				GameGetLevelData ();
			}
			MainController.instance.GamePrepareHide ();
			MainController.instance.GamePrepareShow (0);
			MainController.instance.GamePrepareShow (2);
			MainController.instance.gameIsPrepared = 0;
			MainController.instance.gamePageId = -1;
			gameOverType = 0;

			if (gameMode == 0 || PlayerP2PNet.gameStatus == 0 || stickLastId < -1) {
				stickNowId = GameGetStickId ();
			}

			stickLastId = stickNowId;
			ScoreManager.instance.Reset ();
			bool isNewLevel = true;

			for (int i = 0; i < groundParent.transform.childCount; i++) {
				Destroy (groundParent.transform.GetChild (i).gameObject);
			}
			for (int i = 0; i < planetParent.transform.childCount; i++) {
				Destroy (planetParent.transform.GetChild (i).gameObject);
			}

			levelTxt.text = string.Format ("{0:D2}-{1:D2}", world, level);
			// The target rises and then falls with level: level 1 gives 5, level 100 gives 5 + 15
			// = 20, level 200 peaks at 25, and level 400 is back to 5.
			levelTarget = (int)(5f + 0.4f * level * (400 - level) / 800f);

			scoreTxt.gameObject.SetActive (true);
			scoreTxt.text = (levelTarget - ScoreManager.instance.Score).ToString();
			blockManagerList.Clear ();
			stoneManagerList.Clear ();

			centerDirection = level % 2 == 1 ? 1 : -1;
			stickSpeedDirection = centerDirection * -1;
			stickSpeed = 10f;
			GameDrawOneStick ();
			gameDrawMapId = 0;
			// GameDrawMap runs on the next frame and reads levelTarget, so the target must be set
			// before this call.
			StartCoroutine (GameDrawMap (1));
			stickStatus = -1;
			gameDrawMapId = 0;
			StartCoroutine (GameDrawOneStone (stoneZeroPos, 0));

			if (levelTarget > 0) {
				hintBtn.gameObject.SetActive (true);
			}

			GlobalGameHelper.btnClicked = 5;

			MainController.instance.gameIsRunning = 1;

			gameContinueTotal = 0;
			gameContinueTotalNow = 0;

			gameContinueTotalMax = 1;
			gameContinueTotalRate = 10000f;

			if (levelTarget > 0) {
				
				// One extra continue for every 30 levels; level 65 allows 3.
				gameContinueTotalMax = 1 + Mathf.FloorToInt (level / 30f);

				// The retry count comes from the stored play count at the highest level, or from
				// consecutive plays of a lower level; every 20 retries add one more continue.
				int mReTry = 0;
				if (level == levelMax) {
					mReTry = levelMaxPlayTimes;
				} else if (level == gameContinueLastLevel) {
					mReTry = gameContinueLastLevelPlayTimes;
				} else {
					gameContinueLastLevelPlayTimes = 0;
				}

				gameContinueLastLevel = level;
				gameContinueLastLevelPlayTimes++;

				if (levelTarget >= 5) {
					gameContinueTotalMax += Mathf.FloorToInt (mReTry / 20f);

					if (gameContinueTotalMax > 1) {
						// Spreads the extra continues over 60% of the target. With a target of 20
						// and a cap of 3, the rate is (12 − 5) / 2 = 3.5, so continues arrive at
						// scores 5, 9 and 12.
						float mTmp = levelTarget * 0.6f - 5;
						if (mTmp < 0) {
							gameContinueTotalRate = 1;
						} else {
							gameContinueTotalRate = mTmp / (gameContinueTotalMax - 1);
							if (gameContinueTotalRate < 1) {
								gameContinueTotalRate = 1;
							}
						}
					}

				}
			
			}

			// Each start at the highest level increments its play count and saves it.
			if (isNewLevel && levelTarget > 0 && level == levelMax) {
				
				//retry times

				levelMaxPlayTimes++;

				GlobalHelper.LevelDataSet (PlayerController.world, level, levelMax, levelMaxPlayTimes,true);
			}

			if (GlobalHelper.AdIsDisable () == 0) {
				
				// The banner appears only after more than 50 plays.
				if (GlobalHelper.playTimes > 50 && GlobalHelper.playTimesNow != -1) {
					GlobalHelper.AdShowBanner ();
				} else {
					GlobalHelper.AdHideBanner ();
				}

			}
				
			// Multiplayer starts in state 1 at once; single player waits in state 2 for the first
			// tap, which GameOneTap turns into state 1.
			if (gameMode > 0) {
				
				//P2Player set ready
				MainController.instance.gameIsRunning = 1;
				MainController.instance.GamePrepareShow (11);

			} else {

				// The help overlay appears during the first few plays or while help is already
				// showing.
				if (GlobalHelper.GetPlayTimes () < 6 || GlobalHelper.playTimesNow == -1 || helpIsShowing == true) {
					
					ShowHelp (0);

					helpFinger.gameObject.SetActive (false);
					MainController.instance.GamePrepareShow (7);

				}
				MainController.instance.gameIsRunning = 2;
			}
		}
	}

	/// <summary>
	/// Continues after a loss. It counts one continue as used and clears only planetParent; landed
	/// stones were moved to groundParent and stay. A new stone appears at the last fire position,
	/// and state 3 makes the next tap resume paused music.
	/// </summary>
	public void GameRestart() {
		
		if (MainController.instance.gameIsRunning < 1) {

			gameContinueTotalNow++;

			MainController.instance.GamePrepareHide ();
			MainController.instance.GamePrepareShow (0);
			MainController.instance.GamePrepareShow (2);
			MainController.instance.gameIsPrepared = 0;
			MainController.instance.gameIsRunning = 3;
			MainController.instance.gamePageId = -1;
			GlobalGameHelper.btnClicked = 5;
			for (int i = 0; i < planetParent.transform.childCount; i++) {
				Destroy (planetParent.transform.GetChild (i).gameObject);
			}
			stickStatus = -1;
			StartCoroutine (GameDrawOneStone (ballFireFromPos, 0));
			GameDrawCameraPos (true);

			if (levelTarget > 0) {
				hintBtn.gameObject.SetActive (true);
			}

			if (GlobalHelper.AdIsDisable () == 0) {
				GlobalHelper.AdHideBanner ();
			}

			if (SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType > 0) {
			}
		}
	}

	private void GameHintBtnCheckTotal() {
		
		Image mImage = hintBtn.transform.Find ("Image").GetComponent<Image> ();
		// The first levels of world 0 always get the active sprite, as does any stored hint.
		if ((world == 0 && level < 5) || PlayerPrefs.GetInt("HintTotal") > 0) {
			
			mImage.sprite = Resources.Load<Sprite> ("Selrelia/Images/Btn/SpeedFast");
			
		} else {
			mImage.sprite = Resources.Load<Sprite> ("Selrelia/Images/Btn/SpeedNormal");
		}
		GameHintBtnReset ();

	}

	/// <summary>
	/// Kills running tweens without completing them, so the colour and fill reset below are not
	/// overwritten afterwards.
	/// </summary>
	private void GameHintBtnReset() {
		
		hintBtn.image.DOKill (false);
		Color mColor = Color.white;
		mColor.a = 0.2f;
		hintBtn.image.color = mColor;
		hintBtn.image.fillAmount = 1;
		hintBtn.enabled = true;

	}

	/// <summary>
	/// Shows the first child of the current stone's "Status" object and fades it from yellow to
	/// clear over gamePowerUpMaxTime while the button drains. The stone's flag is cleared only if
	/// stickObject still refers to the same stone when the wait ends.
	/// </summary>
	public IEnumerator GamePowerUp() {

		GameHintBtnCheckTotal ();

		hintBtn.enabled = false;
		var mShield = stickObject.transform.Find ("Status").GetChild (0);
		mShield.gameObject.SetActive (true);
		var mMaterial = mShield.GetComponent<MeshRenderer> ().material;
		mMaterial.color = Color.yellow;
		var mEndColor = Color.yellow;
		mEndColor.a = 0;

		mMaterial.DOColor (mEndColor, gamePowerUpMaxTime);

		hintBtn.image.DOFillAmount (0, gamePowerUpMaxTime);
		stickObject.GetComponent<BlockManager> ().itemStatus = 1;

		var mStickObject = stickObject;

		yield return new WaitForSeconds (gamePowerUpMaxTime);

		GameHintBtnReset ();
		if (mStickObject == stickObject && mStickObject != null) {
			mShield.gameObject.SetActive (false);
			mStickObject.GetComponent<BlockManager> ().itemStatus = 0;
		}
		yield return null;

	}


	/// <summary>
	/// Passing 0 refreshes the count and button without writing preferences; a negative value
	/// spends hints.
	/// </summary>
	public void AddHint(int mAddTotal) {

		int hintTotal = PlayerPrefs.GetInt ("HintTotal");

		hintTotal += mAddTotal;
		if (mAddTotal != 0) {
			PlayerPrefs.SetInt ("HintTotal", hintTotal);
			PlayerPrefs.Save ();
		}

		hintTotalText.text = hintTotal.ToString ();

		GameHintBtnCheckTotal ();

	}

	public void ShowHelp(int mStep = 1) {
		
		if (hintIsUsed > 0) {
		}
		helpIsShowing = true;
		if (mStep == 0) {
			helpStep = 0;
		}
		ShowHelpStep (mStep);

	}

	/// <summary>
	/// -1 advances to the next step; any other value jumps straight to that step.
	/// </summary>
	private void ShowHelpStep(int mStep) {
		
		if (mStep == -1) {//continue next
			helpStep++;
			mStep = helpStep;

		} else {
			helpStep = mStep;

		}
	}

	private void GameSaveData() {

		if (MainController.instance.gameIsRunning > 0) {

		}

	}

	private void GameSaveDataClear() {
		
		// Empties the current world's file rather than deleting it; gameSaveDataPath is only set
		// in Start.
		System.IO.File.WriteAllText( gameSaveDataPath , string.Empty);

	}

	public void GameOneTap() {
		
		// States above 1 are waiting for a tap (2 at a fresh start, 3 after a continue). Music
		// type 1 starts the opening music only if nothing is playing, other types restart the game
		// music, and state 3 resumes paused music.
		if (MainController.instance.gameIsRunning > 1) {

			if (MainController.instance.gameIsRunning == 2) {
				if (SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType > 0) {
					if (SoundManager.instance.soundMusicType == 1) {
						if (!(SoundManager.instance.IsMusicOn ())) {
							SoundManager.instance.Stop ();
							SoundManager.instance.PlayMusic (SoundManager.instance.beginMusic, true);
						}
					} else {
						SoundManager.instance.Stop ();
						SoundManager.instance.PlayMusic (SoundManager.instance.gameMusic, true);
					}
				}
			} else {
				if (SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType > 0) {
					SoundManager.instance.ResumeMusic ();
				}
			}

			MainController.instance.GamePrepareHide (7);
			MainController.instance.gameIsRunning = 1;
		}

		// The state was just set to 1, so a starting tap also fires the stone in the same call.
		if (MainController.instance.gameIsRunning == 1) {
			if (gameMode == 0 || PlayerP2PNet.gameStatus == 1) {
				

				if (stickStatus == 1) {

					SoundManager.instance.PlaySound (SoundManager.instance.tapAudio, false, true);
					stickStatus = 2;
					// The fire position becomes the direction and speed of the flight in Update.
					ballFireFromPos = stickObject.transform.localPosition;
				}
			}
		}
	}

	// Update is called once per frame
	void Update () {

		// Re-takes the shared instance if it was cleared, and does nothing outside the main scene.
		if (!instance) {
			instance = this;
		}
		if (!MainController.instance || SceneManager.GetActiveScene().name != "MainScene") {
			return;
		}

		if (MainController.instance.gamePageId == 0 || MainController.instance.gameIsRunning > 0 || (MainController.instance.gamePageId == 1 && gameOverType == 1)) {
			// The globe spins 120 degrees per second whenever the menu or a round is showing.
			groundParent.transform.Rotate (Vector3.up, Time.deltaTime *120 * centerDirection);
		}

		if (MainController.instance.gameIsRunning > 0) {
			if (MainController.instance.gameIsRunning > 0) {
				if (gameMode == 0 || (PlayerP2PNet.gameStatus >= 1 && PlayerP2PNet.gameStatus <= 5)) {
					if (stickStatus == 1) {
						// The stone orbits the origin about the z axis at 70 degrees per second.
						stickObject.transform.RotateAround (Vector3.zero, Vector3.forward, stickSpeedDirection * Time.deltaTime * 70);

					} else if (stickStatus == 2) {
						
						// Each frame the stone moves toward the centre by a step scaled from the
						// fire position, so a stone fired 1.4 units out moves 7 units per second.
						Vector3 lineTmp = stickObject.transform.localPosition - ballFireFromPos * Time.deltaTime * 5f;

						// Once the stone is within centerRadius, it is snapped onto the globe's
						// surface along its current direction.
						if (lineTmp.magnitude <= centerRadius) {
							lineTmp = lineTmp.normalized * centerRadius;
							stickStatus = 3;

						}
						stickObject.transform.localPosition = lineTmp;

					} else if (stickStatus == 3) {
						// State 3 lasts one frame before scoring in state 4.
						stickStatus = 4;
					} else if (stickStatus == 4) {
						
						BlockManager mStickManager = stickObject.GetComponent<BlockManager>();
						mStickManager.itemType = 1;
						stickStatus = -1;
						// Reparenting with world position kept makes the landed stone spin with
						// the globe. AddScore then calls GameScoreUpdated, which spawns the next
						// stone or ends the level.
						stickObject.transform.SetParent (groundParent.transform,true);
						SoundManager.instance.PlaySound(SoundManager.instance.scoreAudio,false,true);
						ParticleSystem mStickParticle = Instantiate(stoneEffectPrefab);
						mStickParticle.transform.SetParent(stickObject.transform,false);
						Destroy (mStickParticle.gameObject, 1f);
						ScoreManager.instance.AddScore (1);

					}
				}
			
			}
			if (ScoreManager.instance.Lives <= 0) {



			} else {
			}
		} else {
			if (MainController.instance.gameIsPrepared > 0) {// game prepare stop
				if (Input.GetMouseButtonDown (0)) {
					

				}
			} else {
				if (Input.GetMouseButtonDown (0)) {
					
				}
			}
		}
	
		if (bgColorTime > 20) {
			bgColorTime = 0;
		}


	}

	public void GameOverAnimate(int mType, GameObject mObject)
	{
		if (mObject) {

		}
	}

	/// <summary>
	/// Continues earned this round; gameContinueTotalNow counts those already used, and a continue
	/// is offered only while earned exceeds used.
	/// </summary>
	public float gameContinueTotal {
		get;
		private set;
	}

	public float gameContinueTotalNow {
		get;
		private set;
	}

	public IEnumerator GameOver()
	{

		// Setting gameIsRunning to -1 stops stone movement in Update and makes later calls skip
		// this block.
		if (MainController.instance.gameIsRunning > 0) {
			
			if (helpIsShowing) {
				helpIsShowing = false;
				MainController.instance.GamePrepareHide (7);
			}
				
			GameSaveDataClear ();

			hintBtn.gameObject.SetActive (false);

			if (GlobalHelper.AdIsDisable () == 0 && GlobalHelper.GetPlayTimes () > 50) {
				GlobalHelper.AdShowBanner ();
			}

			MainController.instance.gameIsPrepared = 0;
			MainController.instance.gameIsRunning = -1;

			if (gameOverType == 1 || (gameMode > 0 && PlayerP2PNet.instance.gameOverType == 1)) {
				GameOverAnimate(1, stickObject);
				//Victory

				SoundManager.instance.PlaySound(SoundManager.instance.gameOverSuccess,true,true);

			} else {
				SoundManager.instance.PlaySound(SoundManager.instance.gameOver,true,true);//gameOverFail
				GameOverAnimate(0, stickObject);

			}

			// On a win, levelMax advances only when the next level is new, and the total-level
			// score is submitted then. Beyond maxLevel the next level wraps to 1, and the play
			// count restarts at 0 when the next level is the new maximum.
			if (gameOverType == 1) {
				int nextLevel = level + 1;
				if (levelMax < nextLevel) {
					levelMax = nextLevel;
					int totalLevel = PlayerPrefs.GetInt ("TotalLevel");
					totalLevel++;
					GlobalMarketHelper.SubmitScore (2, totalLevel);
					PlayerPrefs.SetInt ("TotalLevel",totalLevel);
					PlayerPrefs.Save();
				
				}
				if (nextLevel > GlobalGameHelper.maxLevel) {
					nextLevel = 1;
				}
				GlobalHelper.LevelDataSet (world, nextLevel, levelMax,nextLevel == levelMax ? 0 : levelMaxPlayTimes,true);

				GlobalGameHelper.GameDataBackUp (2);

				if (level > GlobalGameHelper.submitLevel) {
					//submit
					GlobalMarketHelper.SubmitScore (1, level);
				}

				ParticleSystem mEffect = Instantiate(successEffectPrefab);
				mEffect.transform.SetParent(planetParent.transform,false);
				Destroy (mEffect.gameObject, 15f);

			} else {

				ParticleSystem mEffect = Instantiate(stoneBreakEffectPrefab);
				mEffect.transform.SetParent(stickObject.transform,false);
				Destroy (mEffect.gameObject, 15f);

			}

			// A continue is offered only in single player, after a loss, after more than five
			// plays, with unused continues, and only if a video is ready or coins can pay. That
			// path skips the result screen.
			if (gameOverType == 0 && GlobalHelper.GetPlayTimes () > 5 && gameContinueTotal > gameContinueTotalNow) {
				//continue
				if (GlobalHelper.AdVideoReady () || GameContinueCanUseCoin ()) {

					if (gameMode == 0) {
						
						if (SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType == 2) {
							SoundManager.instance.PauseMusic();
						}

						yield return new WaitForSeconds (1f);
						MainController.instance.GamePrepare (2);
						yield break;
					}
					
				}
			}


			if (SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType == 2) {
				SoundManager.instance.Stop();
			}
				
			if (gameMode > 0) {
				PlayerP2PNet.instance.GameOver ();
			}

			yield return new WaitForSeconds (1.5f);

			if (gameOverType == 0) {

			}
			// The result screen opens 1.5 seconds after the loss or win sound.
			MainController.instance.GamePrepare(1);
			if (gameMode > 0) {
				MainController.instance.GamePrepareShow (11);
			}


		} else {
			yield return null;
		}

		yield return null;

	}
}
