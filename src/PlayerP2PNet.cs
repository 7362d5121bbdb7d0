/*
 * Runs the peer-to-peer multiplayer side of the game. It turns UI input and local play into short
 * text commands sent through LuckyP2PNet, and turns received commands back into remote avatars,
 * scores, match handshakes and game-over results. Received messages are queued under a lock,
 * drained in Update, and each one is parsed in its own coroutine as a three-character code
 * followed by its payload. The float gameStatus is both a state and a countdown: start routines
 * set it to 5 or 10, Update counts it down, and reaching 2 starts the round through
 * PublicGameStart.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PlayerP2PNet : MonoBehaviour {
	/// <summary>
	/// Set in Awake, so whichever instance woke last is the one other scripts reach.
	/// </summary>
	public static PlayerP2PNet instance;

	public GameObject gameStartLoading;
	public GameObject game2PButton;
	public GameObject privateGamePanel;
	public GameObject publicGamePanel;
	public int gamePlayerScore;
	public Text gamePlayerScoreText;
	public Text gameOverText;

	public Text privateGameWinnerText;
	public Text privateGameInfoText;
	public InputField privateGameRoomId;
	public InputField privateGameUserName;
	public Text privateGameCreateRoomIDText;
	public Text privateGameCreateRoomPlayerText;
	public Text privateGameJoinRoomIDText;
	public Text privateGameRoomPlayersTotalText;
	public InputField p2pPortInput;

	public static string privateGameUserNameSaveKey = "P2PUserName";
	private static string p2pPortSaveKey = "P2PPort";

	public int gameOverType;

	/// <summary>
	/// Values above 2 act as timers in seconds and are lowered by Update each frame. Above 8 the
	/// countdown falls only to 8 and then restarts matchmaking. From 2 to 8 it falls to exactly 2,
	/// which triggers the round start.
	/// </summary>
	public static float gameStatus; // 0 idle | 1 playing | 2 start now | 5 private start countdown | 10 public match countdown
	private GameObject gamePlayerStick;
	private Vector3 gamePlayerPos;
	private Vector3 gamePlayerStartPos;
	public int privateGameTotal;
	public int privateGameWinTotal;
	/// <summary>
	/// Score gap allowed before GameScoreCompare ends a round. It is used as-is for leading
	/// opponents, and plus 2 for dropping trailing ones.
	/// </summary>
	public int scoreMaxOffset = 3;

	void Awake() {
		instance = this;
	}

	void Start() {
		gameStartLoading.SetActive(false);

		// A port is accepted only if the text is longer than two characters and parses to a
		// positive int. An accepted port is saved, and the server is marked stopped so
		// GameServerStart can bind again. Anything else shows a hint with the default port.
		p2pPortInput.onEndEdit.AddListener(delegate (string mText) {
			bool inputIsGood = false;
			int mPort = 0;
			if(mText != null && mText.Length > 2) {
				int.TryParse(mText, out mPort);
			}
			if(mPort > 0) {
				inputIsGood = true;
				PlayerPrefs.SetInt(p2pPortSaveKey, mPort);
				PlayerPrefs.Save();
				LuckyP2PNet.instance.gameServerIsStarted = false;
				StartCoroutine(LuckyP2PNet.instance.GameServerStart());
			}
			if(!inputIsGood) {
				GlobalHelper.PopMsg("Port Must Unique and != 0, like: " + LuckyP2PNet.instance.scoketPort.ToString());
			}
		});
		// Shows the saved port, or LuckyP2PNet's default when none has been saved.
		p2pPortInput.text = P2PGetPort().ToString();

		StartAddUserName();
		// While the platform user is signed in, edits are undone and the platform name is shown
		// again. Only the names of guests who are not signed in are saved locally.
		privateGameUserName.onEndEdit.AddListener(delegate (string mText) {
			if(Social.localUser.authenticated) {
				privateGameUserName.text = Social.localUser.userName;
			}else {
				PlayerPrefs.SetString(privateGameUserNameSaveKey, mText);
				PlayerPrefs.Save();
			}
		});

		// Spawn point for remote avatars, and the base vector for decoded positions, which keeps y
		// at 0.
		gamePlayerStartPos = new Vector3(0, 0, 0);
	}

	public void StartAddUserName() {
		if(Social.localUser.authenticated) {
			privateGameUserName.text = Social.localUser.userName;
		}else {
			privateGameUserName.text = PlayerPrefs.GetString(privateGameUserNameSaveKey, string.Empty);
		}
	}

	void Update() {
		// Position broadcast throttle. The timer gains 0.05 s per send and is drained by
		// deltaTime, so at most about 20 packets go out per second while playing. Each packet
		// carries a rising id and the sender's Time.time, so receivers can drop stale packets and
		// time their tweens. It is sent to every peer (-1).
		if(gamePlayerPosTimer <= 0) {
			if(gameStatus == 1 && MainController.instance.gameIsRunning == 1 && PlayerController.instance.stickObject) {
				gamePlayerPosTimerId ++;
				// Payload layout is x_rotationY_z_id_time_. The trailing underscore gives the
				// receiver six fields after the split, and it checks for at least five.
				// InvariantCulture keeps '.' as the decimal mark on all locales.
				string mPosData = string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}_{3}_{4}_",
				 	PlayerController.instance.stickObject.transform.localPosition.x,
				 	PlayerController.instance.stickObject.transform.localEulerAngles.y,
				 	PlayerController.instance.stickObject.transform.localPosition.z
				, gamePlayerPosTimerId, Time.time);
				LuckyP2PNet.instance.SocketSend("120" + mPosData, -1);
				gamePlayerPosTimer += 0.05f;
			}
		}else {
			gamePlayerPosTimer -= Time.deltaTime;
		}

		// A public match countdown (set to 10) that reaches 8 without a "190" reply clears the
		// peer list and starts a fresh search. Example: 10 minus 2 seconds of frames gives 8, so
		// the search restarts.
		if(gameStatus > 8) {
			gameStatus -= Time.deltaTime;
			if(gameStatus <= 8) {
				gameStatus = 0;
				LuckyP2PNet.instance.GameAddClientClear();
				PublicFindGame();
			}
		}else if(gameStatus > 2) {
			gameStatus -= Time.deltaTime;
			if(gameStatus < 2) {
				gameStatus = 2;
			}
		}
		if(gameStatus == 2) {
			PublicGameStart();
		}

		// Drained under the same lock that GameClientMsgAdd uses. Each message gets its own
		// coroutine, receiving the string and client id by value, so clearing the lists right
		// after is fine.
		lock(gameClientMsgList) if(gameClientMsgList.Count > 0) {
			if(gameClientMsgList.Count == gameClientMsgClientList.Count) {
				for(int i = 0; i < gameClientMsgList.Count ; i ++) {
					if(!instance || !LuckyP2PNet.instance) {
						break; // Gameover
					}
					if(i >= gameClientMsgList.Count || i >= gameClientMsgClientList.Count) {
						break;
					}
					StartCoroutine(GameClientMsgParse(gameClientMsgList[i], gameClientMsgClientList[i]));
				}
				GameClientMsgClear();
				gameClientMsgListError = 0;
			}else {
				// If the message and client-id lists differ in length, the batch is retried on
				// later frames and dropped on the fifth.
				gameClientMsgListError ++;
				if(gameClientMsgListError >= 5) {
					GameClientMsgClear();
					gameClientMsgListError = 0;
				}
			}
		}
	}

	/// <summary>
	/// Only in network modes. It broadcasts "110score,stoneId" and stores the local score in the
	/// local client entry, so the sorted scoreboard includes this player.
	/// </summary>
	public void GameP2PScoreUpdated(int mScore, int mStoneId) {
		if(PlayerController.instance.gameMode > 0) {
			LuckyP2PNet.instance.SocketSend("110" + mScore.ToString() + "," + mStoneId.ToString(), -1);
			LuckyP2PNet.instance.clientInfos[LuckyP2PNet.instance.clientSelfId].score = mScore;
			GameScoreCompare();
		}
	}

	public int P2PGetPort() {
		return PlayerPrefs.GetInt(p2pPortSaveKey, LuckyP2PNet.instance.scoketPort);
	}

	/// <summary>
	/// Replaces the protocol separators (',' and '|'), the rich-text brackets used by the
	/// scoreboard markup, and line breaks with spaces. This keeps a name from splitting a message
	/// or changing the UI formatting.
	/// </summary>
	public static string GameUserNameReplace(string mString) {
		return mString.Replace(',', ' ').Replace('<', ' ').Replace('>', ' ').Replace('#', ' ').Replace('&', ' ').Replace('|',' ').Replace('\t',' ').Replace('\n', ' ').Replace('\r', ' ');
	}

	// Parse P2P Cmd

	private List<string> gameClientMsgList = new List<string>();
	private List<int> gameClientMsgClientList = new List<int>();
	private int gameClientMsgListError = 0;
	/// <summary>
	/// Called with each raw message. The two lists are paired by index, so both adds happen inside
	/// one lock.
	/// </summary>
	public void GameClientMsgAdd(string mMsgData, int mClientId) {
		lock(gameClientMsgList) {
			gameClientMsgList.Add(mMsgData);
			gameClientMsgClientList.Add(mClientId);
		}
	}

	public void GameClientMsgClear() {
		lock(gameClientMsgList) {
			gameClientMsgList.Clear();
			gameClientMsgClientList.Clear();
		}
	}

	public void GameClientMsgParseUserName(string mData, int mClientId) {
		// Payload is "type,name". The type is 1 for a signed-in platform user and 0 otherwise.
		// Names longer than 15 characters are cut and given "..", so "1,ABCDEFGHIJKLMNOPQ" is
		// stored as "ABCDEFGHIJKLMNO..". Ids outside clientInfos and payloads without a comma are
		// ignored.
		if(mData != string.Empty && mData.IndexOf(',') > -1 && mClientId < LuckyP2PNet.instance.clientInfos.Count) {
			LuckyP2PNet.instance.GameAddClientUserNameByID(mClientId, mData);
			string[] mGetClientInfo = mData.Split(',');
			LuckyP2PNet.instance.clientInfos[mClientId].userNameType = int.Parse(mGetClientInfo[0]);
			if(mGetClientInfo[1] == null) {
				mGetClientInfo[1] = string.Empty;
			}else if(mGetClientInfo[1].Length > 15) {
				mGetClientInfo[1] = mGetClientInfo[1].Substring(0, 15) + "..";
			}
			LuckyP2PNet.instance.clientInfos[mClientId].userName = mGetClientInfo[1];
		}
	}

	/// <summary>
	/// Builds the "003" reply that GameClientMsgParseUserName decodes on the other side. The name
	/// is passed through GameUserNameReplace first so its comma split stays valid.
	/// </summary>
	public void GameClientMsgSendUserName(int mClientId) {
		string mData = GameUserNameReplace(privateGameUserName.text);
		if(Social.localUser.authenticated) {
			mData = "1," + mData;
		}else {
			mData = "0," + mData;
		}
		LuckyP2PNet.instance.SocketSend("003" + mData, mClientId);
	}

	private IEnumerator GameClientMsgParse(string mMsgData, int mClientId) {
		// Delays parsing by one frame, so every coroutine started in the same Update begins on the
		// following frame.
		yield return null; // Await for other String split finished.
		string mDataType = "000";
		string mData = string.Empty;

		if(mMsgData.Length >= 3) {
			mDataType = mMsgData.Substring(0, 3);
			if(mMsgData.Length > 3) {
				mData = mMsgData.Substring(3);
			}
		}

		// Messages without a known sender, with the code "000", or from an id beyond clientInfos
		// stop here. Messages shorter than three characters are treated as "000".
		if(mClientId == -1 || mDataType == "000" || mClientId >= LuckyP2PNet.instance.clientInfos.Count) {
			yield break;
		}else if(mDataType == "001") {
			if(LuckyP2PNet.instance.clientSelfId == 0) { // Host Mode
				// Host reply to a client's ready ping. It echoes the client's own send time and
				// adds the seconds left until gameWillStartTime, with five decimals, so the client
				// can measure the round trip.
				LuckyP2PNet.instance.SocketSend("002" + mData + "," + string.Format(CultureInfo.InvariantCulture, "{0:F5}", (gameWillStartTime - Time.time)), mClientId);
			}
		}else if(mDataType == "002") {
			if(LuckyP2PNet.instance.clientSelfId != 0) {
				if(gameWillStartTimeChecked == 0) { // Only first time
					string[] mGetClientInfo = mData.Split(',');
					float mGetStartTime = float.Parse(mGetClientInfo[0], CultureInfo.InvariantCulture);
					float mGetStartWillTime = float.Parse(mGetClientInfo[1], CultureInfo.InvariantCulture);
					// Subtracts half the round trip. Example: the client sent at 10.0, the reply
					// arrives at 10.4 and the host reports 3.0 s left, so 3.0 - 0.2 = 2.8 s.
					// gameStatus becomes 4.8, and Update counts it down to 2 in 2.8 s.
					mGetStartWillTime -= (Time.time - mGetStartTime) / 2f;

					if(gameStatus > 2) {
						gameStatus = mGetStartWillTime + 2;
						if(gameStatus <= 2) {
							gameStatus = 2;
						}
						gameWillStartTime = mGetStartWillTime + Time.time;
					}
					gameWillStartTimeChecked ++;
				}
			}
		}else if(mDataType == "003") {
			GameClientMsgParseUserName(mData, mClientId);
		}else if(mDataType == "004") {
			GameClientMsgSendUserName(mClientId);
		}else if(mDataType == "-10") { // Client Quit Job, Server Do
			LuckyP2PNet.instance.GameQuitRoom(mClientId);
		}else if(mDataType == "010") { // Keep Alive
			// A keep-alive in an idle private room counts as a join: it records the name and sends
			// room info to that client. Otherwise the sender gets a bare "000".
			if(gameStatus == 0 && LuckyP2PNet.instance.gameMatchType == 1 && PlayerController.instance.gameMode > 0) {
				GameClientMsgParseUserName(mData, mClientId);
				LuckyP2PNet.instance.GameGetRoomInfo(mClientId);
			}else {
				LuckyP2PNet.instance.SocketSend("000", mClientId);
			}
		}else if(mDataType == "011") { // Get Client List
			// Room roster sent by the host. Entries are "ip,port" separated by '|', and ",1" marks
			// the receiving client's own entry, which sets clientSelfId. Entries without a comma
			// are skipped and don't take up an index.
			if(!LuckyP2PNet.instance.privateGameIsHost && LuckyP2PNet.instance.gameMatchType == 1 && PlayerController.instance.gameMode > 0) {
				string[] mGetClientList = mData.Split('|');
				int iGetClientI = 0;
				for(int mi = 0; mi < mGetClientList.Length ; mi ++) {
					if(mGetClientList[mi].IndexOf(',') > -1) {
						string[] mGetClientListInfo = mGetClientList[mi].Split(',');
						if(mGetClientListInfo.Length > 2 && mGetClientListInfo[2] == "1") {
							LuckyP2PNet.instance.clientSelfId = iGetClientI;
							mGetClientList[mi] = mGetClientListInfo[0] + "," + mGetClientListInfo[1];
						}
						if(LuckyP2PNet.instance.clientInfos.Count <= iGetClientI) {
							LuckyP2PNet.instance.GameAddClient(mGetClientList[mi]);
						}else {
							PlayerP2PNetGameClientInfo mInfo = LuckyP2PNet.instance.clientInfos[iGetClientI];
							// Same address as before keeps the entry and only resets its status. A
							// different address replaces the endpoint and resets the name to "#"
							// until the name is fetched again.
							if(mInfo.clientIp == mGetClientList[mi]) {
								mInfo.status = 0;
							}else {
								IPEndPoint mGetEndPoint = new IPEndPoint(IPAddress.Parse(mGetClientListInfo[0]), int.Parse(mGetClientListInfo[1]));
								LuckyP2PNet.instance.clientList[iGetClientI] = mGetEndPoint;
								mInfo.clientId = iGetClientI;
								mInfo.clientIp = mGetClientList[mi];

								mInfo.userName = "#";
								mInfo.status = 0;
							}
						}
						iGetClientI ++;
					}
				}
				// Slots beyond the received roster are marked -10, which the scoreboard hides. The
				// rest have their names refreshed.
				for(int mi = 0; mi < LuckyP2PNet.instance.clientInfos.Count ; mi ++) {
					if(mi >= iGetClientI) {
						LuckyP2PNet.instance.clientInfos[mi].status = -10; // quited
					}else {
						LuckyP2PNet.instance.GameGetClientUserNameByID(mi); // Update UserName
					}
				}
				PrivateGameUpdateInfo();
			}
		}else if(mDataType == "100") { // Get Stick Id
			// Create Player
			if(!LuckyP2PNet.instance.clientInfos[mClientId].stickObject) {
				// Get Stick Id
				int mGetStickId = int.Parse(mData);
				if(mGetStickId < 0 || mGetStickId > 56) {
					mGetStickId = 0;
				}
				GameObject mPlayerObject = Instantiate<GameObject>(PlayerController.instance.stickPrefab);
				Destroy(mPlayerObject.GetComponent<Rigidbody>());
				Destroy(mPlayerObject.GetComponent<BoxCollider>());

				GameObject mPlayerStick = Instantiate<GameObject>(Resources.Load<GameObject>("3rd/Stick/Stick_" + string.Format("{0:D1}",mGetStickId)));
				mPlayerStick.transform.SetParent(mPlayerObject.transform.GetChild(0), false);
				mPlayerStick.GetComponent<Animator>().applyRootMotion = false;

				mPlayerObject.transform.SetParent(PlayerController.instance.groundParent.transform, false);
				mPlayerObject.transform.Find("Body").GetChild(0).GetComponent<Animator>().SetFloat("Speed_f", 5);
				mPlayerObject.transform.localPosition = gamePlayerStartPos;

				LuckyP2PNet.instance.clientInfos[mClientId].stickObject = mPlayerObject;

				if(LuckyP2PNet.instance.gameMatchType == 0) {
					// In public matches the single opponent's avatar is also kept in
					// gamePlayerStick.
					gamePlayerStick = mPlayerObject;
				}
			}
		}else if(mDataType == "101") { // Player Need Stick Id
			LuckyP2PNet.instance.SocketSend("100" + PlayerController.instance.stickNowId.ToString(), mClientId);
		}else if(mDataType == "110") { // Get Client Score
			string[] mGetScore = mData.Split(',');
			gamePlayerScore = int.Parse(mGetScore[0]);
			if(LuckyP2PNet.instance.gameMatchType == 0) {
				gamePlayerScoreText.text = string.Format("{0:D1}",gamePlayerScore);
			}
			LuckyP2PNet.instance.clientInfos[mClientId].score = gamePlayerScore;
			GameScoreCompare();
			if(mGetScore.Length > 1) {
				PlayerController.instance.GameDrawDestroyStone(int.Parse(mGetScore[1]), false);
			}
		}else if(mDataType == "120") { // Get Stick Position
			GameObject mPlayerObject = LuckyP2PNet.instance.clientInfos[mClientId].stickObject;
			if(!mPlayerObject) {
				// Position arrived before the avatar exists, so the sender is asked for its stick
				// id with "101". The reply "100" creates the avatar.
				LuckyP2PNet.instance.SocketSend("101?", mClientId); // Get Player Stick Id
				yield break;
			}
			string[] mGetPosInfo = mData.Split('_');
			if(mGetPosInfo.Length >= 5) {
				int mPosId = int.Parse(mGetPosInfo[3]);
				// Packets whose id is not higher than the last one are dropped as late or
				// duplicate. The tween runs over the sender's own time gap between packets.
				// Example: times 12.30 and 12.35 give a 0.05 s move.
				if(mPosId > LuckyP2PNet.instance.clientInfos[mClientId].lastPosId) {
					float mGetBeforeTime = LuckyP2PNet.instance.clientInfos[mClientId].lastPosTime;
					float mGetTime2 = float.Parse(mGetPosInfo[4], CultureInfo.InvariantCulture);
					LuckyP2PNet.instance.clientInfos[mClientId].lastPosId = mPosId;
					LuckyP2PNet.instance.clientInfos[mClientId].lastPosTime = mGetTime2;

					Vector3 mNeedPos = gamePlayerStartPos;
					Vector3 mNeedRotate = Vector3.zero;
					mNeedPos.x = float.Parse(mGetPosInfo[0], CultureInfo.InvariantCulture);
					mNeedPos.z = float.Parse(mGetPosInfo[2], CultureInfo.InvariantCulture);
					mNeedRotate.y = float.Parse(mGetPosInfo[1], CultureInfo.InvariantCulture);

					if(LuckyP2PNet.instance.gameMatchType == 0 && LuckyP2PNet.instance.use1v1Mode) {
						gamePlayerPos = mNeedPos;
					}

					// Stops the previous tween so two moves don't fight over the transform.
					mPlayerObject.transform.DOKill(false);
					// A first packet (lastPosTime is reset to -1 at round start) or a sender not
					// marked as playing snaps into place instead of tweening.
					if(mGetBeforeTime <= 0 || LuckyP2PNet.instance.clientInfos[mClientId].status != 1) {
						mPlayerObject.transform.localPosition = mNeedPos;
						mPlayerObject.transform.localEulerAngles = mNeedRotate;
					}else {
						mPlayerObject.transform.DOLocalMove(mNeedPos, mGetTime2 - mGetBeforeTime);

						mPlayerObject.transform.DOLocalRotate(mNeedRotate, mGetTime2 - mGetBeforeTime);
					}
				}
			}
		}else if(mDataType == "200") { // Private Game Start Level
			if(gameStatus == 0 && !LuckyP2PNet.instance.privateGameIsHost) {
				// Client side of a private start. The host's seed becomes the level seed, and the
				// start runs only when idle and not hosting, so repeated "200" sends are ignored.
				PlayerController.instance.levelSeeds = mData;
				PrivateGameClientPrepareStart();
			}
		}else if(mDataType == "099") { // Other Game overed
			if(LuckyP2PNet.instance.clientInfos[mClientId].stickObject) {
				LuckyP2PNet.instance.clientInfos[mClientId].stickObject.transform.DOKill(false);
				PlayerController.instance.GameOverAnimate(1, LuckyP2PNet.instance.clientInfos[mClientId].stickObject);
			}
			// Status 2 marks a peer that finished, and -1 marks one that quit or died. Other code
			// treats only positive status as alive.
			LuckyP2PNet.instance.clientInfos[mClientId].status = 2;
		}else if(mDataType == "098") { // Other Game Quit
			if(LuckyP2PNet.instance.clientInfos[mClientId].stickObject) {
				LuckyP2PNet.instance.clientInfos[mClientId].stickObject.transform.DOComplete(false);
				PlayerController.instance.GameOverAnimate(0, LuckyP2PNet.instance.clientInfos[mClientId].stickObject);
			}
			LuckyP2PNet.instance.clientInfos[mClientId].status = -1;
		}

		if(LuckyP2PNet.instance.gameMatchType == 0 && LuckyP2PNet.instance.use1v1Mode) {
			// Map handshake during the public countdown. "A" is a request: a non-host sends "A"
			// back so the host decides, and the host draws a random hash and sends it. Both sides
			// then store the same hash and finish matchmaking.
			if(mDataType == "190") {
				if(gameStatus > 8) {
					string mGetHash = string.Empty;
					if(mData == "A") {
						if(LuckyP2PNet.instance.clientSelfId != 0) { // The first player picks the map
							LuckyP2PNet.instance.SocketSend("190A", mClientId);
							yield break;
						}
						mGetHash = Random.Range(0, 987654321).ToString();
						LuckyP2PNet.instance.SocketSend("190" + mGetHash, mClientId);
					}else {
						mGetHash = mData;
					}
					gameStatus = 0;
					LuckyP2PNet.instance.gameMatchOneHash = mGetHash;
					LuckyP2PNet.instance.GameFindPublicMatchDone();
				}
			}else if(mDataType == "099") { // Game over Player Win
				gameOverType = 0;
				GameOverPlayerCall();
			}else if(mDataType == "098") { // Game over Player Dead
				gameOverType = 1;
				GameOverPlayerCall();
			}
		}else {
			if(mDataType == "099") {
				gameOverText.text = Honeti.I18N.instance.getValue("^winner") + " " + LuckyP2PNet.instance.clientInfos[mClientId].getUserName();
				gameOverText.color = Color.white;
			}else if(mDataType == "098") {
				PrivateGameUpdateInfo();
				// A peer left or died. If no other peer is alive and this player is still alive,
				// the round ends as a win.
				if(GameOverOtherPlayerDead()) {
					if(LuckyP2PNet.instance.clientInfos[LuckyP2PNet.instance.clientSelfId].status > 0) {
						gameOverType = 1; // Already Overed Need Check
					}
					GameOverPlayerCall();
				}
			}
		}

		yield return null;
	} // End GameClientMsgParse

	public void GameScoreCompare() {
		// In rooms and multi-player public games, the leading entry of the sorted scoreboard is
		// compared with the local score. Example: with offset 3 and a local score of 5, a leader
		// at 9 is above 8, so this player loses.
		if(LuckyP2PNet.instance.gameMatchType == 1 || !LuckyP2PNet.instance.use1v1Mode) {
			PrivateGameUpdateInfo();
			if(PrivateGameClientInfoSortList.Count > 0) {
				if(PrivateGameClientInfoSortList[0].score > ScoreManager.instance.Score + scoreMaxOffset) {
					gameOverType = 0;
					GameOverPlayerCall();
				}else {
					int iAliveTotal = 0;
					for(int i = 0 ; i < PrivateGameClientInfoSortList.Count ; i ++) {
						if(PrivateGameClientInfoSortList[i].clientId == LuckyP2PNet.instance.clientSelfId) {
							continue;
						}
						// A peer trailing by more than offset+2 is marked out. Example: a local
						// score of 12 and a peer at 6 gives 6 < 7, so the peer is out. If no other
						// peer is left alive, this player wins.
						if(PrivateGameClientInfoSortList[i].score < ScoreManager.instance.Score - (scoreMaxOffset + 2)) {
							PrivateGameClientInfoSortList[i].status = -1;
						}

						if(PrivateGameClientInfoSortList[i].status > 0) {
							iAliveTotal ++;
						}
					}
					if(iAliveTotal == 0) {
						gameOverType = 1;
						GameOverPlayerCall();
					}
				}
			}
		}else { // Check Match
			// In a 1v1 match, the opponent being more than offset ahead is a loss, and more than
			// offset behind is a win.
			if(gamePlayerScore > ScoreManager.instance.Score + scoreMaxOffset) {
				gameOverType = 0;
				GameOverPlayerCall();
			}else if(gamePlayerScore < ScoreManager.instance.Score - scoreMaxOffset) { // Player Boom
				gameOverType = 1;
				GameOverPlayerCall();
			}
		}
	}

	// VS MODE

	public void PublicFindGame() {
		// A negative server status means the service is reported down. Below 1, the server
		// coroutine is restarted and checked once more right after, in case it came up during its
		// first synchronous step.
		if(LuckyP2PNet.instance.gameMatchServerStatus < 0) {
			LuckyP2PNet.instance.GameServerIsDown();
			return;
		}else if(LuckyP2PNet.instance.gameMatchServerStatus < 1) {
			StartCoroutine(LuckyP2PNet.instance.GameServerStart()); // Failed Start again
			if(LuckyP2PNet.instance.gameMatchServerStatus < 1) {
				return;
			}
		}
		// Resets the start-time sync and drops queued messages from any earlier match before
		// searching.
		gameWillStartTime = 0;
		gameWillStartTimeChecked = 0;
		GameClientMsgClear();

		LuckyP2PNet.instance.gameFindingGameServer = true;
		LuckyP2PNet.instance.gameMatchType = 0;
		game2PButton.SetActive(true);
		gameStartLoading.SetActive(true);
		gameStatus = 0;
		PlayerController.instance.gameMode = 1;
		gameOverText.gameObject.SetActive(false);
		if(LuckyP2PNet.instance.use1v1Mode) {
			privateGamePanel.SetActive(false);
			publicGamePanel.SetActive(true);
		}else {
			privateGameInfoText.text = "loading...";
		}
		gamePlayerPos = gamePlayerStartPos;
		gamePlayerScore = 0;
		gamePlayerScoreText.text = "0";
		gameOverType = 0;
		PlayerController.instance.GameStart();
		// Shortcut when a 1v1 opponent is already known. The opponent slot is 1 if this player is
		// 0, else 0. If it was active within the last 30 units of LuckyP2PNet.timeStamp, the
		// 10-to-8 countdown starts and "190A" is broadcast. Otherwise a normal match search runs.
		if(LuckyP2PNet.instance.clientInfos.Count > 1 && LuckyP2PNet.instance.use1v1Mode) { // Pre Start if ClientList == 1P
			int mGetClientId = 0;
			if(LuckyP2PNet.instance.clientSelfId == 0) {
				mGetClientId = 1;
			}
			if(LuckyP2PNet.instance.clientInfos[mGetClientId].activeTime > LuckyP2PNet.timeStamp - 30) {
				gameStatus = 10;
				LuckyP2PNet.instance.SocketSend("190A", -1);
			}
		}
		if(gameStatus == 0) {
			LuckyP2PNet.instance.GameFindPublicMatch(); // TrySocket First
		}
	}

	private float gamePlayerPosTimer;
	private int gamePlayerPosTimerId = 0;

	public void PublicGameStart() {
		// Called from Update once gameStatus reaches 2. Setting gameStatus to 1 here stops the
		// repeat calls and enables the position broadcast.
		MainController.instance.gameIsRunning = 1;
		gameStatus = 1;
		gameOverType = 0;
		MainController.instance.GamePrepareShow(11);
		game2PButton.SetActive(false);
		gameStartLoading.SetActive(false);
		gameOverText.gameObject.SetActive(false);
		LuckyP2PNet.instance.gameFindingGameServer = false;

		gamePlayerPosTimer = 0;
		gamePlayerPosTimerId = 0;

		// Multi-player public games reset every peer here, with lastPosTime -1 so the first
		// position snaps. Rooms do the same in PrivateGameStarting.
		if(!LuckyP2PNet.instance.use1v1Mode && LuckyP2PNet.instance.gameMatchType == 0) {
			for(int i = 0; i < LuckyP2PNet.instance.clientInfos.Count ; i ++) {
				LuckyP2PNet.instance.clientInfos[i].status = 1;
				LuckyP2PNet.instance.clientInfos[i].score = 0;
				LuckyP2PNet.instance.clientInfos[i].lastPosId = 0;
				LuckyP2PNet.instance.clientInfos[i].lastPosTime = -1;
				if(i == LuckyP2PNet.instance.clientSelfId) {
					LuckyP2PNet.instance.GameGetClientUserNameByID(i);
				}
			}
			PrivateGameUpdateInfo();
		}

		// Only when sound is on and a music type is set. Type 1 keeps beginMusic if music is
		// already playing, and other types restart with gameMusic.
		if(SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType > 0) {
			if(SoundManager.instance.soundMusicType == 1) {
				if(!SoundManager.instance.IsMusicOn()) {
					SoundManager.instance.Stop(); // Stop
					SoundManager.instance.PlayMusic(SoundManager.instance.beginMusic, true);
				}
			}else {
				SoundManager.instance.Stop();
				SoundManager.instance.PlayMusic(SoundManager.instance.gameMusic, true);
			}
		}
	}

	// Private Game

	private int PrivateGameClientInfoSortCompare(PlayerP2PNetGameClientInfo mInfo, PlayerP2PNetGameClientInfo mInfo2) {
		// Sorts in descending order, with alive players (status above 0) ranked first by adding
		// 10000. Example: alive with 3 gives 10003, which ranks above dead with 50.
		int mGetScore = mInfo.score;
		int mGetScore2 = mInfo2.score;
		if(mInfo.status > 0) {
			mGetScore += 10000;
		}
		if(mInfo2.status > 0) {
			mGetScore2 += 10000;
		}
		return mGetScore2.CompareTo(mGetScore);
	}

	private List<PlayerP2PNetGameClientInfo> PrivateGameClientInfoSortList = new List<PlayerP2PNetGameClientInfo>();
	/// <summary>
	/// Rebuilds the sorted scoreboard from clientInfos under its lock, and GameScoreCompare reads
	/// it afterwards. Quit players (-10) are hidden, and players who are not alive are drawn small
	/// and black with rich-text tags.
	/// </summary>
	private void PrivateGameUpdateInfo() {
		PrivateGameClientInfoSortList.Clear();
		lock(LuckyP2PNet.instance.clientInfos) for(int i = 0; i < LuckyP2PNet.instance.clientInfos.Count ; i ++) {
			PrivateGameClientInfoSortList.Add(LuckyP2PNet.instance.clientInfos[i]);
		}
		PrivateGameClientInfoSortList.Sort(PrivateGameClientInfoSortCompare);
		if(privateGameInfoText) {
			privateGameInfoText.text = string.Empty; // Draw UI
			for(int i = 0 ; i < PrivateGameClientInfoSortList.Count ; i ++) {
				if(PrivateGameClientInfoSortList[i].status < -9) { // is Quit Player
					continue;
				}
				string mAddToUi = PrivateGameClientInfoSortList[i].getUserName() + " (" + PrivateGameClientInfoSortList[i].score.ToString() + ")";
				if(PrivateGameClientInfoSortList[i].status < 1) {
					
					mAddToUi = "<size=30><color=black>" + mAddToUi + "</color></size>";
				}
				privateGameInfoText.text += mAddToUi + "\n";
			}
		}
	}

	private void PrivateGameStartUILoad() {
		LuckyP2PNet.instance.gameFindingGameServer = false;
		// gameMatchType 1 marks a private room. Public search uses 0.
		LuckyP2PNet.instance.gameMatchType = 1;
		game2PButton.SetActive(true);
		gameStartLoading.SetActive(true);
		gameStatus = 0;
		PlayerController.instance.gameMode = 1;
		gameOverText.gameObject.SetActive(false);
		privateGamePanel.SetActive(true);
		publicGamePanel.SetActive(false);
		PrivateGameUpdateInfo();
		gameOverType = 0;
	}

	private void PrivateGameStarting() {
		for(int i = 0; i < LuckyP2PNet.instance.clientInfos.Count ; i ++) {
			// Every slot, including the local one, starts alive at score 0 with position tracking
			// reset.
			LuckyP2PNet.instance.clientInfos[i].status = 1; // For showScore
			LuckyP2PNet.instance.clientInfos[i].score = 0;
			LuckyP2PNet.instance.clientInfos[i].lastPosId = 0;
			LuckyP2PNet.instance.clientInfos[i].lastPosTime = -1;
		}
		game2PButton.SetActive(false);
		PrivateGameUpdateInfo();
		StartCoroutine(PlayerController.instance.GameDrawMap(0));
	}

	public float gameWillStartTime;
	public float gameWillStartTimeChecked;
	public void PrivateGameWillStart() {
		gameWillStartTime = 0;
		gameWillStartTimeChecked = 0;
		PrivateGameStartUILoad();
		PlayerController.instance.GameStart();
	}

	/// <summary>
	/// Client countdown after "200". Tweens with empty setters act as timers, and the Fixed, true
	/// setting makes them ignore timeScale. Ready pings "001" go to the host at 0.2, 0.8 and 1.4 s
	/// until a "002" reply is handled, and the stick id is broadcast at 1.6 s.
	/// </summary>
	public void PrivateGameClientPrepareStart() {
		if(gameStatus > 0) {
			return;
		}
		LuckyP2PNet.instance.gameMatchPrivateStatus = 0;
		gameWillStartTimeChecked = 0;

		LuckyP2PNet.instance.SocketSend("000", -1);
		for(int i = 0; i < 3 ; i ++) {
			DOTween.To(delegate (float mPercent) {
			}, 0f, 1f, 0.6f * i + 0.2f).SetUpdate(UpdateType.Fixed, true).OnComplete(delegate() { // Send Read Signal to Host
				if(gameWillStartTimeChecked == 0) {
					LuckyP2PNet.instance.SocketSend("001" + string.Format(CultureInfo.InvariantCulture, "{0:F5}", Time.time), 0);
				}
			});
		}
		DOTween.To(delegate (float mPercent) {
		}, 0f, 1f, 1.6f).SetUpdate(UpdateType.Fixed, true).OnComplete(delegate() { // Send Ready Signal
			LuckyP2PNet.instance.SocketSend("100" + PlayerController.instance.stickNowId.ToString(), -1);
		});
		// Five means three seconds until Update reaches 2. gameIsRunning -1 keeps
		// GameOverPlayerCall and the position broadcast off until the start.
		gameStatus = 5;
		MainController.instance.gameIsRunning = -1;
		PlayerController.instance.GameStart(); // draw UI
		PrivateGameStarting();
	}

	/// <summary>
	/// Host start. The start time is set 3 s ahead, matching gameStatus 5, which counts down to 2.
	/// Timers at 0.3 and 1.3 s send the seed, the one at 0.8 s sends room info, and the stick id
	/// goes out at 1.5 s.
	/// </summary>
	public void PrivateGamePrepareStart() {// Host Send
		if(gameStatus > 0 || !LuckyP2PNet.instance.privateGameIsHost) {
			return;
		}
		LuckyP2PNet.instance.GameGetRoomInfo(-1);
		PrivateGameStartUILoad();
		LuckyP2PNet.instance.gameMatchPrivateStatus = 0;
		PlayerController.instance.levelSeeds = Random.Range(0, 987654321).ToString();
		gameWillStartTime = Time.time + 3;
		for(int i = 0 ; i < 3 ; i ++) {
			// Copy of the loop index for the closure. Without it, every callback would read the
			// shared loop variable's final value.
			int mStep = i;
			DOTween.To(delegate (float mPercent) {
			}, 0f, 1f, 0.5f * i + 0.3f).SetUpdate(UpdateType.Fixed, true).OnComplete(delegate() {
				if(mStep == 1) {
					LuckyP2PNet.instance.GameGetRoomInfo(-1);
				}else {
					LuckyP2PNet.instance.SocketSend("200" + PlayerController.instance.levelSeeds, -1);
				}
			}); // Send Ready Signal
		}
		DOTween.To(delegate (float mPercent) {
		}, 0f, 1f, 1.5f).SetUpdate(UpdateType.Fixed, true).OnComplete(delegate() { // Send Ready Signal
			LuckyP2PNet.instance.SocketSend("100" + PlayerController.instance.stickNowId.ToString(), -1);
		});
		gameStatus = 5;
		MainController.instance.gameIsRunning = -1;
		PlayerController.instance.GameStart(); // draw UI
		PrivateGameStarting();
	}

	public void PrivateGameStart() { // Host Call Send
		// A start needs at least one peer besides the host's own entry. PrivateGamePrepareStart
		// sets gameMatchPrivateStatus back to 0 once it passes its checks.
		if(LuckyP2PNet.instance.clientInfos.Count > 1) { // ClientSelfId Already Join
			LuckyP2PNet.instance.gameMatchPrivateStatus = 10;
			PrivateGamePrepareStart();
		}
	}

	// Over Job Here

	private void GameOverPlayerCall() {
		// Ignored unless a round is running, no private start is pending, and no public search is
		// under way.
		if(MainController.instance.gameIsRunning < 1 || LuckyP2PNet.instance.gameMatchPrivateStatus != 0 || LuckyP2PNet.instance.gameFindingGameServer) {
			return;
		}
		if(LuckyP2PNet.instance.gameMatchType == 1 || !LuckyP2PNet.instance.use1v1Mode) {
			// In rooms and multi-player games, a loss while every other peer is already out counts
			// as a win, and the wins counter follows that result.
			if(gameOverType == 0 && GameOverOtherPlayerDead()) {
				gameOverType = 1;
			}
			privateGameTotal ++;
			if(gameOverType == 1) {
				privateGameWinTotal ++;
			}
		}
		StartCoroutine(PlayerController.instance.GameOver());
	}

	private bool GameOverOtherPlayerDead() {
		// Also true when this player is the only entry.
		bool mGetResult = true;
		for(int i = 0; i < LuckyP2PNet.instance.clientInfos.Count ; i ++) {
			if(i == LuckyP2PNet.instance.clientSelfId) {
				continue;
			} // self Dead 
			if(LuckyP2PNet.instance.clientInfos[i].status > 0) {
				mGetResult = false;
				break;
			} // Other Player Dead
		}
		return mGetResult;
	}

	public void GameOver() {
		// Runs once per round, because gameStatus drops to 0 here. A loss marks the local entry
		// -1, and a win plays a bounce from scale 0 to 1 over 0.5 s.
		if(gameStatus > 0) { // 1.0 playing
			gameStatus = 0;
			gameOverText.gameObject.SetActive(true);
			gameOverText.transform.DOKill(false);
			gameOverText.transform.localScale = new Vector3(1,1);
			if(gameOverType == 0) {
				LuckyP2PNet.instance.clientInfos[LuckyP2PNet.instance.clientSelfId].status = -1;
				PrivateGameUpdateInfo();
				gameOverText.text = Honeti.I18N.instance.getValue("^failed").ToUpper();
				gameOverText.color = Color.red;
			}else {
				gameOverText.text = Honeti.I18N.instance.getValue("^winner").ToUpper();
				gameOverText.color = Color.yellow;
				SoundManager.instance.PlaySound(SoundManager.instance.gameOverSuccess);
				
				gameOverText.transform.localScale = new Vector3(0,0);
				gameOverText.transform.DOScale(1, 0.5f).SetEase(Ease.OutBounce);
			}
			MainController.instance.GamePrepareShow(11);
			// Sends "0980" after a loss and "0990" after a win. Receivers read "098" or "099" with
			// payload "0".
			LuckyP2PNet.instance.SocketSend("0" + (98 + gameOverType).ToString() + "0", -1);
		}
	}

} // End PlayerP2PNet
