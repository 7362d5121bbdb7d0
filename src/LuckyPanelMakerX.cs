/*
 * Scrolls a row of pages horizontally, one page width apart, creating, matching by name and
 * destroying pages around the current one as the content moves. MakeMe must run first to compute
 * the page count, bounds and starting page. Update turns drags and release inertia into clamped
 * moves. When the inertia ends, DrawPanelMoveEnd can snap the content to the nearest page and
 * reports it through MoveEndCallBack. DrawPanelsAt records the current page in areaNowId, which
 * the snap and the callback read.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


// 公用类

public class LuckyPanelMakerX : MonoBehaviour {
	public GameObject mainPanel;
	public GameObject scrollPanel;
	private RectTransform scrollPanelRect;
	public GameObject scrollBgPanel;
	private RectTransform scrollBgPanelRect;
	public GameObject dddMask;
	public GameObject areaPanelPrefab;

	public List<GameObject> listPanels = new List<GameObject>();

	public int direction = -1;
	public int panelBtnStartId;
	public float panelLoadingTime;
	public int itemTotal;
	public int itemNowId;
	/// <summary>
	/// Current page index, last written by DrawPanelsAt: the floored page during moves and the
	/// rounded page after a snap.
	/// </summary>
	public int areaNowId;
	public int areaTotal;
	public float areaPanelWidth = 1000;
	public float areaMaxWidth;
	public float areaMinWidth;
	public int areaItemTotal = 4;
	public int areaCheckDrawTotal = 2;
	public float areaPanelHeight = 1024;
	private float panelMovedPosX;
	private float panelMainWidth;
	private float panelMainWidth2;
	public Color bgColor;
	public bool updateStatus;
	public Action<float> DrawPanelMoveCustom;
	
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
		panelMainWidth = GlobalGameHelper._uiWidth;
		panelMainWidth2 = panelMainWidth / 2;
		if (dddMask != null) {
			dddMask.GetComponent<Image>().color = bgColor;
		}
		areaTotal = Mathf.CeilToInt((float)(itemTotal + 1 - panelBtnStartId) / areaItemTotal);
		if (areaTotal < 1) {
			areaTotal = 1;
		}

		if (direction < 0) {
			// Negative direction allows offsets from 0 to (areaTotal - 1) widths, and positive
			// allows the same range negated; 3 pages of 1000 give 0..2000.
			areaMaxWidth = (areaTotal - 1) * areaPanelWidth;
			areaMinWidth = 0;
			panelMovedPosX = areaMaxWidth;
		}
		else {
			areaMaxWidth = 0;
			areaMinWidth = -(areaTotal - 1) * areaPanelWidth;
			panelMovedPosX = areaMinWidth;
		}

		areaNowId = Mathf.FloorToInt((float)(itemNowId - panelBtnStartId) / areaItemTotal);
		if (areaNowId < 0) {
			areaNowId = 0;
		}
		float nowItemId = (itemNowId - panelBtnStartId) % areaItemTotal;
		// Page n is laid at n × width × direction, so this offset brings page areaNowId to x 0.
		panelMovedPosX = -areaNowId * areaPanelWidth * direction;
		DrawPanelSetPos();

		DrawPanelsAt(areaNowId);
	}

	/// <summary>
	/// When true, the end of a glide snaps the content to the nearest whole page.
	/// </summary>
	public bool endCheckPagePos = true;
	public float mouseMoveSpeed = 50;
	public float mouseMoveEndSpeed = 1;
	public float mouseMoveEndSpeedFps = 4;
	private float mouseMoveSpeedDirection = 1;
	[HideInInspector]
	public float mouseMoveSpeedNow;
	public Action<int, int> MoveEndCallBack = delegate(int a, int b) {};
	void Update() {
		if (updateStatus) {
			// Speed from before this frame, used to catch the frame where inertia reaches zero,
			// whether by decay or by hitting a bound in DrawPanelMove.
			float tLastSpeed = mouseMoveSpeedNow;
			if ((Input.GetMouseButton(0) && Input.touchCount <= 0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Moved)) {
				float tMoveSpeed = Input.GetAxis("Mouse X");
				if (Mathf.Abs(tMoveSpeed) > 0.05f) {
					mouseMoveSpeedNow = mouseMoveEndSpeed;
					mouseMoveSpeedDirection = tMoveSpeed > 0 ? 1 : -1;
				}
				DrawPanelMove(tMoveSpeed * mouseMoveSpeed);
			}
			else if (mouseMoveSpeedNow > 0) {
				mouseMoveSpeedNow -= Time.deltaTime * mouseMoveEndSpeedFps;
				DrawPanelMove(mouseMoveSpeedNow * mouseMoveSpeedDirection);
			}
			if (tLastSpeed > 0 && mouseMoveSpeedNow <= 0) {
				DrawPanelMoveEnd();
			}
		}
	}

	private void DrawPanelMoveEnd() {
		if (endCheckPagePos) {
			// Snap example: direction -1 and width 1000 with offset 1600 rounds 1.6 to page 2,
			// redraws around it and sets the offset to exactly 2000.
			DrawPanelsAt(Mathf.RoundToInt(panelMovedPosX * -direction / areaPanelWidth));
			panelMovedPosX = -areaNowId * areaPanelWidth * direction;
			DrawPanelSetPos();
		}
		// Called even without snapping; in that case areaNowId is the floored page from the last
		// move.
		MoveEndCallBack(areaNowId, areaTotal);
	}

	private void DrawPanelSetPos() {
		Vector3 tPos = scrollPanelRect.anchoredPosition;
		tPos.x = panelMovedPosX;
		scrollPanelRect.anchoredPosition = tPos;
		if (scrollBgPanel != null) {
			scrollBgPanelRect.anchoredPosition = tPos;
		}
	}

	private void DrawPanelMove(float mPosX) {
		if (DrawPanelMoveCustom != null) {
			DrawPanelMoveCustom(mPosX);
			return;
		}

		float tPosX = panelMovedPosX + mPosX;
		// Reaching or passing a bound clamps the offset and zeroes the speed. If the speed was
		// above zero, that also triggers the move-end step in Update.
		if (tPosX <= areaMinWidth) {
			tPosX = areaMinWidth;
			mouseMoveSpeedNow = 0;
		}
		else if (tPosX >= areaMaxWidth) {
			tPosX = areaMaxWidth;
			mouseMoveSpeedNow = 0;
		}
		panelMovedPosX = tPosX;
		DrawPanelSetPos();

		DrawPanelsAt(Mathf.FloorToInt(panelMovedPosX * -direction / areaPanelWidth));
	}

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
		// Stored for DrawPanelMoveEnd and MoveEndCallBack. The window is mId ± areaCheckDrawTotal,
		// clipped to 0..areaTotal-1.
		areaNowId = mId;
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
		// Iterates a copy because listPanels shrinks inside the loop. needRemove is true for pages
		// inside the window; those are kept and marked as drawn.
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
		Vector3 mPos = Vector3.zero;
		// Page n sits n widths from the origin on the side set by direction, at y 0.
		mPos.x = mId * areaPanelWidth * direction;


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
			mPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(areaPanelWidth, areaPanelHeight);
			mPanel.name = mId.ToString();
			if (i == 0) {
				// Listing the foreground copy at once stops a DrawPanelsAt later in the same frame
				// from starting this page again.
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
			// Gets the page index and both copies (the second is null without a background), once
			// the foreground copy has stayed listed through every wait.
			DrawPanelsOneAt(mId, mPanels);
		}
		yield return null;
	}
}
