/*
 * Language screen: a handler sets the localization language, and Escape returns to the menu
 * screen.
 */
using UnityEngine;
using I2.Loc;

public class LanguageUIPanel : UIPanelController {
	public void SetLanguage(string language){
		LocalizationManager.CurrentLanguage = language;
	}

	void Update(){
		if (Input.GetKeyDown (KeyCode.Escape)) {
			UIManager.SwitchUITo ("menu");
		}
	}
}
