using UnityEngine;

public class SoundManager : MonoBehaviour {

	public static SoundManager instance;

	// 0 on
	public int soundStatus = 0;
	// 0 none, 1 start music throughout, 2 game music while playing
	public int soundMusicType = 1;

	public AudioClip beginMusic, gameMusic;
	public AudioClip tapAudio, scoreAudio, gameOverSuccess, gameOver;

	private AudioSource musicSource, soundSource;

	void Awake () {
		instance = this;
		musicSource = gameObject.AddComponent<AudioSource> ();
		soundSource = gameObject.AddComponent<AudioSource> ();
	}

	public bool IsMusicOn() {
		return musicSource.isPlaying;
	}

	public void PlayMusic(AudioClip mClip, bool mIsLoop) {
		musicSource.clip = mClip;
		musicSource.loop = mIsLoop;
		musicSource.Play ();
	}

	public void Stop() {
		musicSource.Stop ();
	}

	public void PauseMusic() {
		musicSource.Pause ();
	}

	public void ResumeMusic() {
		musicSource.UnPause ();
	}

	// mIsBreakOther: stops the sound still playing first
	public void PlaySound(AudioClip mClip, bool mIsBreakOther = false, bool mIsOneShot = true) {

		if (soundStatus != 0) {
			return;
		}
		if (mIsBreakOther) {
			soundSource.Stop ();
		}
		if (mIsOneShot) {
			soundSource.PlayOneShot (mClip);
		} else {
			soundSource.clip = mClip;
			soundSource.Play ();
		}
	}
}
