/*
 * Checks the first menu on start, then the UI switching machinery on a small scene built in code.
 * RecordingPanel logs each open and close hook into one shared list. BuildScreens loads a
 * one-scene build with screens *A (holding *A1) and *B and a single clip that records each sampled
 * time. It then switches to the starting screen and clears both records, so each test sees only
 * its own switch. The last tests cover button skin colour, ScrollTexture and the simple animator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class RecordingPanel : UIPanelController {
	/// <summary>
	/// Static, so it is shared by every panel and every test; BuildScreens clears it after setup.
	/// </summary>
	public static readonly List<string> calls = new List<string> ();
	public override void OnBeforeOpenUI(){ calls.Add ("before open " + name); }
	public override void OnAfterOpenUI(){ calls.Add ("after open " + name); }
	public override void OnBeforeCloseUI(){ calls.Add ("before close " + name); }
	public override void OnAfterCloseUI(){ calls.Add ("after close " + name); }
}

public class StartTests : GameTest {

	[Fact]
	public void StartShowsTheMenuWithFreshThenKeptData(){
		Start ();
		Run ("look");
		Assert.Contains ("Play Games: sign-in succeeded", Log);
		Assert.Contains ("Screens: *Menu\n", Log);
		Assert.Contains ("CurrencyText \"0\", TopScoreText \"0\"", Log);
		Assert.Contains ("OnOpenRemoveAdsPanelButton", Log);
		Assert.Contains ("Music: MENU (", Log);
		Assert.Equal (0, FMODUnity.RuntimeManager.parameters ["State"]);

		GameDataManager.AddCurrency (42);
		GameDataManager.SetTopScore (7);
		Start ();
		Run ("wait 0.5");
		Assert.Equal ("42", Text ("CurrencyText"));
		Assert.Equal ("7", Text ("TopScoreText"));
	}

	/// <summary>
	/// Times at which clip "ab" was sampled: rising values mean it played forward, falling values
	/// mean it played reversed.
	/// </summary>
	static readonly List<float> samples = new List<float> ();

	static GameObject Screen(string name, Transform parent){
		var screen = new GameObject (name, typeof(RectTransform), typeof(RecordingPanel));
		screen.transform.parent = parent;
		return screen;
	}

	/// <summary>
	/// Screens *A (with *A1 inside) and *B, and one clip, "ab".
	/// </summary>
	static void BuildScreens(string first){
		// The build becomes one scene whose loader makes the canvas, UIManager and screens.
		// LoadScene(0) runs it, and a step lets the objects start before the panel controllers are
		// set up.
		SceneManager.scenesInBuild = new Action[] { () => {
				var canvas = new GameObject ("Canvas", typeof(RectTransform), typeof(Canvas));
				canvas.AddComponent<UIManager> ().animationLibrary = new[] {
					new AnimationClip { name = "ab", length = 0.25f, curves = (go, time) => samples.Add (time) }
				};
				Screen ("*A1", Screen ("*A", canvas.transform).transform);
				Screen ("*B", canvas.transform);
			} };
		SceneManager.LoadScene (0);
		EngineLoop.Step ();
		UIManager.instance.InitAllUIPanelController ();
		UIManager.SwitchUITo (first);
		EngineLoop.Step ();
		RecordingPanel.calls.Clear ();
		samples.Clear ();
	}

	static void Frames(int count){
		for (int i = 0; i < count; i++) {
			EngineLoop.Step ();
		}
	}

	[Fact]
	public void SwitchPlaysTheClipForwardAndCallsAfterItEnds(){
		BuildScreens ("A");
		UIManager.SwitchUITo ("B");
		// The before-hooks run at once and both screens exist mid-transition. After the 0.25 s
		// clip, the after-hooks follow, close then open, and *A is gone.
		Assert.Equal (new[] { "before close *A", "before open *B" }, RecordingPanel.calls);
		Assert.True (GameObject.Find ("*A") != null && GameObject.Find ("*B") != null);
		Frames (30);
		Assert.Equal (new[] { "before close *A", "before open *B", "after close *A", "after open *B" }, RecordingPanel.calls);
		Assert.True (samples.Count > 10 && samples.First () < samples.Last ());
		Assert.Null (GameObject.Find ("*A"));
		Assert.NotNull (GameObject.Find ("*B"));
	}

	[Fact]
	public void SwitchReversesTheClipFallsBackToTheParentAndLogsAnUnknownScreen(){
		BuildScreens ("B");
		UIManager.SwitchUITo ("A");
		Frames (30);
		// Going from B back to A plays the same clip reversed. *A1 has no clip of its own, so
		// switching from it uses the parent *A's forward clip.
		Assert.True (samples.First () > samples.Last ());

		BuildScreens ("A1");
		UIManager.SwitchUITo ("B");
		Frames (30);
		Assert.True (samples.Count > 10 && samples.First () < samples.Last ());
		Assert.Contains ("after open *B", RecordingPanel.calls);

		UIManager.SwitchUITo ("nowhere");
		Assert.Contains ("No Such UI Transform In Key: *nowhere", Log);
	}

	[Fact]
	public void SkinColourReachesEveryButtonViewEvenHidden(){
		Start ();
		var color = new Color (0.1f, 0.2f, 0.3f);
		UIManager.ApplySkinButtonColor (color);
		Assert.Equal (color, GameObject.Find ("OnPlayButton").GetComponent<Image> ().color);
		// The colour also reaches buttons on screens not showing, such as OnGiveUpButton.
		Assert.All (UIManager.allButtons, b => Assert.Equal (color, b.GetComponent<Image> ().color));
		Assert.Contains (UIManager.allButtons, b => b.name == "OnGiveUpButton");
	}

	[Fact]
	public void ScrollTextureMovesTheOffsetAndWrapsIt(){
		Start ();
		var forward = new GameObject ("Forward", typeof(LineRenderer), typeof(ScrollTexture));
		var backward = new GameObject ("Backward", typeof(LineRenderer), typeof(ScrollTexture));
		typeof(ScrollTexture).GetField ("scrollSpeed", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
			.SetValue (backward.GetComponent<ScrollTexture> (), new Vector2 (0, -1));
		// After 75 frames, the default speed has moved x to 0.25 and the reversed speed has moved
		// y to -0.25 (to 2 decimals).
		Frames (75);
		Assert.Equal (0.25f, forward.GetComponent<LineRenderer> ().material.GetTextureOffset ("_MainTex").x, 2);
		Assert.Equal (-0.25f, backward.GetComponent<LineRenderer> ().material.GetTextureOffset ("_MainTex").y, 2);
	}

	[Fact]
	public void SimpleAnimatorPlaysAClipByKeyToItsEndPose(){
		Start ();
		var star = GameObject.Find ("OnPlayButton").AddComponent<UISimpleAnimator> ();
		// The clip sets scale to time/0.25, from 0 to 1. An unknown key returns false or null.
		// PlayAnimation with false leaves scale at 0, while Play runs through mid values to the
		// end pose 1.
		var clip = new AnimationClip { length = 0.25f, curves = (go, time) => go.transform.localScale = Vector3.one * (time / 0.25f) };
		typeof(SimpleAnimator).GetField ("animDictionary", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
			.SetValue (star, new Dictionary<string, AnimationClip> { { "Show", clip } });
		Assert.False (star.PlayAnimation ("Unknown"));
		Assert.Null (star.Play ("Unknown"));
		Assert.True (star.PlayAnimation ("Show", false));
		Frames (30);
		Assert.Equal (0, star.transform.localScale.x);
		Assert.NotNull (star.Play ("Show"));
		Frames (5);
		Assert.InRange (star.transform.localScale.x, 0.1f, 0.9f);
		Frames (25);
		Assert.Equal (1, star.transform.localScale.x);
	}
}
