using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Two players over UDP on 127.0.0.1: the game (its own socket, default port 12128) against a
/// plain UdpClient "peer" that sends what the other game would, with an in-process match server.
/// </summary>
public class P2PTest : GameTest {
	const int ServerPort = 40123;
	MatchServer server;
	UdpClient peer;
	readonly List<string> fromGame = new List<string>();   // bodies the peer got from the game (hash checked)
	readonly List<string> fromServer = new List<string>(); // what the peer got from the match server
	readonly CultureInfo culture = CultureInfo.CurrentCulture;

	public override void Dispose() {
		CultureInfo.CurrentCulture = culture;
		if (peer != null) {
			peer.Close();
		}
		base.Dispose(); // destroys the scene: the game's socket closes
		if (server != null) {
			server.Stop();
		}
	}

	static LuckyP2PNet Net { get { return LuckyP2PNet.instance; } }
	static PlayerP2PNet P2P { get { return PlayerP2PNet.instance; } }

	// MainScene with the rules read, the match server expected on ServerPort (running or not), then
	// the P2P page: the game's socket is up.
	void OpenP2PPage(bool withServer = true) {
		PlayerPrefs.SetInt("HelpP2PRuleReaded", 1);
		PlayerPrefs.SetString("P2PUserName", "Ann");
		Load("MainScene");
		Net.serverMatchPort = ServerPort;
		if (withServer) {
			server = new MatchServer(ServerPort, Net.socketHash);
			server.Start();
		}
		Click("P2PBtn");
		Wait(() => Net.gameServerIsStarted, "the game's socket did not start");
	}

	void Click(string name) {
		int mark = output.GetStringBuilder().Length;
		Run("click " + name);
		string said = output.ToString();
		Assert.DoesNotContain("no button on screen", said.Substring(Math.Min(mark, said.Length)));
	}

	// Binds a UDP port without address reuse (Mono's sockets reuse by default), then lets it go.
	static void Probe(int port) {
		using (var probe = new UdpClient()) {
			probe.ExclusiveAddressUse = true;
			probe.Client.Bind(new IPEndPoint(IPAddress.Loopback, port));
		}
	}

	GameObject Page(int id) { return MainController.instance.gamePages[id]; }

	// Steps frames (1/60 s, a short sleep each so the receive threads keep up) until the condition
	// holds or `seconds` of frame time pass; the peer's inbox is read on the way.
	bool Until(Func<bool> condition, float seconds = 6) {
		for (int i = 0; i < seconds * 60; i++) {
			Drain();
			if (condition()) {
				return true;
			}
			Frames(1);
			Thread.Sleep(2);
		}
		Drain();
		return condition();
	}

	// Until, or fails saying what did not happen, with the game's state and what the peer got.
	void Wait(Func<bool> condition, string what) {
		if (!Until(condition)) {
			Assert.True(false, what + " (gameStatus " + PlayerP2PNet.gameStatus + ", running " + MainController.instance.gameIsRunning +
				")\npeer got: " + string.Join(" ; ", fromGame) + "\n" + output);
		}
	}

	// ---- the peer ----

	void NewPeer() {
		peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
	}

	int PeerPort { get { return ((IPEndPoint)peer.Client.LocalEndPoint).Port; } }

	string PeerId { get { return "127.0.0.1," + PeerPort; } }

	static string GameId { get { return "127.0.0.1," + Net.scoketPort; } }

	void Drain() {
		while (peer != null && peer.Available > 0) {
			var from = new IPEndPoint(IPAddress.Any, 0);
			string s = Encoding.UTF8.GetString(peer.Receive(ref from));
			if (from.Port == ServerPort) {
				fromServer.Add(s);
			} else if (s.Length >= 6 && LuckyP2PNet.GameSocketDataHash(s.Substring(6)) == s.Substring(0, 6)) {
				fromGame.Add(s.Substring(6));
			}
		}
	}

	// A peer datagram to the game: hash + body.
	void ToGame(string body) {
		byte[] data = Encoding.UTF8.GetBytes(LuckyP2PNet.GameSocketDataHash(body) + body);
		peer.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, Net.scoketPort));
	}

	// A match-server datagram signed as the game signs them ("type&ip&port&cmd").
	void ToServer(int type, string cmd) {
		string hash = Net.socketHash, rnd = "417";
		string msg = type + "&" + "127.0.0.1&" + PeerPort + "&" + cmd;
		string sig = GlobalHelper.MD5GetString(hash + GlobalHelper.MD5GetString(hash + rnd + msg) + rnd + msg);
		byte[] data = Encoding.UTF8.GetBytes(sig.Substring(0, 29) + rnd + msg);
		peer.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, ServerPort));
	}

	string ServerSaid(string code) {
		string found = fromServer.Find(s => s.StartsWith(code));
		return found == null ? null : found.Substring(code.Length);
	}

	// The game (PublicGameBtn) queues at the server, then the peer: the server pairs them (the game
	// first: client 0, the peer client 1) and the game starts on the server's hash after its countdown.
	// The peer waits half a second of frames, as a real opponent comes later: a pairing within a frame
	// or two of the click leaves two aiming stones that hit each other (see the report).
	void StartPublicMatch() {
		OpenP2PPage();
		NewPeer();
		Click("PublicGameBtn");
		Until(() => false, 0.5f); // "000" -> "001" -> "001A" -> "002": queued
		ToServer(0, "001A");
		Wait(() => ServerSaid("003") != null, "the server did not pair the peer");
		Wait(() => PlayerP2PNet.gameStatus == 1, "the public match did not start");
		string[] pair = ServerSaid("003").Split('&'); // "0&1&hash&game|peer"
		Assert.Equal(GameId + "|" + PeerId, pair[3]);
		Assert.Equal(pair[2], PlayerController.instance.levelSeeds);
		Assert.Equal(0, Net.clientSelfId);
		Assert.Equal(1, Net.clientList.IndexOf(new IPEndPoint(IPAddress.Loopback, PeerPort)));
		Assert.True(Page(11).activeSelf);
	}

	// ---- 1. the P2P page ----

	[Fact]
	public void P2PPageShowsTheRulesFirstThenStartsTheSocketAndReportsAServerThatDoesNotAnswer() {
		Load("MainScene");
		Net.serverMatchPort = ServerPort + 2; // nobody listens there
		Click("P2PBtn");
		Assert.True(MainController.instance.msgMainPage.activeSelf);
		var rules = MainController.instance.msgPages[0].transform.Find("Text").GetComponent<UnityEngine.UI.Text>();
		Assert.Equal("You lose when you fall " + (P2P.scoreMaxOffset + 1) + " behind the leader; the last one playing wins.", rules.text);
		Assert.False(Page(8).activeSelf);
		Assert.False(Net.gameServerIsStarted);
		Assert.Equal(1, PlayerPrefs.GetInt("HelpP2PRuleReaded"));

		Click("MsgOkBtn"); // the next visit: the page and the socket
		Wait(() => Net.gameServerIsStarted, "the socket did not start");
		Assert.False(MainController.instance.msgMainPage.activeSelf);
		Assert.True(Page(8).activeSelf);
		Assert.Equal(1, Net.gameMatchServerStatus);

		Click("PublicGameBtn"); // "000" every 2 s, given up after the 4th retry
		Seconds(7);
		Assert.DoesNotContain("Service is 404!", output.ToString());
		Seconds(4);
		Assert.Contains("[alert] Error: Service is 404!", output.ToString());
		Assert.Equal(0, Net.gameMatchServerStatus);
		Assert.False(Net.gameFindingGameServer);
	}

	// ---- 2. port and user name ----

	[Fact]
	public void PortInputRejectsABadPortAndRestartsTheSocketOnAGoodOneAndTheUserNameIsSaved() {
		OpenP2PPage(false);
		Assert.Equal(12128, Net.scoketPort);

		Run("type PortInput 12");
		Assert.Contains("[alert] : Port Must Unique and != 0, like: 12128", output.ToString());
		Assert.Equal(0, PlayerPrefs.GetInt("P2PPort"));

		Run("type PortInput 12135");
		Assert.Equal(12135, PlayerPrefs.GetInt("P2PPort"));
		Wait(() => Net.gameServerIsStarted, "the socket did not start");
		Assert.Equal(12135, Net.scoketPort);
		Assert.Throws<SocketException>(() => Probe(12135)); // taken by the game
		Probe(12128); // the old port was let go

		Click("UserNameBtn");
		Assert.True(Page(9).activeSelf);
		Run("type UserNameInput Alice");
		Click("UserNameOkBtn");
		Assert.Equal("Alice", PlayerPrefs.GetString("P2PUserName"));
		Assert.True(Page(8).activeSelf);
	}

	// ---- 3. public match ----

	[Fact]
	public void PublicMatchShowsThePeersStickMovesAndScoreAndIsLostWhenThePeerLeadsByMoreThanTheOffset() {
		StartPublicMatch();
		const int other = 1;

		ToGame("1003"); // its stick
		Wait(() => Net.clientInfos[other].stickObject, "no stick for the peer");
		GameObject stick = Net.clientInfos[other].stickObject;
		Assert.Same(PlayerController.instance.groundParent.transform, stick.transform.parent);

		ToGame("1202.5_90_1.5_1_0.5_"); // x_rotY_z_posId_time_
		Wait(() => stick.transform.localPosition.x == 2.5f, "the peer's stick did not move");
		Assert.Equal(1.5f, stick.transform.localPosition.z);
		Assert.Equal(90f, stick.transform.localEulerAngles.y, 3);

		ToGame("110" + P2P.scoreMaxOffset + ",99"); // leads by exactly the offset: still playing
		Wait(() => P2P.gamePlayerScoreText.text == P2P.scoreMaxOffset.ToString(), "the peer's score is not shown");
		Frames(5);
		Assert.Equal(1f, PlayerP2PNet.gameStatus);

		ToGame("110" + (P2P.scoreMaxOffset + 1) + ",99");
		Wait(() => P2P.gameOverText.text == "FAILED", "the game was not lost");
		Assert.True(P2P.gameOverText.gameObject.activeInHierarchy);
		Assert.Equal(0f, PlayerP2PNet.gameStatus);
		Wait(() => fromGame.Contains("0980"), "the peer was not told the game is over");
		Assert.DoesNotContain("0990", fromGame);
	}

	[Fact]
	public void PublicMatchIsWonWhenThePeerHitsAStone() {
		StartPublicMatch();
		ToGame("098");
		Wait(() => P2P.gameOverText.text == "WINNER", "the game was not won");
		Wait(() => fromGame.Contains("0990"), "the peer was not told the game is over");
		Assert.DoesNotContain("0980", fromGame);
	}

	// ---- 4. private room, host side ----

	[Fact]
	public void PrivateRoomHostListsTheJoinerSharesTheIdStartsWinsAndRematches() {
		OpenP2PPage();
		Click("RoomPageBtn");
		Click("CreateRoomBtn");
		var idText = P2P.privateGameCreateRoomIDText;
		Wait(() => idText.text != "", "no room id");
		string id = idText.text;
		Assert.Matches(@"^\d\d\.\d{6}$", id);
		Wait(() => P2P.privateGameCreateRoomPlayerText.text == "#Ann\n", "the host is not listed alone");

		NewPeer(); // joins through the server, which tells the host: the host greets it
		ToServer(1, "110" + id);
		Wait(() => ServerSaid("110") == GameId && fromGame.Contains("000"), "the join did not reach the host");
		ToGame("0100,Bob");
		Wait(() => P2P.privateGameCreateRoomPlayerText.text == "#Ann\n#Bob\n", "the joiner is not listed");
		Assert.Equal("2", P2P.privateGameRoomPlayersTotalText.text);
		Assert.Contains("011" + GameId + "|" + PeerId + ",1|", fromGame);

		Click("ShareRoomBtn");
		Assert.Matches(@"\[share\] [^\n]*\n\n" + id.Replace(".", "\\.") + " ", output.ToString());

		Click("StartRoomBtn");
		Wait(() => PlayerP2PNet.gameStatus == 1, "the game did not start");
		Assert.Contains("200" + PlayerController.instance.levelSeeds, fromGame);

		ToGame("098"); // the joiner hit a stone: the host is the last one playing
		Wait(() => P2P.gameOverText.text == "WINNER", "the game was not won");
		Seconds(2);
		Assert.True(Page(4).activeSelf);
		Assert.Equal("001", MainController.instance.gameOverRecordScoreText.text);
		Assert.Equal("001", MainController.instance.gameOverRecordNowScoreText.text);

		Click("RematchBtn"); // the room again, with only the host until the joiner calls in
		Assert.True(Page(10).activeSelf);
		Wait(() => P2P.privateGameCreateRoomPlayerText.text == "#Ann\n", "the host is not listed alone");
		ToGame("0100,Bob");
		Wait(() => P2P.privateGameCreateRoomPlayerText.text == "#Ann\n#Bob\n", "the joiner is not listed");
	}

	// ---- 5. private room, join side ----

	[Fact]
	public void PrivateRoomJoinNeedsAnIdThatExistsThenCallsTheHostAndStartsOnItsSeed() {
		OpenP2PPage();
		Click("RoomPageBtn");

		Run("type RoomIdInput 12345");
		Click("JoinRoomBtn");
		Assert.Contains("[alert] : Enter a room ID", output.ToString());

		Run("type RoomIdInput 00.000000");
		Click("JoinRoomBtn");
		Wait(() => output.ToString().Contains("[alert] Error: Room not found!"), "no ^room_404 message");

		NewPeer(); // the host's room at the server
		ToServer(1, "101A");
		Wait(() => ServerSaid("102") != null, "the fake host got no room");
		string id = ServerSaid("102").Split(',')[0];

		Run("type RoomIdInput " + id);
		Click("JoinRoomBtn");
		Wait(() => ServerSaid("112") == GameId, "the server did not tell the host");
		Wait(() => fromGame.Contains("0100,Ann"), "no keep-alive from the joiner");

		ToGame("011" + PeerId + "|" + GameId + ",1|"); // the host's room list: the joiner is 1
		Wait(() => Net.clientSelfId == 1 && Net.clientInfos.Count == 2, "the room list was not taken");

		CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a device that writes 1,5
		ToGame("200424242");
		Wait(() => fromGame.Exists(s => s.StartsWith("001")), "the joiner did not ask the host for the start time");
		ToGame("002" + fromGame.Find(s => s.StartsWith("001")).Substring(3) + ",0.50000"); // half a second to go
		Assert.True(Until(() => PlayerP2PNet.gameStatus == 1, 1.5f), "the game did not start on the host's time");
		Assert.Equal("424242", PlayerController.instance.levelSeeds);
		Assert.True(Page(11).activeSelf);
	}
}
