/*
 * Credits screen: Escape or the menu button switches back to the menu screen, opening it sets
 * credits music, and two handlers open a link or a mail address.
 */
using UnityEngine;

public class CreditsPanel : UIPanelController {



	void Update(){
		if (Input.GetKeyDown (KeyCode.Escape)) {
			OnMenuButton ();
		}
	}

	public void OnMenuButton(){
		UIManager.SwitchUITo ("menu");
	}

	public override void OnBeforeOpenUI(){
		GameController.instance.SetMusicState (GameController.MusicState.CREDITS);
	}

	public void OnURL(string url){
		Application.OpenURL (url);
	}

	public void OnEmail(string email){
		Application.OpenURL ("mailto:" + email);
	}
}
