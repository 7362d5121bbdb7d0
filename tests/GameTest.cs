/*
 * Each test starts from a reset engine host, with the game's static state set back and console
 * output captured in one writer. Show clears that writer before the screen dump, and Dispose
 * restores the console and deletes the test's data folder.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays the host's own scenes on the engine stand-in, with a fresh data folder, stepping
/// frames itself (1/60 s unless told otherwise).
/// </summary>
public abstract class GameTest : IDisposable {
	/// <summary>
	/// A fresh folder for each test, so saved preferences never carry over; Dispose deletes it with
	/// its contents.
	/// </summary>
	protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	protected readonly StringWriter output = new StringWriter();
	readonly TextWriter console = Console.Out;

	protected GameTest() {
		EngineHost.Reset();
		Console.SetOut(output);
		Commands.output = output;
		Settings.Apply(dataDir, "127.0.0.1", "127.0.0.1");
		Scenes.Register();
		// These statics outlive a test in the same process, so each is set back to its starting
		// value here.
		MainController.coinTimer = 0;
		PlayerP2PNet.gameStatus = 0;
		GlobalHelper.playTimesNow = -1;
		GlobalGameHelper.btnClicked = 0;
		Device.Ads.VideoReady = true;
		new Honeti.I18N()._gameLang = "en";
	}

	public virtual void Dispose() {
		EngineHost.Reset();
		Console.SetOut(console);
		Directory.Delete(dataDir, true);
	}

	protected void Load(string scene) {
		EngineHost.LoadScene(scene);
		Frames(3);
	}

	protected void Frames(int count, float deltaTime = 1 / 60f) {
		for (int i = 0; i < count; i++) {
			EngineHost.Frame(deltaTime);
		}
		// Checked once after all the frames, so an error in any of them fails the test.
		Assert.Empty(EngineHost.errors);
	}

	protected void Seconds(float seconds) {
		// Frames of 0.05 s, 20 a second: 7 seconds gives 140 frames.
		Frames((int)Math.Ceiling(seconds * 20), 0.05f);
	}

	protected void Run(string command) {
		Commands.Run(command);
		Frames(2);
	}

	protected string Show() {
		// Earlier output is dropped, so searches of output after this see only what came since.
		output.GetStringBuilder().Clear();
		Commands.Show();
		return output.ToString();
	}
}
