/*
 * Static helpers shared by both scenes. Coins, play counts and per-world level progress live in
 * PlayerPrefs. It also gives random draws: plain, seeded from an xxHash32 of a string, or distinct
 * values shuffled from a range. Other helpers return MD5 hex, Unix time and timestamped
 * screenshots. The rest forward to Device dialogs, sharing, store and ads. Every setter saves
 * PlayerPrefs at once, except LevelDataSet when mIsSave is false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using K4os.Hash.xxHash;
using UnityEngine;

// 公用方法

public static class GlobalHelper {

	public static List<GameObject> keepObjectList = new List<GameObject>();

	// -1 none, else the super-size of the capture wanted at the end of this frame
	public static int screenShotNeeded = -1;

	// plays counted in PlayerPrefs, and plays of this run (-1 none yet)
	public static int playTimes = 0;
	public static int playTimesNow = -1;

	public static IEnumerator ScreenShot() {

		// The wanted super-size is read and the flag reset before waiting, so a request made
		// during the wait starts a later capture instead of being lost.
		int mSuperSize = screenShotNeeded;
		screenShotNeeded = -1;

		yield return new WaitForEndOfFrame ();

		// The name carries the local time down to milliseconds, so captures in different
		// milliseconds get separate files.
		string mPath = Application.persistentDataPath + "/ScreenShot_" + DateTime.Now.ToString ("yyyyMMddHHmmssfff") + ".png";
		ScreenCapture.CaptureScreenshot (mPath, mSuperSize);
	}

	public static void AddCoins(int mAddTotal) {

		PlayerPrefs.SetInt ("Coins", GetCoins () + mAddTotal);
		PlayerPrefs.Save ();
	}

	public static int GetCoins() {
		return PlayerPrefs.GetInt ("Coins");
	}

	public static void AddPlayTimes() {

		// The stored count is reread and then raised by one, so playTimes always mirrors
		// PlayerPrefs after the call.
		playTimes = GetPlayTimes () + 1;
		PlayerPrefs.SetInt ("PlayTimes", playTimes);
		PlayerPrefs.Save ();

		// playTimesNow is -1 until the first play of the run, so the first call sets it to 1 and
		// later calls count up.
		if (playTimesNow < 0) {
			playTimesNow = 1;
		} else {
			playTimesNow++;
		}
	}

	public static int GetPlayTimes() {
		playTimes = PlayerPrefs.GetInt ("PlayTimes");
		return playTimes;
	}

	// {level, levelMax, levelMaxPlayTimes} of a world
	public static int[] LevelDataRead(int mWorld) {

		int[] mData = new int[3];
		mData [0] = PlayerPrefs.GetInt ("Level_" + mWorld.ToString ());
		mData [1] = PlayerPrefs.GetInt ("LevelMax_" + mWorld.ToString ());
		mData [2] = PlayerPrefs.GetInt ("LevelMaxPlayTimes_" + mWorld.ToString ());
		return mData;
	}

	public static void LevelDataSet(int mWorld, int mLevel, int mLevelMax, int mPlayTimes, bool mIsSave) {

		PlayerPrefs.SetInt ("Level_" + mWorld.ToString (), mLevel);
		PlayerPrefs.SetInt ("LevelMax_" + mWorld.ToString (), mLevelMax);
		PlayerPrefs.SetInt ("LevelMaxPlayTimes_" + mWorld.ToString (), mPlayTimes);
		if (mIsSave) {
			PlayerPrefs.Save ();
		}
	}

	// a random int from mMin to mMax, not mNow
	public static int RandomGetDifferentInt(int mNow, int mMax, int mMin) {

		// Random.Range with ints excludes mMax, so mMax is returned only in place of a draw that
		// equals mNow. For example, with mMin 0, mMax 5 and mNow 2, the draw is 0 to 4, and a 2
		// becomes 5.
		int mRand = UnityEngine.Random.Range (mMin, mMax);
		if (mRand == mNow) {
			mRand = mMax;
		}
		return mRand;
	}

	// mCount different ints from mMin to mMax, shuffled
	public static int[] RandomGetArray(int mMin, int mMax, int mCount) {
		return RandomGetArrayFrom (mMin, mMax, mCount, null);
	}

	// same as RandomGetArray, the same for the same seed
	public static int[] RandomGetArrayBySeed(int mMin, int mMax, int mCount, string mSeed) {
		return RandomGetArrayFrom (mMin, mMax, mCount, new System.Random (RandomXXHashGetCodeInt (mSeed)));
	}

	private static int[] RandomGetArrayFrom(int mMin, int mMax, int mCount, System.Random mRandom) {

		// mAll holds every value from mMin to mMax inclusive; e.g. 1..5 gives {1,2,3,4,5}.
		int[] mAll = new int[mMax - mMin + 1];
		for (int i = 0; i < mAll.Length; i++) {
			mAll [i] = mMin + i;
		}

		int[] mArray = new int[mCount];
		// Partial Fisher–Yates: step i swaps a random element from i onward into slot i and
		// records it, so the picks never repeat. mCount must not exceed mMax - mMin + 1; otherwise
		// j reaches the array length and indexing throws.
		for (int i = 0; i < mCount; i++) {
			int j = mRandom == null ? UnityEngine.Random.Range (i, mAll.Length) : mRandom.Next (i, mAll.Length);
			int mTmp = mAll [j];
			mAll [j] = mAll [i];
			mAll [i] = mTmp;
			mArray [i] = mTmp;
		}
		return mArray;
	}

	public static uint RandomXXHashGetCode(string mStr) {

		byte[] mBytes = Encoding.UTF8.GetBytes (mStr);
		return XXH32.DigestOf (mBytes, 0, mBytes.Length);
	}

	public static int RandomXXHashGetCodeInt(string mStr) {
		// Clearing the top bit keeps the seed non-negative for System.Random; e.g. a hash of
		// 0x80000005 gives 5.
		return (int)(RandomXXHashGetCode (mStr) & 0x7FFFFFFF);
	}

	public static string MD5GetString(string mStr) {

		byte[] mHash;
		using (MD5 mMd5 = MD5.Create ()) {
			mHash = mMd5.ComputeHash (Encoding.UTF8.GetBytes (mStr));
		}
		StringBuilder mBuilder = new StringBuilder ();
		for (int i = 0; i < mHash.Length; i++) {
			// Each byte becomes two lower-case hex digits, giving 32 characters for MD5's 16
			// bytes.
			mBuilder.Append (mHash [i].ToString ("x2"));
		}
		return mBuilder.ToString ();
	}

	public static int GetTimeStamp() {
		// Whole seconds since the Unix epoch in UTC, narrowed to int.
		return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds ();
	}

	public static List<GameObject> GameObjectListCopyOf(List<GameObject> mList) {
		return new List<GameObject> (mList);
	}

	public static void PopMsg(string mMsg) {
		PopMsgWithTitle (mMsg, string.Empty, "OK");
	}

	public static void PopMsgWithTitle(string mMsg, string mTitle, string mButton) {
		Device.NativeDialog.Show (mTitle, mMsg, mButton);
	}

	public static void Share(string mText, string mSubject, string mUrl, string mImage) {
		Device.NativeShare.Share (mText, mSubject, mUrl, mImage);
	}

	// 1 when the remove-ads product is paid
	public static int AdIsDisable() {
		return Device.Store.IsPurchased ("RemoveAds") ? 1 : 0;
	}

	public static bool AdVideoReady() {
		return Device.Ads.VideoReady;
	}

	public static void AdShowPage() {
		Device.Ads.ShowInterstitial ();
	}

	public static void AdShowBanner() {
		Device.Ads.ShowBanner ();
	}

	public static void AdHideBanner() {
		Device.Ads.HideBanner ();
	}

	public static void AdHideBannerTry() {
		// Hides the banner only when Device reports it shown, unlike AdHideBanner.
		if (Device.Ads.bannerShown) {
			Device.Ads.HideBanner ();
		}
	}
}
