// Stand-ins for the device services: native alert, share sheet, ad network, store. No dependency on the engine.
using System;
using System.Collections.Generic;

namespace Device {

	// native alert: prints what it shows
	public static class NativeDialog {

		public static void Show(string mTitle, string mMsg, string mButton) {
			Console.WriteLine ("[alert] " + mTitle + ": " + mMsg + " [" + mButton + "]");
		}
	}

	// share sheet: prints what it shares
	public static class NativeShare {

		public static void Share(string mText, string mSubject, string mUrl, string mImage) {
			Console.WriteLine ("[share] " + mText + " | " + mSubject + " | " + mUrl + " | " + mImage);
		}
	}

	// ad network: banner state, interstitials shown, a rewarded video that plays to its end
	public static class Ads {

		public static bool bannerShown = false;
		public static int interstitialsShown = 0;
		public static bool VideoReady = true;

		public static void ShowBanner() {
			bannerShown = true;
		}

		public static void HideBanner() {
			bannerShown = false;
		}

		public static void ShowInterstitial() {
			interstitialsShown++;
		}

		// the video plays to its end at once
		public static void ShowRewardedVideo(Action<bool> mDone) {
			mDone (true);
		}
	}

	// store: nothing is paid unless a test adds it to purchased
	public static class Store {

		public static string marketName = "Game Store";
		public static HashSet<string> purchased = new HashSet<string>();

		public static bool IsPurchased(string mProductId) {
			return purchased.Contains (mProductId);
		}
	}
}
