/*
 * Screen switcher for one canvas. Children whose names contain '*' are screens, nested ones
 * included, and Awake registers them by lower-cased name. A switch runs as a coroutine that looks
 * for an animation clip named after the old and new screens and activates both screen chains. It
 * samples the clip over time, forward or reversed, then leaves only the target and its ancestors
 * active. Every panel controller hears each close and open before and after the animation, and
 * each one picks out its own key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UIManager:MonoBehaviour {
	private Canvas _canvasRoot;
	public static UIManager _instance;
	public AnimationClip[] animationLibrary;
	/// <summary>
	/// Keys are lower-cased names that keep their '*'; Add throws if two screens share a
	/// lower-cased name.
	/// </summary>
	private Dictionary<string, Transform> uiDictionary = new Dictionary<string, Transform>();
	/// <summary>
	/// Empty until the first switch, so that switch finds no from screen and skips the clip search.
	/// </summary>
	private string lastUI = string.Empty;

	private Canvas canvasRoot {
		get {
			if (_canvasRoot == null) {
				_canvasRoot = GetComponent<Canvas> ();
			}
			return _canvasRoot;
		}
	}

	public static UIManager instance {
		get {
			if (_instance == null) {
				throw new System.NullReferenceException ("No UIManager In Scene, or not declare yet");
			}
			return _instance;
		}
	}

	public UIPanelController[] allUIPanelControllers{ get; private set; }
	public static UIButtonView[] allButtons{ get ; private set;}
	public static void ApplySkinButtonColor(Color c){
		foreach (var button in allButtons) {
			button.ApplyColor (c);
		}
	}

	void Awake(){
		PelteVex.CM_LocalNotificationController.smallIcon = "ic_stat_closeline_default";
		_instance = this;
		// Includes inactive children, so hidden panels still receive lifecycle calls.
		allUIPanelControllers = GetComponentsInChildren<UIPanelController> (true);
		RegistUIDictionary ();
		RegistAllButtonEffectedBySkin ();
	}

	private void RegistAllButtonEffectedBySkin(){
		allButtons = GetComponentsInChildren<UIButtonView> (true);
	}

	void RegistUIDictionary(){
		RegistAllChild (canvasRoot.transform);
	}

	/// <summary>
	/// Recurses only through starred children, so a screen under an unstarred container is never
	/// registered.
	/// </summary>
	void RegistAllChild(Transform parent){
		
		foreach(Transform child in parent) {
			
			if (child.name.Contains ("*")) {
				uiDictionary.Add (child.name.ToLower (), child);				
				RegistAllChild (child);
			}
		}
	}


	/// <summary>
	/// Strips the stars, then looks for a clip named from+to, played forward, or else to+from,
	/// played backward. For '*menu' to '*credits' it matches 'menucredits' forward or 'creditsmenu'
	/// reversed; the forward clip wins if both exist.
	/// </summary>
	bool TryGetAnimationClipByName(string from, string to, out AnimationClip result, out bool playback){
		
		from = from.Replace ("*", string.Empty);
		to = to.Replace ("*", string.Empty);
		playback = true;
		result = null;
		AnimationClip playbackClip = null;
		AnimationClip reversePlaybackClip = null;
		foreach (AnimationClip clip in animationLibrary) {
			if (clip.name == from+to) {
				playbackClip = clip;
			}
			if (clip.name == to + from) {
				reversePlaybackClip = clip;
			}
		}
		if (playbackClip != null) {
			result = playbackClip;
			playback = true;
		} else if (reversePlaybackClip != null) {
			result = reversePlaybackClip;
			playback = false;
		}
		return result != null;
	}

	/// <summary>
	/// Accepts a key with or without the star and in any case; an unknown key is logged and null is
	/// returned.
	/// </summary>
	Transform GetUITransformByKey(string key){
		if (!key.Contains ("*")) {
			key = "*" + key;
		}
		key = key.ToLower ();
		Transform result = null;
		if (!uiDictionary.TryGetValue (key, out result)) {
			Debug.Log ("No Such UI Transform In Key: " + key);
		}
		return result;
	}

	void SwitchUI(string UIName){
		StartCoroutine (UITransition (UIName));
	}

	IEnumerator UITransition(string UIName){
		UIName = UIName.ToLower ();
		if (!UIName.Contains ("*")) {
			UIName = "*" + UIName;
		}
		string from = lastUI;
		string to = UIName;
		// lastUI is set before the animation, so a switch started during a running transition
		// takes this target as its from screen.
		lastUI = UIName;

	

		to = to.ToLower ();

		var fromUI = GetUITransformByKey (from);
		var toUI = GetUITransformByKey (to);
		var actualFromUI = fromUI;

		AnimationClip clip = null;
		bool playbackMode = true;
		if (fromUI != null) {
			// Climbs from the old screen through its parents until a clip matches; if none does,
			// clip stays null and nothing is activated here.
			do {
				string clipFrom = actualFromUI.name.ToLower();
				if (!TryGetAnimationClipByName (clipFrom, to, out clip, out playbackMode)) {
					actualFromUI = actualFromUI.parent;
				} else {
					OpenRelativeUI (fromUI, toUI);
					break;
				}


			} while (actualFromUI.parent != null);
		} else {
			OpenRelativeUI (null, toUI);
		}


		// Before-hooks run before any animation frame; after-hooks run only once the final active
		// state is set.
		GameController.ReRenderCanvas ();
		CallAllUIPanelController (from, UIPanelController.State.Close, UIPanelController.Phase.BeforeAnimation);
		CallAllUIPanelController (to, UIPanelController.State.Open, UIPanelController.Phase.BeforeAnimation);
		if (clip != null) {
			yield return StartCoroutine (UIAnimation (clip, playbackMode));
		}
		if (clip == null) {
			// With no clip, the target is snapped to local origin with full alpha.
			ResetUI (toUI);
		}
		OpenRelativeParentUI (toUI);
		CloseNotRelativePeerUI (toUI);
		CallAllUIPanelController (from, UIPanelController.State.Close, UIPanelController.Phase.AfterAnimation);
		CallAllUIPanelController (to, UIPanelController.State.Open, UIPanelController.Phase.AfterAnimation);
	}

	void ResetUI(Transform targetUI){
		var cover = targetUI.GetComponent<RectTransform> ();
		cover.localPosition = Vector2.zero;
		var canvasGroup = targetUI.GetComponent<CanvasGroup> ();
		if (canvasGroup != null) {
			canvasGroup.alpha = 1;
		}
	}

	/// <summary>
	/// Advances by frame time and samples the clip on the canvas root, reversed when playbackMode
	/// is false; the last sample can overshoot, e.g. a 0.5 s clip may end at 0.52, or at -0.02 when
	/// reversed.
	/// </summary>
	IEnumerator UIAnimation(AnimationClip clip, bool playbackMode){
		float progress = 0;
		while (clip.length > progress) {
			progress += Time.deltaTime;
			float param = playbackMode ? progress : clip.length - progress;
			clip.SampleAnimation(canvasRoot.gameObject, param);
			yield return null;
		}
	}

	public static void SwitchUITo(string UIName){
		instance.SwitchUI (UIName);
	}

	/// <summary>
	/// Both screens and their ancestors stay active while the transition plays; the old one is
	/// hidden afterwards by CloseNotRelativePeerUI.
	/// </summary>
	void OpenRelativeUI(Transform from, Transform to){
		ClearAllUI ();
		OpenRelativeParentUI (from);
		OpenRelativeParentUI (to);

	}

	void ClearAllUI(){
		SetActiveStateAll (canvasRoot.transform, false, false);
	}

	void OpenRelativeParentUI(Transform activeUI){
		if (activeUI == null) {
			return;
		}
		activeUI.gameObject.SetActive (true);
		if (activeUI.parent != null) {
			OpenRelativeParentUI (activeUI.parent);
		}
	}

	/// <summary>
	/// Hides the target's starred siblings and, inside the target, turns off its starred
	/// descendants so that nested screens start hidden, while the target stays active.
	/// </summary>
	void CloseNotRelativePeerUI(Transform activeUI){
		Transform parent = activeUI.parent;
		if (parent == null) {
			return;
		}
		foreach (Transform child in parent) {
			if (child.name.Contains ("*")) {
				bool includeActive = child == activeUI;
				if (includeActive) {
					SetActiveStateAll(child, false, false);
				} else {
					child.gameObject.SetActive (false);
				}
			}
		}
	}

	/// <summary>
	/// Recursive; with includeAll false it visits only starred children and does not descend below
	/// unstarred ones.
	/// </summary>
	static void SetActiveStateAll(Transform group, bool isActive, bool includeAll){
		foreach (Transform child in group) {
			if (includeAll || child.name.Contains ("*")) {
				child.gameObject.SetActive (isActive);
				SetActiveStateAll (child, isActive, includeAll);
			}
		}
	}

	void CallAllUIPanelController(string key, UIPanelController.State state, UIPanelController.Phase phase){
		foreach (var uiPanelController in allUIPanelControllers) {
			uiPanelController.ReceiveCall (key, state, phase);
		}
	}

	/// <summary>
	/// Fills every controller's contents; until this runs, a hook reaching its own key would
	/// iterate a null array.
	/// </summary>
	public void InitAllUIPanelController(){
		foreach (var uiPanelController in allUIPanelControllers) {
			uiPanelController.BeforeInit ();
		}
	}
}
