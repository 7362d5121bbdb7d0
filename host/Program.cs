// The start that does Unity's part: reads the options, loads the scenes and runs frames in real time,
// executing the commands typed on standard input between frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program {
	public static int Main(string[] args) {
		// Defaults used when a flag is not given.
		string data = "./save", server = "localhost", ip = "127.0.0.1";
		for (int i = 0; i < args.Length; i++) {
			// value is null when a flag is the last argument, which sends it to the usage error
			// below.
			string value = i + 1 < args.Length ? args[i + 1] : null;
			if (args[i] == "--data" && value != null) {
				data = value;
				i++;
			} else if (args[i] == "--server" && value != null) {
				server = value;
				i++;
			} else if (args[i] == "--ip" && value != null) {
				ip = value;
				i++;
			} else {
				// Any unknown argument, or a flag with no value after it, ends the run with exit
				// code 2 before anything loads.
				Console.Error.WriteLine("usage: Host [--data DIR] [--server HOST] [--ip ADDR]");
				return 2;
			}
		}
		// Settings must be applied before the scene is built: BuildMainScene copies
		// Settings.serverHost into LuckyP2PNet.
		Settings.Apply(data, server, ip);
		Scenes.Register();
		EngineHost.LoadScene("MainScene");

		var input = new ConcurrentQueue<string>();
		// Console reads block, so a separate thread feeds lines into a concurrent queue while the
		// main thread keeps running frames. End of input only ends this thread; it does not quit.
		var reader = new Thread(() => {
			string line;
			while ((line = Console.In.ReadLine()) != null) {
				input.Enqueue(line);
			}
		});
		// As a background thread it cannot keep the process alive after Main returns while it is
		// still blocked in ReadLine.
		reader.IsBackground = true;
		reader.Start();
		Console.CancelKeyPress += (s, e) => {
			// Ctrl+C is cancelled and turned into a queued "quit", so shutdown passes through
			// Commands.Run and EngineHost.Quit.
			e.Cancel = true;
			input.Enqueue("quit");
		};

		// About 60 frames a second; each frame gets the real time since the last one.
		var clock = Stopwatch.StartNew();
		double last = 0;
		while (!Commands.quit) {
			string line;
			// Lines are moved to Commands' own queue on the main thread, so Commands only ever
			// sees them between frames.
			while (input.TryDequeue(out line)) {
				Commands.Enqueue(line);
			}
			double now = clock.Elapsed.TotalSeconds;
			// The frame time is capped at 0.1 s; e.g. a 0.5 s stall is stepped as a single 0.1 s
			// frame.
			Commands.Step((float)Math.Min(now - last, 0.1));
			last = now;
			// What is left of the 1/60 s budget after this frame's work; e.g. a frame that took 5
			// ms sleeps about 11.7 ms.
			double spare = 1.0 / 60 - (clock.Elapsed.TotalSeconds - now);
			if (spare > 0) {
				Thread.Sleep(TimeSpan.FromSeconds(spare));
			}
		}
		return 0;
	}
}

/// <summary>
/// The typed commands. Run executes one line now; Enqueue + Step run queued lines between frames,
/// holding them while a `wait` or `drag` lasts (counted in frame time, so a test can step frames).
/// </summary>
public static class Commands {
	/// <summary>
	/// Every reply and error message goes here, so it can be swapped for another writer.
	/// </summary>
	public static TextWriter output = Console.Out;
	public static bool quit;
	/// <summary>
	/// Sum of the deltaTime values passed to Step, not wall time; wait and drag deadlines are
	/// measured against it.
	/// </summary>
	public static float clock;
	/// <summary>
	/// dragUntil is -1 while no drag is held.
	/// </summary>
	static float waitUntil, dragUntil = -1;
	static readonly Queue<string> pending = new Queue<string>();

	public static void Enqueue(string line) { pending.Enqueue(line); }

	/// <summary>
	/// True while a wait is running or the mouse is held by a drag; no queued line runs then.
	/// </summary>
	public static bool Busy { get { return clock < waitUntil || dragUntil >= 0; } }

	// One frame of deltaTime seconds, then the queued lines that are due.
	public static void Step(float deltaTime) {
		// After quit no more frames run and queued lines stay unexecuted.
		if (quit) {
			return;
		}
		EngineHost.Frame(deltaTime);
		clock += deltaTime;
		// When the drag's time is over, the mouse is released at (0,0) and later lines can run
		// again.
		if (dragUntil >= 0 && clock >= dragUntil) {
			EngineHost.SetMouse(false, 0, 0);
			dragUntil = -1;
		}
		// Lines run until one starts a wait or a drag or quits. For example, with "wait 1" then
		// "show" queued, show runs on the first Step where clock has passed the deadline.
		while (!quit && !Busy && pending.Count > 0) {
			Run(pending.Dequeue());
		}
	}

	public static void Run(string line) {
		line = line.Trim();
		// Blank lines and lines starting with # are skipped.
		if (line.Length == 0 || line.StartsWith("#")) {
			return;
		}
		// Only the first space splits, so rest keeps its own spaces.
		string[] words = line.Split(new[] { ' ' }, 2);
		string rest = words.Length > 1 ? words[1] : string.Empty;
		// Bad numbers, missing arguments or unknown key names throw here; the exception is printed
		// and the loop goes on.
		try {
			switch (words[0]) {
			case "click":
				Click(rest.Trim());
				break;
			case "type": {
				// type NAME TEXT: the name ends at the first space, and the text may contain
				// spaces or be empty.
				string[] parts = rest.Split(new[] { ' ' }, 2);
				Type(parts[0], parts.Length > 1 ? parts[1] : string.Empty);
				break;
			}
			case "drag": {
				// drag X Y SECONDS: presses the mouse at X,Y and holds it until clock passes the
				// duration.
				string[] parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				EngineHost.SetMouse(true, Number(parts[0]), Number(parts[1]));
				dragUntil = clock + Number(parts[2]);
				break;
			}
			case "key":
				// The key name is matched to KeyCode ignoring case.
				EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest.Trim(), true));
				break;
			case "wait":
				// wait SECONDS sets a deadline relative to the frame clock.
				waitUntil = clock + Number(rest);
				break;
			case "show":
				Show();
				break;
			case "quit":
				EngineHost.Quit();
				quit = true;
				break;
			default:
				output.WriteLine("unknown command: " + line);
				break;
			}
		} catch (Exception e) {
			output.WriteLine("error in `" + line + "`: " + e);
		}
	}

	static float Number(string s) {
		// Invariant culture, so "0.5" parses with a dot on any locale.
		return float.Parse(s.Trim(), CultureInfo.InvariantCulture);
	}

	// On screen: active in the hierarchy and no zero scale (x or y) on the way to the root.
	static bool OnScreen(GameObject go) {
		if (!go.activeInHierarchy) {
			return false;
		}
		// Walks from the object up through every parent; a zero x or y scale anywhere hides it,
		// which is how the LevelScene prefabs hide children such as "Locked".
		for (Transform t = go.transform; t != null; t = t.parent) {
			if (t.localScale.x == 0 || t.localScale.y == 0) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Matches a visible button by object name or by the text of its first child Text. Among
	/// several matches the first is kept unless a later one is enabled while the kept one is not;
	/// e.g. a disabled and an enabled "Play" give the enabled one.
	/// </summary>
	static void Click(string target) {
		Button found = null;
		foreach (GameObject go in EngineHost.SceneObjects()) {
			var b = go.GetComponent<Button>();
			if (b == null || !OnScreen(go)) {
				continue;
			}
			var label = go.GetComponentInChildren<Text>();
			if (go.name == target || (label != null && label.text == target)) {
				if (found == null || (!found.enabled && b.enabled)) {
					found = b;
				}
			}
		}
		if (found == null) {
			output.WriteLine("no button on screen: " + target);
		} else if (!found.enabled) {
			output.WriteLine("button is disabled: " + found.gameObject.name);
		} else {
			found.Click();
		}
	}

	/// <summary>
	/// Finds the first InputField with that object name, sets its text and fires onEndEdit as if
	/// the user had finished typing.
	/// </summary>
	static void Type(string name, string text) {
		foreach (GameObject go in EngineHost.SceneObjects()) {
			var field = go.GetComponent<InputField>();
			if (field != null && go.name == name) {
				field.text = text;
				field.onEndEdit.Invoke(text);
				return;
			}
		}
		output.WriteLine("no input field: " + name);
	}

	/// <summary>
	/// Prints the active scene, then for each visible object its enabled Text (newlines shown as
	/// \n, so each stays on one line) and enabled InputField in brackets, then the names of all
	/// enabled buttons on one line.
	/// </summary>
	public static void Show() {
		var sb = new StringBuilder();
		sb.AppendLine("scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		var buttons = new List<string>();
		foreach (GameObject go in EngineHost.SceneObjects()) {
			if (!OnScreen(go)) {
				continue;
			}
			var text = go.GetComponent<Text>();
			if (text != null && text.enabled) {
				sb.AppendLine(go.name + ": " + text.text.Replace("\n", "\\n"));
			}
			var field = go.GetComponent<InputField>();
			if (field != null && field.enabled) {
				sb.AppendLine(go.name + ": [" + field.text + "]");
			}
			var button = go.GetComponent<Button>();
			if (button != null && button.enabled) {
				buttons.Add(go.name);
			}
		}
		sb.AppendLine("buttons: " + string.Join(" ", buttons));
		output.Write(sb.ToString());
		// Flushed so a reader on the other end of the pipe sees the whole block at once.
		output.Flush();
	}
}
