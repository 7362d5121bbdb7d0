/*
 * In the editor, keypad 1 sets a shared screenshot request; after each camera render, a pending
 * request starts the helper coroutine.
 */
using UnityEngine;


public class ScreenShot : MonoBehaviour {
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (Application.isEditor && Input.GetKeyDown(KeyCode.Keypad1)) {
			GlobalHelper.screenShotNeeded = 2;
		}
	}

	void OnPostRender() {
		if (GlobalHelper.screenShotNeeded > -1) {
			StartCoroutine(GlobalHelper.ScreenShot());
		}
	}
}
