/*
 * Builds a vertically scrolling column of pages, each a prefab copy holding areaItemTotal items,
 * and keeps only the pages near the visible one alive. MakeMe must run first: it caches the
 * RectTransforms, computes the page count and scroll bounds, moves the content to the current
 * item's page and draws the first pages. Update turns drags and post-release inertia into
 * DrawPanelMove calls. Those calls clamp the offset and apply it to the content and its optional
 * background. They then let DrawPanelsAt destroy far pages and start DrawOnePanel coroutines for
 * missing ones, matching pages by name, which is the page index as text.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


// 公用类

public class LuckyPanelMaker : MonoBehaviour {
	public GameObject mainPanel;
	public GameObject scrollPanel;
	private RectTransform scrollPanelRect;
	public GameObject scrollBgPanel;
	private RectTransform scrollBgPanelRect;
	public GameObject dddMask;
	public GameObject areaPanelPrefab;

	/// <summary>
	/// Holds only the live foreground pages; their background copies are looked up by the same name
	/// under scrollBgPanel.
	/// </summary>
	public List<GameObject> listPanels = new List<GameObject>();

	public int direction = -1;
	public int panelBtnStartId;
	public float panelLoadingTime;
	public int itemTotal;
	public int itemNowId;
	public int areaTotal;
	public float areaPanelHeight = 1000;
	public float areaMaxHeight;
	public float areaMinHeight;
	public int areaItemTotal = 4;
	public int areaCheckDrawTotal = 2;
	public float panelTopSpace = 200;
	public float panelMovedPosY;
	public float panelMainHeight;
	public float panelMainHeight2;
	public Color bgColor;
	public bool updateStatus;
	public Action<float> DrawPanelMoveCustom;
	
	/// <summary>
	/// Receives the page index and its copies: the foreground copy first, then the background copy
	/// or null. The empty default lets it be called without a null check.
	/// </summary>
	public Action<int, GameObject[]> DrawPanelsOneAt = delegate(int a, GameObject[] b) {};

	void Start() {}

	public void MakeMe() {
		if (direction == 0) {
			direction = 1;
		}
		scrollPanelRect = scrollPanel.GetComponent<RectTransform>();
		if (scrollBgPanel != null) {
			scrollBgPanelRect = scrollBgPanel.GetComponent<RectTransform>();
		}
		panelMainHeight = GlobalGameHelper._uiHeight - panelTopSpace;
		panelMainHeight2 = panelMainHeight / 2;
		if (dddMask != null) {
			dddMask.GetComponent<Image>().color = bgColor;
		}
		// Page count, rounded up: itemTotal 10, start 1 and 4 per page give ceil(10 / 4) = 3.
		areaTotal = Mathf.CeilToInt((float)(itemTotal + 1 - panelBtnStartId) / areaItemTotal);
		if (areaTotal < 1) {
			areaTotal = 1;
		}

		if (direction < 0) {
			// The downward layout lets the offset range from -100 to -areaMinHeight. For example,
			// panelMainHeight 1100, pages of 1000 and 3 pages give areaMinHeight -2000, so offsets
			// go up to 2000; the cap keeps that limit at least 100.
			areaMaxHeight = panelMainHeight - areaPanelHeight;
			areaMinHeight = panelMainHeight - areaTotal * areaPanelHeight - 100;
			if (areaMinHeight > -100) {
				areaMinHeight = -100;
			}
			panelMovedPosY = areaMaxHeight;
		}
		else {
			areaMinHeight = Mathf.Min(panelMainHeight - areaPanelHeight, 300);
			if (areaMinHeight < 100) {
				areaMinHeight = 100;
			}
			areaMaxHeight = areaMinHeight + (areaTotal - 1) * areaPanelHeight + 100;
			panelMovedPosY = areaMinHeight;
		}

		// Page and slot of the current item: item 6 with start 1 and 4 per page is page 1, slot 1.
		int areaNowId = Mathf.FloorToInt((float)(itemNowId - panelBtnStartId) / areaItemTotal);
		if (areaNowId < 0) {
			areaNowId = 0;
		}
		float nowItemId = (itemNowId - panelBtnStartId) % areaItemTotal;
		panelMovedPosY = areaNowId * areaPanelHeight * -direction;
		if (direction < 0) {
			if (panelMovedPosY > -areaMinHeight) {
				if(areaTotal > 1 && -areaMinHeight >= 0) {
					panelMovedPosY = -areaMinHeight;
				}
			}
		}
		else {
			// Items in the first third of a page (slots 0 and 1 of 4, since 1 < 1.33) raise the
			// upward layout by 30% of a page before it is clamped.
			if (nowItemId < (areaItemTotal/3f)) {
				panelMovedPosY += areaPanelHeight * 0.3f;
			}
			// These are the same bounds DrawPanelMove enforces, so the start position is one that
			// dragging can reach.
			if (panelMovedPosY < -areaMaxHeight) {
				panelMovedPosY = -areaMaxHeight;
			}
			if (panelMovedPosY > areaMinHeight) {
				panelMovedPosY = areaMinHeight;
			}
		}


		Vector3 tPos = scrollPanelRect.anchoredPosition;
		tPos.y = panelMovedPosY;
		scrollPanelRect.anchoredPosition = tPos;
		if (scrollBgPanel != null) {
			scrollBgPanelRect.anchoredPosition = tPos;
		}

		DrawPanelsAt(areaNowId);
	}

	public float mouseMoveSpeed = 50;
	public float mouseMoveEndSpeed = 10;
	public float mouseMoveEndSpeedFps = 15;
	private float mouseMoveSpeedDirection = 1;
	[HideInInspector]
	public float mouseMoveSpeedNow;
	void Update() {
		if (updateStatus) {
			if ((Input.GetMouseButton(0) && Input.touchCount <= 0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Moved)) {
				float tMoveSpeed = Input.GetAxis("Mouse Y");
				if (Mathf.Abs(tMoveSpeed) > 0.05f) {
					mouseMoveSpeedNow = mouseMoveEndSpeed;
					mouseMoveSpeedDirection = tMoveSpeed > 0 ? 1 : -1;
				}
				DrawPanelMove(tMoveSpeed * mouseMoveSpeed);
			}
			else if (mouseMoveSpeedNow > 0) {
				// Inertia moves mouseMoveSpeedNow units per frame, not scaled by frame time, while
				// the speed drops by mouseMoveEndSpeedFps per second. At the defaults, 10 falling
				// at 15 per second lasts about two thirds of a second.
				mouseMoveSpeedNow -= Time.deltaTime * mouseMoveEndSpeedFps;
				DrawPanelMove(mouseMoveSpeedNow * mouseMoveSpeedDirection);
			}
		}
	}
	/// <summary>
	/// When DrawPanelMoveCustom is set, it takes the raw delta and replaces all built-in clamping,
	/// positioning and page drawing.
	/// </summary>
	public void DrawPanelMove(float mPosY) {
		if (DrawPanelMoveCustom != null) {
			DrawPanelMoveCustom(mPosY);
			return;
		}

		if (direction < 0) {
			if (panelMovedPosY + mPosY < -100) {
				mPosY = -100 - panelMovedPosY;
				mouseMoveSpeedNow = 0;
			}
			else if (panelMovedPosY + mPosY > -areaMinHeight) {
				mPosY = -areaMinHeight - panelMovedPosY;
				mouseMoveSpeedNow = 0;
			}
		}
		else {
			if (panelMovedPosY + mPosY > areaMinHeight) {
				mPosY = areaMinHeight - panelMovedPosY;
				mouseMoveSpeedNow = 0;
			}
			else if (panelMovedPosY + mPosY < -areaMaxHeight) {
				mPosY = -areaMaxHeight - panelMovedPosY;
				mouseMoveSpeedNow = 0;
			}
		}
		panelMovedPosY += mPosY;
		Vector3 tPos = scrollPanelRect.anchoredPosition;
		tPos.y = panelMovedPosY;
		scrollPanelRect.anchoredPosition = tPos;
		if (scrollBgPanel != null) {
			scrollBgPanelRect.anchoredPosition = tPos;
		}

		// In the downward layout with pages of 1000, offset 1500 makes page floor(1500 / 1000) = 1
		// the centre of the window.
		DrawPanelsAt(Mathf.FloorToInt(panelMovedPosY * -direction / areaPanelHeight));
	}

	/// <summary>
	/// Destroys all pages and their background copies. Coroutines still building a page stop after
	/// their next wait, because the page is no longer listed.
	/// </summary>
	public void DrawPanelClear() {
		for (int i = 0; i < listPanels.Count; i++) {
			if (scrollBgPanel != null) {
				// A page started this frame has no background copy yet.
				Transform tBgPanel = scrollBgPanel.transform.Find(listPanels[i].name);
				if (tBgPanel) {
					Destroy(tBgPanel.gameObject);
				}
			}
			Destroy(listPanels[i]);
		}
		listPanels.Clear();
	}

	void DrawPanelsAt(int mId) {
		// Keeps pages mId ± areaCheckDrawTotal, drops indices outside 0..areaTotal-1 and packs the
		// rest to the front: mId 1, reach 2 and 3 pages give 0, 1, 2.
		int drawTotal = areaCheckDrawTotal * 2 + 1;
		int[] needDrawIds = new int[drawTotal];
		int[] needDrawStates = new int[drawTotal];
		int drawCounter = 0;
		for (int i = 0; i < drawTotal; i++) {
			needDrawIds[drawCounter] = mId - areaCheckDrawTotal + i;
			if (needDrawIds[drawCounter] < 0 || needDrawIds[drawCounter] >= areaTotal) {
				continue;
			}
			needDrawStates[drawCounter] = 0;
			drawCounter++;
		}
		drawTotal = drawCounter;

		// 检查是否需要移除
		List<GameObject> tCopyList = GlobalHelper.GameObjectListCopyOf(listPanels);
		for (int i = 0; i < tCopyList.Count; i++) {
			String tPanelName = tCopyList[i].name;
			bool needRemove = false;
			for (int t = 0; t < drawTotal; t++) {
				if (tPanelName == needDrawIds[t].ToString()) {
					needRemove = true;
					needDrawStates[t] = 1;
					break;
				}
			}
			if (!needRemove) {
				if (scrollBgPanel != null) {
					Transform tRemovePanel = scrollBgPanel.transform.Find(tPanelName);
					if (tRemovePanel) {
						Destroy(tRemovePanel.gameObject);
					}
				}
				Destroy(tCopyList[i]);
				listPanels.Remove(tCopyList[i]);
			}
		}
		tCopyList.Clear();

		// 绘制新的内容
		for (int i = 0; i < drawTotal; i++) {
			if (needDrawIds[i] < 0 || needDrawIds[i] >= areaTotal) {
				continue;
			}
			if (needDrawStates[i] == 0) {
				StartCoroutine(DrawOnePanel(needDrawIds[i]));
			}
		}
	}

	IEnumerator DrawOnePanel(int mId) {
		// 设置绘制坐标
		Vector3 mPos;
		// Downward pages step down from areaMaxHeight and upward pages step up from areaMinHeight.
		// SetParent without keeping world position leaves this as the local position.
		mPos.x = 512f;
		mPos.z = 0f;
		if (direction < 0) {
			mPos.y = areaMaxHeight - mId * areaPanelHeight;
		}
		else {
			mPos.y = areaMinHeight + mId * areaPanelHeight;
		}


		// 添加物体到面板内
		int mPanelTotal = 1;
		GameObject[] mPanelParents = new GameObject[2] { scrollPanel, scrollBgPanel };
		if (scrollBgPanel != null) {
			mPanelTotal = 2;
		}
		GameObject[] mPanels = new GameObject[2];
		for (int i = 0; i < mPanelTotal; i++) {
			GameObject mPanel = Instantiate(areaPanelPrefab, mPos, Quaternion.identity);
			mPanel.transform.SetParent(mPanelParents[i].transform, false);
			mPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(GlobalGameHelper._uiWidth, areaPanelHeight);
			mPanel.name = mId.ToString();
			if (i == 0) {
				// Listing the foreground copy at once lets a DrawPanelsAt later in the same frame
				// see the page as present, so it is not started twice.
				listPanels.Add(mPanel);
			}
			mPanels[i] = mPanel;
			yield return null;
			if (mPanel) {
				Transform mLoadingMask = mPanel.transform.Find("Loading");
				if (mLoadingMask != null) {
					Destroy(mLoadingMask.gameObject, panelLoadingTime);
				}
			}
			// A page removed or cleared during the wait is not built further.
			if (!listPanels.Contains(mPanels[0])) {
				yield break;
			}
		}
		if (mPanels[0]) {
			DrawPanelsOneAt(mId, mPanels);
		}
		yield return null;
	}
}
