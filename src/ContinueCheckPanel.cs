using System.Collections;
using UnityEngine;

/// <summary>
/// The revive offer. Continue leaves GamePlayManager's revive state as it is, so the rewarded ad
/// follows; Give up or the end of the countdown sets it to GiveUp.
/// </summary>
public class ContinueCheckPanel : MonoBehaviour {

	[SerializeField]
	GamePlayManager gamePlayManager;
	[SerializeField]
	GameObject panel;
	[SerializeField]
	UIJuicyText countDownText;
	[SerializeField]
	float countDownDuration = 5;

	bool isAnswered;

	public Coroutine OpenContinueCheckPanel(){
		return StartCoroutine (CheckContinue ());
	}

	IEnumerator CheckContinue(){
		GameController.instance.SetMusicState (GameController.MusicState.GAMEOVER_COUNT_DOWN);
		isAnswered = false;
		panel.SetActive (true);
		for (float left = countDownDuration; left > 0 && !isAnswered; left -= Time.deltaTime) {
			countDownText.SetTextInstant (Mathf.CeilToInt (left).ToString ());
			yield return null;
		}
		if (!isAnswered) {
			gamePlayManager.SetReviveState (GamePlayManager.ReviveState.GiveUp);
		}
		panel.SetActive (false);
	}

	public void OnContinueButton(){
		isAnswered = true;
	}

	public void OnGiveUpButton(){
		gamePlayManager.SetReviveState (GamePlayManager.ReviveState.GiveUp);
		isAnswered = true;
	}
}
