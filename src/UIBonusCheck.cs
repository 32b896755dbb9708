using UnityEngine;

/// <summary>
/// The bonus check dialog; while it shows, Back on the game over screen is ignored.
/// </summary>
public class UIBonusCheck : MonoBehaviour {

	public static bool isShowing;
}
