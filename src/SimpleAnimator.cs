/*
 * Plays clips looked up by key by sampling them onto this GameObject in a coroutine, forward or
 * reversed.
 */
using System.Collections.Generic;

using FullInspector;

using UnityEngine;
using DG.Tweening;
using System.Collections;


public class SimpleAnimator : BaseBehavior{

	[SerializeField]
	Dictionary<string, AnimationClip> animDictionary;

	protected Coroutine lastAnimation;



	public bool PlayAnimation(string key, bool playbackMode = true){
		AnimationClip _clip;
		// An unknown key starts nothing and returns false. Earlier coroutines keep running, and
		// only the newest handle is kept.
		if (animDictionary.TryGetValue (key, out _clip)) {
			lastAnimation = StartCoroutine (PlaySimpleAnimation (_clip, playbackMode));
			return true;
		}
		return false;
	}

	IEnumerator PlaySimpleAnimation(AnimationClip clip, bool playbackMode){
		float progress = 0;
		while (clip.length > progress) {
			progress += Time.deltaTime;
			float pos = playbackMode ? progress : clip.length - progress;
			clip.SampleAnimation (gameObject, pos);
			yield return null;
		}
		// The final sample snaps to the exact end because progress overshoots. For example, with a
		// length of 1 and progress of 1.02, a reversed last loop samples at -0.02.
		float clipPos = playbackMode ? clip.length : 0;
		clip.SampleAnimation (gameObject, clipPos);
	}
}
