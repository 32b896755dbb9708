using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button that takes the skin's colour.
/// </summary>
public class UIButtonView : MonoBehaviour {

	public void ApplyColor(Color color){
		GetComponent<Image> ().color = color;
	}
}
