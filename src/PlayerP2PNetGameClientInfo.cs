/*
 * Holds one networked player's id, address, name, score and stick object; getUserName gives
 * "#Guest NN" when no name is set, the bare name for type 1, otherwise "#name".
 */
using UnityEngine;

public class PlayerP2PNetGameClientInfo
{
	public int clientId;
	public int userNameType;//0 guest 1 user 2 System
	public string clientIp = string.Empty;
	public string userName = "#";
	public int activeTime;
	public int status;
	public GameObject stickObject;
	public int score;
	public int lastPosId;
	public float lastPosTime;

	public string getUserName() {
		if (this.userName == string.Empty || this.userName == "#") {
			return string.Format ("#Guest {0:D2}",this.clientId);
		} else if (this.userNameType == 1) {
			return this.userName;
		} else {

			return '#'+this.userName;
		}

	}

}
