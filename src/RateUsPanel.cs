using UnityEngine;

/// <summary>
/// The rate-us prompt. After it shows, gamesBetweenPrompts games must be counted off (SubstractCD)
/// before it can show again.
/// </summary>
public class RateUsPanel : MonoBehaviour {

	const int gamesBetweenPrompts = 3;
	static int coolDown = 0;

	[SerializeField]
	string storeURL;

	public static void SubstractCD(){
		if (coolDown > 0) {
			coolDown--;
		}
	}

	public void OpenPanel(){
		if (coolDown > 0) {
			return;
		}
		coolDown = gamesBetweenPrompts;
		gameObject.SetActive (true);
	}

	public void OnRateButton(){
		Application.OpenURL (storeURL);
		OnCloseButton ();
	}

	public void OnCloseButton(){
		gameObject.SetActive (false);
	}
}
