using UnityEngine;

/// <summary>
/// A part of a screen that hears its UIPanelController's open and close.
/// </summary>
public class UIPanelContent : MonoBehaviour {

	public virtual void OnBeforeOpenUI(){
	}
	public virtual void OnAfterOpenUI(){
	}
	public virtual void OnBeforeCloseUI(){
	}
	public virtual void OnAfterCloseUI(){
	}
}
