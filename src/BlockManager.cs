using UnityEngine;

public class BlockManager : MonoBehaviour {

	// index in PlayerController's stone list
	public int itemTag = 0;
	// 2 flying stone, 1 stone that landed, 0 map stone
	public int itemType = 0;
	// 1 shield, -1 destroyed
	public int itemStatus = 0;

	void OnTriggerEnter(Collider other) {

		if (itemType != 2 || itemStatus == -1) {
			return;
		}
		BlockManager mOther = other.GetComponent<BlockManager> ();
		if (mOther == null || mOther.itemStatus == -1) {
			return;
		}

		if (itemStatus == 1) {
			//shield breaks the stone
			if (mOther.itemType == 0) {
				PlayerController.instance.GameDrawDestroyStoneObject (mOther);
			} else {
				PlayerController.instance.GameDrawDestroyStone (mOther.itemTag, true);
			}
		} else {
			PlayerController.instance.gameOverType = 0;
			PlayerController.instance.StartCoroutine (PlayerController.instance.GameOver ());
		}
	}
}
