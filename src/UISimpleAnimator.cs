using UnityEngine;

/// <summary>
/// SimpleAnimator for UI objects: Play returns the clip's Coroutine, or null for an unknown key.
/// </summary>
public class UISimpleAnimator : SimpleAnimator {

	public RectTransform rectTransform { get { return (RectTransform)transform; } }

	public Coroutine Play(string key){
		return PlayAnimation (key) ? lastAnimation : null;
	}
}
