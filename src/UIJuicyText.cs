using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A Text with small animations: a pop when the text is set, and a count up to a number. Each
/// animation's Coroutine ends when the animation does.
/// </summary>
public class UIJuicyText : MonoBehaviour {

	[SerializeField]
	float popDuration = 0.2f;
	[SerializeField]
	float popScale = 1.3f;

	public Text textComponent { get { return GetComponent<Text> (); } }

	public RectTransform rectTransform { get { return (RectTransform)transform; } }

	public void SetTextInstant(string text){
		textComponent.text = text;
	}

	public void ClearTextInstant(){
		SetTextInstant (string.Empty);
	}

	public void SetTextColor(Color color){
		textComponent.color = color;
	}

	public Coroutine SetTextAnimation(string text){
		SetTextInstant (text);
		return PlayAnimation ();
	}

	public Coroutine PlayAnimation(){
		return StartCoroutine (Pop ());
	}

	/// <summary>
	/// Counts from the number shown up to target over duration seconds.
	/// </summary>
	public Coroutine SetNumberAnimation(int target, float duration){
		return StartCoroutine (CountUp (target, duration));
	}

	IEnumerator Pop(){
		for (float time = 0; time < popDuration; time += Time.deltaTime) {
			transform.localScale = Vector3.one * (popScale + (1 - popScale) * time / popDuration);
			yield return null;
		}
		transform.localScale = Vector3.one;
	}

	IEnumerator CountUp(int target, float duration){
		int from;
		int.TryParse (textComponent.text, out from);
		for (float time = 0; time < duration; time += Time.deltaTime) {
			SetTextInstant (Mathf.RoundToInt (from + (target - from) * time / duration).ToString ());
			yield return null;
		}
		SetTextInstant (target.ToString ());
	}
}
