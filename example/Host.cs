using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The engine's part: loads scene 0 through the engine stand-in, steps frames at 1/60 s and carries
/// out typed commands, one a line: click NAME, press, release, key escape, wait SECONDS, look,
/// send OBJECT METHOD ARG, quit.
/// </summary>
public class Host {

	public bool quit;

	public Host(){
		EngineLoop.Reset ();
		UnityEngine.Random.InitState (1);
		Application.quitting += () => quit = true;
		SceneManager.scenesInBuild = new Action[] { MainScene.Build };
		SceneManager.LoadScene (0);
		EngineLoop.Step ();
	}

	public static void Main(){
		var host = new Host ();
		string line;
		while (!host.quit && (line = Console.ReadLine ()) != null) {
			host.Run (line);
		}
	}

	public void Run(string line){
		var words = line.Trim ().Split (' ', 2);
		var argument = words.Length > 1 ? words [1] : string.Empty;
		switch (words [0]) {
		case "click":
			var button = Object.FindObjectsOfType<Button> ().FirstOrDefault (b => b.name == argument && Visible (b.transform));
			if (button == null) {
				Console.WriteLine ("No button " + argument);
				return;
			}
			try { button.onClick.Invoke (); } catch (Exception e) { Debug.LogException (e); }
			break;
		case "press":
		case "release":
			Input.SetMouse (words [0] == "press", new Vector2 (Screen.width / 2, Screen.height * 0.2f));
			break;
		case "key":
			Input.PressKey ((KeyCode)Enum.Parse (typeof(KeyCode), argument, true));
			break;
		case "wait":
			Wait (float.Parse (argument, CultureInfo.InvariantCulture));
			return;
		case "look":
			Console.WriteLine (Look ());
			return;
		case "send":
			var parts = argument.Split (' ', 3);
			GameObject.Find (parts [0])?.SendMessage (parts [1], parts.Length > 2 ? parts [2] : null);
			break;
		case "quit":
			quit = true;
			return;
		case "":
			return;
		default:
			Console.WriteLine ("Unknown command: " + line);
			return;
		}
		EngineLoop.Step ();
	}

	public void Wait(float seconds){
		for (int frame = 0; frame < Mathf.RoundToInt (seconds * 60); frame++) {
			EngineLoop.Step ();
		}
	}

	/// <summary>
	/// Active and not scaled to nothing, itself or any parent.
	/// </summary>
	public static bool Visible(Transform t){
		for (var p = t; p != null; p = p.parent) {
			if (p.localScale.x == 0) {
				return false;
			}
		}
		return t.gameObject.activeInHierarchy;
	}

	public static string Look(){
		var screens = Object.FindObjectsOfType<UIPanelController> ().Select (p => p.name);
		var texts = Object.FindObjectsOfType<Text> ().Where (t => t.text != string.Empty && Visible (t.transform)).Select (t => t.name + " \"" + t.text + "\"");
		var buttons = Object.FindObjectsOfType<Button> ().Where (b => Visible (b.transform)).Select (b => b.name);
		var lines = Object.FindObjectsOfType<LineRenderer> ().Where (l => l.positionCount > 1).Select (l => l.name + " " + Length (l).ToString ("F1", CultureInfo.InvariantCulture));
		var audio = FMODUnity.RuntimeManager.parameters.Select (p => p.Key + "=" + p.Value.ToString (CultureInfo.InvariantCulture));
		float state;
		FMODUnity.RuntimeManager.parameters.TryGetValue ("State", out state);
		return "Screens: " + string.Join (", ", screens)
			+ "\nTexts: " + string.Join (", ", texts)
			+ "\nButtons: " + string.Join (", ", buttons)
			+ "\nLines: " + string.Join (", ", lines)
			+ "\nMusic: " + (GameController.MusicState)(int)state + " (" + string.Join (", ", audio) + ")";
	}

	static float Length(LineRenderer line){
		float length = 0;
		for (int i = 1; i < line.positionCount; i++) {
			length += Vector3.Distance (line.GetPosition (i), line.GetPosition (i - 1));
		}
		return length;
	}
}
