/*
 * Runs the game's UDP networking: one socket talks both to a matchmaking server and directly to
 * the other players. A background thread receives datagrams. Replies from the match server go into
 * a locked queue that Update reads on the main thread, dispatching on a three-character code.
 * Datagrams from peers must carry a valid six-digit hash prefix before they go to
 * PlayerP2PNet.GameClientMsgAdd. GameServerStart must succeed first, because it opens the socket
 * and sets the match-server endpoint that every send uses. clientList and clientInfos are parallel
 * lists indexed by client id, guarded by lock(clientInfos).
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Honeti;
using DG.Tweening;
using UnityEngine.UI;

public class LuckyP2PNet : MonoBehaviour {
    /// <summary>
    /// Set in Awake. The static GameSocketDataHash and other components reach this object through
    /// it.
    /// </summary>
    public static LuckyP2PNet instance = null;
    public bool use1v1Mode = true;

    public string serverMatchUri = string.Empty;
    public int    serverMatchPort = 40000;
    public int    scoketPort = 12128;
    /// <summary>
    /// Filled by the receive thread and emptied in Update. Every access locks the list itself.
    /// </summary>
    List<string> serverMatchRecvMsgList = new List<string>();

    /// <summary>
    /// Key mixed into the MD5 signature sent to the match server and into the six-digit peer hash.
    /// Peers with a different value fail the hash check in SocketReceive.
    /// </summary>
    public string socketHash = "SOCKET_HASH_PLACEHOLDER";

    /// <summary>
    /// Refreshed every frame and copied into a client's activeTime when that client is added or
    /// sends a valid message.
    /// </summary>
    public static int    timeStamp = 0;
    /// <summary>
    /// When true, SocketSendWorker sends to peers by index or broadcasts to all of them. When
    /// false, it sends only to clientList[serverId].
    /// </summary>
    public bool          isServer = false;
    public int           serverId = 0;
    public int           clientSelfId = 0;
    public int           gameMatchType = 0; //0:Public 1:Private
    public string        gameMatchOneHash = string.Empty;
    public int           gameMatchServerStatus = 0; //-1:free;0:Fail:1:connected
    public int           gameMatchPrivateStatus = 0; //0:init 1:creator 2
    public int           publicGameMinClient = 1;
    public int           publicGameMaxClient = 1;
    public bool          privateGameIsHost = false;
    public string        privateGameLastRoomId = string.Empty;
    public string        privateGameLastHost = string.Empty;
    /// <summary>
    /// Parallel to clientInfos: index i in both is the same peer. The two lists are always added to
    /// and cleared together under lock(clientInfos).
    /// </summary>
    public List<EndPoint> clientList = new List<EndPoint>();
    public List<PlayerP2PNetGameClientInfo> clientInfos = new List<PlayerP2PNetGameClientInfo>();
    /// <summary>
    /// Maps a client's "ip,port" string to its user name.
    /// </summary>
    public Hashtable clientUserNames = new Hashtable();

    public Action<int,string,string> GameClientUpdated;

    //socket
    private string  serverMatchIp = string.Empty;
	private string  socketClientIp = string.Empty;
    private Socket  clientSocket;  
    private EndPoint   socketFromClient,ipEndOfServerMatch;
    private IPEndPoint ipEndOfClient;
    private byte[]  socketRecvData = new byte[1024];
	private string  socketRecvStr;
	private string  socketSendStr;
	private int     socketRecvLen;
    /// <summary>
    /// Runs SocketReceive for as long as the socket is open.
    /// </summary>
    private Thread  connectThread;

    public bool gameServerIsStarted = false;
    public bool gameFindingGameServer = false;

    /// <summary>
    /// Adds up frame time. Public matching acts when it reaches 2 seconds; a joined private room
    /// acts at 1 second.
    /// </summary>
    private float serverMatchSendTimer = 0;
    /// <summary>
    /// 0 idle, 1 waiting for a reply to "000", 2 repeating "001A", 3 keep-alive "000".
    /// </summary>
    private float serverMatchSendStatus = 0;
    /// <summary>
    /// Counts resends in the current status. GameFindPublicMatchSetStatus resets it only when the
    /// status changes.
    /// </summary>
    private int   serverMatchSendTotal = 0;

    /// <summary>
    /// Non-zero makes the next Update rebuild the room player list once, then it drops back to
    /// zero.
    /// </summary>
    private int          gameWillUpdateRoomInfo = 0;

    void Awake () {
        instance = this;
    }

    void Start () {
        
    }

    void Update () {
        // Set before the early return, so the receive thread gets a current value in every game
        // mode.
        timeStamp = GlobalHelper.GetTimeStamp();
        // Outside mode 1 nothing below runs, and queued match-server messages wait in the list
        // until the mode returns to 1.
        if (PlayerController.instance.gameMode != 1) {
            return;
        }

        // Example for status 1: GameFindPublicMatch sends once, then ticks at about 2, 4, 6 and 8
        // s resend with total 0 to 3. The tick at about 10 s sees total 4 and calls
        // GameServerIsDown.
        if (gameMatchType == 0 && serverMatchSendStatus > 0 && gameFindingGameServer) {
            if (serverMatchSendTimer >= 2f) {
                if (serverMatchSendStatus == 1f) {
                    if (serverMatchSendTotal > 3) {
                        GameServerIsDown();
                    } else {
                        GameFindPublicMatch();
                        serverMatchSendTotal++;
                    }
                } else if (serverMatchSendStatus == 2f) {
                    if (serverMatchSendTotal > 3) {
                        GameServerIsDown();
                    } else {
                        GameServerMatchSendMsg("001A");
                        serverMatchSendTotal++;
                    }
                } else if (serverMatchSendStatus == 3f) {
                    // Keep-alive with no retry limit. It stops only when a "003" or "004" reply
                    // sets the status back to 0.
                    GameServerMatchSendMsg("000");
                }
                serverMatchSendTimer = 0;
            } else {
                serverMatchSendTimer += Time.deltaTime;
            }
        } else if (gameMatchType == 1) {
            if (gameWillUpdateRoomInfo > 0) {
                GameUpdateRoomInfo();
            }
            // Status 2 is set by GameJoinedRoom. Once a second the joiner sends "010" plus "1," or
            // "0," (signed in or not) and its name to client 0, the host.
            if (gameMatchPrivateStatus == 2) {
                if (serverMatchSendTimer >= 1f) {
                    string myUserName = PlayerP2PNet.GameUserNameReplace(PlayerP2PNet.instance.privateGameUserName.text);
                    if (Social.localUser.authenticated) {
                        myUserName = "1,"+myUserName;
                    } else {
                        myUserName = "0,"+myUserName;
                    }
                    SocketSend("010"+myUserName,0);
                    if (clientInfos.Count > 1) {
                        for (int ii=0;ii<clientInfos.Count;ii++) {
                            // Peers whose name is still "#" are first resolved from
                            // clientUserNames. If the name is still unknown, that peer is asked
                            // for it with "004"; departed peers (-10) are skipped.
                            if (clientInfos[ii].status > -10 && clientInfos[ii].userName == "#") {
                                GameGetClientUserNameByID(ii);
                                if (ii != clientSelfId && clientInfos[ii].userName == "#") {
                                    SocketSend("004",ii);
                                }
                            }
                        }
                    }
                    serverMatchSendTimer = 0f;
                } else {
                    serverMatchSendTimer += Time.deltaTime;
                }
            }
        }

        // The receive thread cannot queue messages while this runs. The whole list is cleared
        // afterwards, including entries that were skipped.
        lock (serverMatchRecvMsgList) if (serverMatchRecvMsgList.Count > 0) {
            for (int icount=0;icount<serverMatchRecvMsgList.Count;icount++) {
                if (!instance || !PlayerP2PNet.instance) {
                    break;
                }
                if (serverMatchRecvMsgList[icount] == null || serverMatchRecvMsgList[icount].Length < 3) {
                    continue;
                }
                // The first three characters are the reply code and the rest is its payload. For
                // example, "0040&1&h&ip,port" gives code "004" and payload "0&1&h&ip,port".
                string mCode = serverMatchRecvMsgList[icount].Substring(0,3);
                string mStr = string.Empty;
                if (serverMatchRecvMsgList[icount].Length > 3) {
                    mStr = serverMatchRecvMsgList[icount].Substring(3);
                }

                switch (mCode) {
                    case "000":
                        break;
                    // Both codes report the service as down. "-99" then sets status -1 and
                    // gameServerIsStarted, so GameServerStart returns at once. Setting icount to
                    // 100000 ends the loop, and any later messages in this batch are dropped by
                    // Clear.
                    case "-99":
                    case "-98":
                        GameServerIsDown();
                        if (mCode == "-99") {
                            gameMatchServerStatus = -1;
                            gameServerIsStarted = true;
                        }
                        icount = 100000; //break;
                        break;
                    case "001":
                        // Answers "001" once and moves to status 2, where Update repeats "001A".
                        // Further "001" replies in status 2 send nothing.
                        if (serverMatchSendStatus != 2f) {
                            GameServerMatchSendMsg("001A");
                            GameFindPublicMatchSetStatus(2);
                        }
                        break;
                    case "002":
                        GameFindPublicMatchSetStatus(3);
                        break;
                    case "003":
                    case "004":
                        GameFindPublicMatchSetStatus(0);
                        if (mCode == "004") {
                            isServer = true;
                        }
                        // Needs four '&' fields: server id, own id, the match hash (used as the
                        // level seed), and a '|'-separated peer list. Example:
                        // "0&1&abc&A,5000|B,6000" gives serverId 0, clientSelfId 1 and two
                        // clients, indexed in list order.
                        string[] mServerData = mStr.Split('&');

                        int mParsedServerId, mParsedClientSelfId;
                        if (mServerData.Length > 3 && int.TryParse(mServerData[0], out mParsedServerId) && int.TryParse(mServerData[1], out mParsedClientSelfId)) {
                            gameMatchOneHash = mServerData[2];
                            serverId         = mParsedServerId;
                            clientSelfId     = mParsedClientSelfId;
                            GameAddClientList(mServerData[3]);
                            GameFindPublicMatchDone();
                        } else {
                            Debug.Log("msg from service 004 is bad");
                            GameServerIsDown();
                        }
                        break;
                    case "100":
                        GameServerMatchSendMsg("101A");
                        break;
                    case "102":
                        // Payload is "roomId,ip,port". GameCreatedRoom empties the list, so the
                        // added address becomes client 0, matching clientSelfId 0, and takes the
                        // name typed locally.
                        string[] mRoomInfo = mStr.Split(',');
                        if (mRoomInfo.Length > 2) {
                            PlayerP2PNet.instance.privateGameCreateRoomIDText.text = mRoomInfo[0];
                            GameCreatedRoom();
                            GameAddClient(mRoomInfo[1]+","+mRoomInfo[2]);
                            if (clientInfos.Count > 0) {
                                clientInfos[0].userName = PlayerP2PNet.GameUserNameReplace(PlayerP2PNet.instance.privateGameUserName.text);
                            }
                            gameWillUpdateRoomInfo++;
                        } else {
                            Debug.Log("msg from service 102 is bad");
                        }
                        break;
                    case "103":
                        GlobalHelper.PopMsgWithTitle("Can't Create Room!", "Error", null);
                        break;
                    case "110":
                        // The payload is the host's "ip,port". It is stored so that GameJoinedRoom
                        // can tell a rejoin to the same host from a new room.
                        privateGameLastHost = mStr;
                        privateGameLastRoomId = PlayerP2PNet.instance.privateGameJoinRoomIDText.text;
                        GameJoinedRoom();
                        break;
                    case "111":
                        GlobalHelper.PopMsgWithTitle(I18N.instance.getValue("^room_404"),"Error",null);
                        break;
                    case "112": //host changed ip
                        // Client id -2 sends straight to the "ip,port" in the payload, without
                        // using clientList.
                        SocketSend("000",-2,mStr);
                        break;
                    default:
                        break;
                }
            }
            serverMatchRecvMsgList.Clear();
        }
    }

    public IEnumerator GameServerStart() {
        // Coroutine. After a frame it closes any old socket, picks the port and local IP, and
        // resolves serverMatchUri to its first address.
        if (gameServerIsStarted) {
            yield break;
        }
        yield return null;
        GameAddClientClear();
        // Checked again after the yield in case another run started the service during that frame.
        if (!gameServerIsStarted) {
            SocketQuit();
            scoketPort    = PlayerP2PNet.instance.P2PGetPort();
            socketClientIp = Network.player.ipAddress;

            try {
                System.Net.IPHostEntry mHost = Dns.GetHostEntry(serverMatchUri);
                if (mHost.AddressList.Length > 0) {
                    serverMatchIp = mHost.AddressList[0].ToString();
                }
            } catch {
                Debug.Log("Could not get IP for server URL ");
            }

            // Any missing port, local IP or server IP counts as the service being down. Only a
            // socket that was created and bound marks the service connected.
            if (scoketPort < 1 || socketClientIp == string.Empty || serverMatchIp == string.Empty) {
                GameServerIsDown();
            } else {
                SocketInit();
                if (clientSocket != null) {
                    gameMatchServerStatus = 1;//connected
                    gameServerIsStarted = true;
                    ipEndOfServerMatch  = new IPEndPoint(IPAddress.Parse(serverMatchIp),serverMatchPort);
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// Clearing gameServerIsStarted lets the next GameServerStart rebuild the socket.
    /// </summary>
    public void GameServerIsDown() {
        gameMatchServerStatus = 0;
        GameFindPublicMatchSetStatus(0);
        gameFindingGameServer = false;
        gameServerIsStarted = false;
        GlobalHelper.PopMsgWithTitle("Service is 404!","Error",null);
    }

    void GameServerMatchSendMsg(string mMsg) {
        // Random.Range with int bounds excludes the upper one, so the nonce is a three-digit
        // number from 100 to 998.
        string mRnd = UnityEngine.Random.Range(100,999).ToString();
        // Frame: "matchType&localIp&port&payload". For example, a public search sends
        // "0&<ip>&12128&000".
        mMsg        = gameMatchType.ToString() +"&"+ socketClientIp + "&" + scoketPort.ToString() + "&" + mMsg;
        
        // Two rounds of MD5: the second hashes the key, the first digest, the nonce and the
        // message. The datagram is the first 29 characters of the second digest, then the nonce,
        // then the message, so the digest string must be at least 29 characters long.
        string mStr = GlobalHelper.MD5GetString(socketHash+mRnd+mMsg);
            mStr    = GlobalHelper.MD5GetString(socketHash+mStr+mRnd+mMsg);

        byte[] mData = System.Text.Encoding.UTF8.GetBytes(mStr.Substring(0,29)+mRnd+mMsg);
        // Needs the socket and match endpoint that GameServerStart sets up.
        clientSocket.SendTo(mData,mData.Length,SocketFlags.None,ipEndOfServerMatch);
    }

    void GameFindPublicMatchSetStatus(int mStatus) {
        // Setting the same status again keeps the timer and the retry count, so repeated calls do
        // not reset the retry limit.
        if (serverMatchSendStatus != mStatus) {
            serverMatchSendStatus = mStatus;
            serverMatchSendTimer  = 0f;
            serverMatchSendTotal  = 0;
        }
    }
    public void GameFindPublicMatch() {
        // Acts only while idle and searching. Each retry from Update clears the peer list and
        // names again before resending "000".
        if (PlayerP2PNet.gameStatus != 0f || !gameFindingGameServer) {
            return;
        }
        isServer = false;
        GameFindPublicMatchSetStatus(1);
        GameAddClientClear();
        clientUserNames.Clear();

        GameServerMatchSendMsg("000");
    }

    public void GameFindPublicMatchDone() {
        // Ignored once a game is running. Every peer sets isServer, so later sends address peers
        // by index.
        if (PlayerP2PNet.gameStatus > 0f) {
            return;
        }
        //only one is server
        PlayerP2PNet.instance.game2PButton.SetActive(false);
        gameFindingGameServer = false;
        isServer = true;
        PlayerController.instance.levelSeeds = gameMatchOneHash;
        // Broadcast to every peer except self.
        SocketSend("000",-1);

        PlayerP2PNet.instance.gameWillStartTime = Time.time+3;
        // Three callbacks at 0.6, 1.2 and 1.8 s; the empty tween serves only as a timer on the
        // fixed update. Until the start time has been confirmed, non-server peers send "001" with
        // their Time.time to five decimals in invariant culture; otherwise they broadcast their
        // user name.
        for (int ii=1;ii<4;ii++) {
            DOTween.To((mPercent) => {}, 0f, 1f, 0.6f*ii).SetUpdate(UpdateType.Fixed).OnComplete(delegate {
                if (PlayerP2PNet.instance.gameWillStartTimeChecked == 0f && clientSelfId != serverId) {
                    SocketSend("001"+string.Format(CultureInfo.InvariantCulture,"{0:F5}",Time.time),serverId);
                } else {
                    PlayerP2PNet.instance.GameClientMsgSendUserName(-1);
                }
            });
        }
        // At 1.5 s, broadcasts "100" with the selected stick id.
        DOTween.To((mPercent) => {}, 0f, 1f, 1.5f).SetUpdate(UpdateType.Fixed).OnComplete(delegate {
            SocketSend("100"+PlayerController.instance.stickNowId.ToString(),-1);
        });
        PlayerP2PNet.gameStatus = 5f;//wait user set username
        MainController.instance.gameIsRunning = -1;
        PlayerController.instance.GameStart();
        StartCoroutine(PlayerController.instance.GameDrawMap(0));
    }

    public void GameAddClientUserName(string mIp,string mName) {
        // Adds the name or overwrites it, keyed by the client's "ip,port" string.
        lock (clientInfos) if (clientUserNames.ContainsKey(mIp)) {
            clientUserNames[mIp] = mName;
        } else {
            clientUserNames.Add(mIp,mName);
        }
    }

    public void GameAddClientUserNameByID(int mClientId,string mName) {
        GameAddClientUserName(clientInfos[mClientId].clientIp,mName);
    }

    public string GameGetClientUserName(string mIp) {
        // Hashtable returns null for a missing key, which is turned into "#". Update treats "#" as
        // a name that is still unknown.
        string mName = clientUserNames[mIp] as string;
        if (mName == null) {
            mName = "#";
        }
        return mName;
    }

    public void GameGetClientUserNameByID(int mClientId) {
        string mUserName = string.Empty;
        int    mType     = 0;
        // Its own slot uses the locally typed name when hosting, when its id is non-zero, or in a
        // public match. Type 1 means signed in to Social.
        if (mClientId == clientSelfId && (privateGameIsHost || clientSelfId != 0 || gameMatchType == 0)) {
            mUserName = PlayerP2PNet.GameUserNameReplace(PlayerP2PNet.instance.privateGameUserName.text);
            if (Social.localUser.authenticated) {
                mType = 1;
            } else {
                mType = 0;
            }
            clientInfos[mClientId].userNameType = mType;
            clientInfos[mClientId].userName = mUserName;
        } else {
            mUserName = GameGetClientUserName(clientInfos[mClientId].clientIp);
            //type
            if (mUserName.IndexOf(',') > -1 ) {
                PlayerP2PNet.instance.GameClientMsgParseUserName(mUserName,mClientId);
            } else {
                clientInfos[mClientId].userNameType = mType;
                clientInfos[mClientId].userName = mUserName;
            }
        }
    }
        
    public void GameAddClientClear() {
        lock (clientInfos) {
            clientInfos.Clear();
            clientList.Clear();
        }
    }

    public void GameAddClientList(string mIpInfos) {
        string[] mIpList = mIpInfos.Split('|');
        for (int ii=0;ii<mIpList.Length;ii++) {
            GameAddClient(mIpList[ii]);
        }
    }

    /// <summary>
    /// Accepts "ip,port" with a port in the valid range; anything else is skipped silently, so
    /// later entries of a peer list get lower indices. The lock is reentrant, so SocketReceive can
    /// call this while already holding it.
    /// </summary>
    public void GameAddClient(string mIp) {
        string[] mInfos = mIp.Split(',');
        IPAddress mAddress;
        int       mPort;
        lock (clientInfos) if (mInfos.Length > 1 && IPAddress.TryParse(mInfos[0], out mAddress) && int.TryParse(mInfos[1], out mPort) &&
            mPort >= IPEndPoint.MinPort && mPort <= IPEndPoint.MaxPort) {
            IPEndPoint mClient = new IPEndPoint(mAddress,mPort);
            PlayerP2PNetGameClientInfo mClientInfo = new PlayerP2PNetGameClientInfo();
            mClientInfo.activeTime = timeStamp;
            // Count before Add, so clientId equals the new entry's index in both lists.
            mClientInfo.clientId   = clientInfos.Count;
            // The original "ip,port" text is kept as the key into clientUserNames.
            mClientInfo.clientIp   = mIp;
            clientInfos.Add(mClientInfo);
            clientList.Add(mClient);

            GameGetClientUserNameByID(mClientInfo.clientId);
        }
    }

    public void GameCreateRoom() {
        // Needs a connected service (status 1). The "102" or "103" reply is handled in Update.
        if (instance.gameMatchServerStatus < 1) {
            instance.GameServerIsDown();
        } else {
            gameMatchType = 1;
            PlayerP2PNet.instance.privateGameCreateRoomIDText.text = string.Empty;
            PlayerP2PNet.instance.privateGameCreateRoomPlayerText.text = string.Empty;
            PlayerP2PNet.instance.privateGameTotal = 0;
            PlayerP2PNet.instance.privateGameWinTotal = 0;

            gameMatchPrivateStatus = 0;
            privateGameIsHost = true;
            clientUserNames.Clear();
            GameServerMatchSendMsg("100");
        }
    }

    public void GameCreatedRoom() {
        gameMatchType = 1;
        // Private status 1 is the only state in which SocketReceive adds unknown senders to the
        // room.
        gameMatchPrivateStatus = 1;
        GameAddClientClear();
        isServer = true;
        clientSelfId = 0;
    }

    public void GameReCreatedRoom() {
        // Keeps the host's own address from slot 0, then rebuilds the room with the host alone.
        // Needs at least one client.
        string mIp = clientInfos[0].clientIp;
        GameCreatedRoom();
        GameAddClient(mIp);
        clientInfos[0].userName = PlayerP2PNet.GameUserNameReplace(PlayerP2PNet.instance.privateGameUserName.text);
        gameWillUpdateRoomInfo++;
        MainController.instance.GamePrepare(10);
    }

    public void GameQuitRoom(int mClientId) {
        // A host in the lobby removes the peer entirely, so later peers move down one index.
        // Otherwise the peer is marked -10, which broadcasts and Update skip.
        lock (clientInfos) if (PlayerP2PNet.gameStatus == 0 && gameMatchType == 1 && privateGameIsHost) {
            clientInfos.RemoveAt(mClientId);
            clientList.RemoveAt(mClientId);
            gameWillUpdateRoomInfo++;
        } else if (mClientId < clientInfos.Count) {
            clientInfos[mClientId].status = -10;
        }

    }

    public void GameUpdateRoomInfo() {
        gameWillUpdateRoomInfo = 0;
        PlayerP2PNet.instance.privateGameCreateRoomPlayerText.text = string.Empty;
        // Loops over clientList but reads clientInfos, relying on the two lists having the same
        // length.
        lock (clientInfos) for (int ii=0;ii<clientList.Count;ii++) {
            PlayerP2PNet.instance.privateGameCreateRoomPlayerText.text += clientInfos[ii].getUserName()+"\n";
        }
        PlayerP2PNet.instance.privateGameRoomPlayersTotalText.text = clientList.Count.ToString();
    }

    public void GameGetRoomInfo(int mClientId) {
        string mRoomInfoStr = string.Empty;
        // Only a host in its lobby answers. Example with two clients, asked by client 1:
        // "011ipA,portA|ipB,portB,1|". The ",1" marks the asker.
        if (privateGameIsHost && PlayerP2PNet.gameStatus == 0 && gameMatchPrivateStatus == 1) {
            lock (clientInfos) for (int ii=0;ii<clientInfos.Count;ii++) {
                mRoomInfoStr += clientInfos[ii].clientIp;
                if (mClientId == ii) {
                    mRoomInfoStr += ",1";
                }
                mRoomInfoStr += "|";
            }
        }
        if (mRoomInfoStr != string.Empty) {
            mRoomInfoStr = "011"+mRoomInfoStr;
            SocketSend(mRoomInfoStr,mClientId);
            // Client id -1 broadcasts, and then the local room view is left unchanged.
            if (mClientId > -1) {
                gameWillUpdateRoomInfo++;
            }
        } else {
            // With no room to report, the asker still gets "000" back.
            SocketSend("000",mClientId);//tell back
        }
    }

    public void GameJoinRoom() {
        if (instance.gameMatchServerStatus < 1) {
            instance.GameServerIsDown();
        } else if (PlayerP2PNet.instance.privateGameJoinRoomIDText.text.IndexOf('.') > 0) {
            gameMatchType = 1;
            privateGameIsHost = false;
            GameServerMatchSendMsg("110"+PlayerP2PNet.instance.privateGameJoinRoomIDText.text);
        } else {
            GlobalHelper.PopMsg(I18N.instance.getValue("^room_id")+" \n\n 12.123456");
        }
    }

    public void GameJoinedRoom() {
        // With isServer set, SocketSend(…, 0) goes to clientList[0], the host.
        isServer = true;
        instance.gameMatchType = 1;
        this.gameMatchPrivateStatus  = 2;
        privateGameIsHost = false;

        serverMatchSendTimer = 0f;

        // Rejoining the same host keeps the list, but resets every other peer to departed with
        // score 0. A new host resets totals and names and starts the list with the host alone.
        if (clientInfos.Count > 0 && clientInfos[0].clientIp == privateGameLastHost) {
            clientInfos[0].status = 0;
            for (int ii=1; ii<clientInfos.Count;ii++) {
                clientInfos[ii].status = -10;
                clientInfos[ii].score  = 0;
            }
        } else {
            PlayerP2PNet.instance.privateGameTotal = 0;
            PlayerP2PNet.instance.privateGameWinTotal = 0;

            clientUserNames.Clear();
            GameAddClientClear();
            GameAddClient(privateGameLastHost);
        }
        // Overrides the 0 set above so that Update sends "010" on the next frame.
        serverMatchSendTimer = 1f;
        PlayerP2PNet.instance.PrivateGameWillStart();
    }

    public void GameShareRoomID() {
        if (PlayerP2PNet.instance.privateGameCreateRoomIDText.text != string.Empty) {
            GlobalHelper.Share(I18N.instance.getValue("^play_with_me").Replace("@",GlobalGameHelper.MarketName()) +" \n\n"+PlayerP2PNet.instance.privateGameCreateRoomIDText.text,string.Empty,string.Empty,string.Empty);
        }
    }

    public static string GameSocketDataHash(string mStr) {
        // Decimal form of the hash, padded to at least six digits, keeping the last six. For
        // example, 1234 gives "001234" and 98765432 gives "765432".
        string mCode = GlobalHelper.RandomXXHashGetCode(mStr+instance.socketHash).ToString().PadLeft(6,'0');
        mCode = mCode.Substring(mCode.Length-6);
        return mCode;
    }

    private void SocketInit() {
        // Binds IPv4 UDP on every local address. If creating the socket fails, Bind on null throws
        // and the same catch leaves clientSocket null.
        ipEndOfClient = new IPEndPoint(IPAddress.Any, PlayerP2PNet.instance.P2PGetPort());
        try {
            clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        } catch {
            clientSocket = null;
        }
        try {
            clientSocket.Bind(ipEndOfClient);
        } catch {
            if (clientSocket != null) {
                clientSocket.Close();
            }
            clientSocket = null;
        }
        if (clientSocket != null){
            socketFromClient = new IPEndPoint(IPAddress.Any, 0);

            connectThread = new Thread(new ThreadStart(SocketReceive));
            connectThread.Start();
        } else {
            GlobalHelper.PopMsgWithTitle("Can't build service.Please try to reset your port: "+ PlayerP2PNet.instance.P2PGetPort().ToString(),"ERROR","");
            //Socket Create Failed. Try to build with another port.
        }
    }

    public void SocketSend(string sendStr, int mClientId = -1, string mIp = "") {
        // Runs SocketSendWorker one frame later through a coroutine.
        StartCoroutine(SocketSendCoroutine(sendStr, mClientId, mIp));
    }

    public void SocketSendWorker(string sendStr, int mClientId = -1, string mIp = "") {
        // Each peer datagram is the six-digit hash followed by the message, which SocketReceive
        // checks.
        byte[] data = Encoding.UTF8.GetBytes(GameSocketDataHash(sendStr)+sendStr);

        if (mClientId == -2) {
            if (mIp.IndexOf(',') > -1) {
                string[] mNewIp = mIp.Split(',');
                IPAddress mAddress;
                int       mPort;
                if (IPAddress.TryParse(mNewIp[0], out mAddress) && int.TryParse(mNewIp[1], out mPort) &&
                    mPort >= IPEndPoint.MinPort && mPort <= IPEndPoint.MaxPort) {
                    EndPoint mTarget = new IPEndPoint(mAddress,mPort);
                    clientSocket.SendTo(data, data.Length, SocketFlags.None, mTarget);
                }
            }

        } else if (isServer) {
            // Client id -1 broadcasts to every peer except self and those at -10 or lower. Other
            // ids are sent only if they fall inside the list; anything else is dropped.
            lock (clientInfos) if (mClientId == -1) {
                EndPoint mClient;
                for (int ii=0;ii<clientList.Count;ii++) {
                    if (ii == clientSelfId || clientInfos[ii].status < -9) {
                        continue;
                    }
                    mClient = clientList[ii];
                    clientSocket.SendTo(data, data.Length, SocketFlags.None, mClient);
                }
            } else if (clientList.Count > mClientId) {
                clientSocket.SendTo(data, data.Length, SocketFlags.None, clientList[mClientId]);
            }
        } else if (clientList.Count > serverId) {
            clientSocket.SendTo(data, data.Length, SocketFlags.None, clientList[serverId]);
        }
    }

    private IEnumerator SocketSendCoroutine(string sendStr, int mClientId = -1, string mIp = "") {
        yield return null;
        SocketSendWorker(sendStr, mClientId, mIp);
    }

    private int SocketGetClientId(EndPoint mClient) {
        // IPEndPoint equality compares address and port, so an unknown sender gives -1.
        return clientList.IndexOf(mClient);
    }

    void SocketReceive() {
		// Runs until SocketQuit aborts the thread. Receive errors are skipped and the loop keeps
		// going.
		while (true) {
            socketRecvData = new byte[1024];
            try {
                socketRecvLen = clientSocket.ReceiveFrom(socketRecvData, ref socketFromClient);
            } catch (SocketException) {
                continue; // e.g. a reset from a peer that is gone
            }
			// The match server is recognised by comparing endpoint strings.
			if (socketFromClient.ToString() == ipEndOfServerMatch.ToString()) {
                if (socketRecvLen > 2) { 
					lock (serverMatchRecvMsgList) serverMatchRecvMsgList.Add(Encoding.UTF8.GetString(socketRecvData,0,socketRecvLen));
                }
            } else {
                string mRecvStr = string.Empty;
                bool   mHashOk  = false;
                // At least 9 bytes are needed: the six-digit hash plus a message of three or more
                // characters.
                if (socketRecvLen > 8) {
                    mRecvStr = Encoding.UTF8.GetString(socketRecvData,0,socketRecvLen);
                    if (mRecvStr.Length >= 6) {
                        string mHash = mRecvStr.Substring(0,6);
                        mRecvStr = mRecvStr.Substring(6);
                        mHashOk  = GameSocketDataHash(mRecvStr) == mHash;
                    }
                }
                lock (clientInfos) {
                    int mClientId = SocketGetClientId(socketFromClient);
                    // While hosting a private lobby, an unknown sender with a valid hash is added;
                    // for IPv4, "ip:port" becomes "ip,port".
                    if (gameMatchType == 1 && PlayerController.instance.gameMode > 0 && privateGameIsHost && 
                        PlayerP2PNet.gameStatus == 0 && gameMatchPrivateStatus  == 1
                    ) {
                        if (mClientId == -1 && mHashOk) {
                            GameAddClient(socketFromClient.ToString().Replace(':',','));
                            mClientId = clientList.Count-1;                        
                        }
                    }

                    if (mClientId > -1 && mClientId < clientInfos.Count && mHashOk) {
                        socketRecvStr = mRecvStr;
                        clientInfos[mClientId].activeTime = timeStamp;
                        PlayerP2PNet.instance.GameClientMsgAdd(socketRecvStr,mClientId);
                    }
                }
            }            
        }
    }

    public void SocketQuit() {
        // Called by GameServerStart, OnDestroy and OnApplicationQuit. The receive thread is
        // stopped before the socket is closed.
        gameServerIsStarted = false;
        gameMatchServerStatus = 0;
        if (connectThread != null){
            connectThread.Interrupt();
            connectThread.Abort();
            connectThread = null;
        }
        if (clientSocket != null){
            clientSocket.Close();
            clientSocket = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        Debug.Log("lucky p2p disconnect");
    }

    void OnDestroy() {
        SocketQuit();
    }

    void OnApplicationQuit() {
        SocketQuit();
    }

    IEnumerator IGetData(string mUrl,Action<WWW> mCallback) {
        WWW mWWW = new WWW(mUrl);
        yield return mWWW;

        if (mCallback != null) {
            mCallback(mWWW);
        }
    }

    IEnumerator IPostData(string mUrl,string mData,Action<WWW> mCallback,Hashtable mHeaders = null) {
        if (mHeaders == null) {
            mHeaders = new Hashtable();
        }
        if (!mHeaders.ContainsKey("Content-Type")) {
            mHeaders.Add("Content-Type","application/x-www-form-urlencoded");
        }

        byte[] mBytes = Encoding.UTF8.GetBytes(mData);
        WWW mWWW = new WWW(mUrl,mBytes,mHeaders);
        yield return mWWW;

        if (mCallback != null) {
            mCallback(mWWW);
        }
    }
}
