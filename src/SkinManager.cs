using System;
using UnityEngine;

/// <summary>
/// Holds the skins; the current one is the skin of GameDataManager.GetLastSkinID.
/// </summary>
public class SkinManager : MonoBehaviour {

	[Serializable]
	public class Skin {
		public Color comboColor;
		public Color exactlyColor;
		public Color perfectColor;
		public Color goodColor;
		public Color okColor;
	}

	[SerializeField]
	Skin[] skins;

	static SkinManager instance;

	public static Skin CurrentSkin { get { return instance.skins [GameDataManager.GetLastSkinID ()]; } }

	public void Init(){
		instance = this;
	}
}
