using UnityEngine;

public class SkinViewerPanel : UIPanelController {

	public static int LastAvailableSkinID { get { return GameDataManager.GetLastSkinID (); } }

	public override void OnBeforeOpenUI(){
		GameController.instance.SetMusicState (GameController.MusicState.SKIN_VIEWER);
	}

	void Update(){
		if (Input.GetKeyDown (KeyCode.Escape)) {
			UIManager.SwitchUITo ("menu");
		}
	}
}
