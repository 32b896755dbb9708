/*
 * Base for screen controllers. UIManager forwards every switch to every controller, and each one
 * reacts only when the key equals its own lower-cased object name. It then calls its parameterless
 * hook and passes the call on to its UIPanelContent children. The keyed overloads run on every
 * switch, whatever the key.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIPanelController : MonoBehaviour {

	/// <summary>
	/// Compared with the manager's lower-cased, starred keys, so a controller responds only if its
	/// object name is its screen's starred name.
	/// </summary>
	string triggerUIKey{ get { return name.ToLower (); } }

	public UIPanelContent[] contents{ get; private set;}

	public void ReceiveCall(string uiKey, State state, Phase phase){
		if (phase == Phase.BeforeAnimation) {
			if (state == State.Open) {
				OnBeforeOpenUIRaw (uiKey);
			}
			if (state == State.Close) {
				OnBeforeCloseUIRaw (uiKey);
			}
		}

		if (phase == Phase.AfterAnimation) {
			if (state == State.Open) {
				OnAfterOpenUIRaw (uiKey);
			}
			if (state == State.Close) {
				OnAfterCloseUIRaw (uiKey);
			}
		}

	}

	public void OnBeforeOpenUIRaw(string uiKey){
		OnBeforeOpenUI (uiKey);
		if (uiKey == triggerUIKey) {
			OnBeforeOpenUI ();
			foreach (var content in contents) {
				content.OnBeforeOpenUI ();
			}
		}
	}

	public void OnAfterOpenUIRaw(string uiKey){
		OnAfterOpenUI (uiKey);
		if (uiKey == triggerUIKey) {
			OnAfterOpenUI ();
			foreach (var content in contents) {
				content.OnAfterOpenUI ();
			}
		}
	}

	public void BeforeInit(){
		var contentList = new List<UIPanelContent> ();
		contentList.AddRange (GetRelativeContent (transform));
		contents = contentList.ToArray ();
		Init ();
	}

	/// <summary>
	/// Collects content depth first from unstarred descendants and stops at starred children, so
	/// content inside a nested screen is left out.
	/// </summary>
	UIPanelContent[] GetRelativeContent(Transform parent){
		var result = new List<UIPanelContent> ();
		foreach (Transform child in parent) {
			if (!child.name.Contains ("*")) {
				var content = child.GetComponent<UIPanelContent> ();
				if (content != null) {
					result.Add (content);
				}
			
				result.AddRange (GetRelativeContent (child));
			}
		}
		return result.ToArray ();
	}

	public virtual void Init(){
		
	}

	public virtual void OnBeforeOpenUI(string uiKey){
	}
	public virtual void OnAfterOpenUI(string uiKey){
	}

	public virtual void OnBeforeOpenUI(){
	}
	public virtual void OnAfterOpenUI(){
	}

	public void OnBeforeCloseUIRaw(string uiKey){
		OnBeforeCloseUI (uiKey);
		// Close hooks run in the reverse order of open hooks: contents first, then the controller.
		if (uiKey == triggerUIKey) {
			foreach (var content in contents) {
				content.OnBeforeCloseUI ();
			}
			OnBeforeCloseUI ();
		}
	}

	public void OnAfterCloseUIRaw(string uiKey){
		OnAfterCloseUI (uiKey);
		if (uiKey == triggerUIKey) {
			foreach (var content in contents) {
				content.OnAfterCloseUI ();
			}
			OnAfterCloseUI ();
		}
	}

	public virtual void OnBeforeCloseUI(string uiKey){
	}
	public virtual void OnAfterCloseUI(string uiKey){
	}
	public virtual void OnBeforeCloseUI(){
	}
	public virtual void OnAfterCloseUI(){
	}
	public enum Phase{
		BeforeAnimation,
		AfterAnimation
	}
	public enum State{
		Open,
		Close
	}

}
