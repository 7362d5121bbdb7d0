using System;
using UnityEngine;

public class ScoreManager : MonoBehaviour {

	public static ScoreManager instance;
	public static Action<int> ScoreUpdated;

	public int Score = 0;
	public int Lives = 1;
	// the bests as they were when the game began
	public int OldHighScore = 0;
	public int OldTodayHighScore = 0;

	void Awake () {
		instance = this;
		Reset ();
	}

	private string TodayString() {
		return DateTime.Now.ToString ("yyyyMMdd");
	}

	private int GetTodayHighScore() {
		if (PlayerPrefs.GetString ("TodayHighScoreDate") != TodayString ()) {
			return 0;
		}
		return PlayerPrefs.GetInt ("TodayHighScore");
	}

	public void Reset() {
		Score = 0;
		Lives = 1;
		OldHighScore = PlayerPrefs.GetInt ("HighScore");
		OldTodayHighScore = GetTodayHighScore ();
	}

	public void AddScore(int mAddScore) {

		Score += mAddScore;

		bool mIsChanged = false;
		if (Score > PlayerPrefs.GetInt ("HighScore")) {
			PlayerPrefs.SetInt ("HighScore", Score);
			mIsChanged = true;
		}
		if (Score > GetTodayHighScore ()) {
			PlayerPrefs.SetString ("TodayHighScoreDate", TodayString ());
			PlayerPrefs.SetInt ("TodayHighScore", Score);
			mIsChanged = true;
		}
		if (mIsChanged) {
			PlayerPrefs.Save ();
		}

		if (ScoreUpdated != null) {
			ScoreUpdated (Score);
		}
	}
}
