using UnityEngine;

public static class GlobalMarketHelper {

	// 0 score, 1 level, 2 total levels
	private static string[] boardIds = new string[] { "BestScore", "BestLevel", "TotalLevel" };

	public static void SubmitScore(int mBoard, int mScore) {
		Social.ReportScore (mScore, boardIds [mBoard], (bool mSuccess) => {
			Debug.Log ("SubmitScore " + boardIds [mBoard] + " " + mScore.ToString () + " " + mSuccess.ToString ());
		});
	}
}
