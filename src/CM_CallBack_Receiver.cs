/*
 * Receives the results of a permission request as string callbacks and stores the outcome as an
 * int in persistent game data under one fixed key, so the static PhotoPermissionState outlasts the
 * session. Deny and never-ask both close the loading block, and only deny shows a toast.
 */
using System;

using UnityEngine;

using PelteVex;

public class CM_CallBack_Receiver : MonoBehaviour {

	/** Enum **/
	public enum PermissionCheckState{
		/// <summary>
		/// Values are persisted by their int value, so reordering them changes the meaning of saved
		/// data.
		/// </summary>
		None,
		Allow,
		Deny,
		Never
	};

	/** Var **/
	const string PP_PermissionCheckState = "PermissionCheckState";

	/** Func **/

	public void OnAllow( string permission ) {
		PhotoPermissionState = PermissionCheckState.Allow;
	}

	public void OnDeny( string permission ) {
		UILoadingBlock.CloseLoadingBlock();
		PhotoPermissionState = PermissionCheckState.Deny;
		CM_APIController.ShowToastMessage("Please accept the permission to use the sharing feature.");
	}

	public void OnDenyAndNeverAskAgain( string permission ) {
		UILoadingBlock.CloseLoadingBlock();
		PhotoPermissionState = PermissionCheckState.Never;
	}

	/** Property **/
	public static PermissionCheckState PhotoPermissionState{
		// A missing key reads as 0, which is None.
		get{ return (PermissionCheckState)GameDataBridge.GetInt(PP_PermissionCheckState, 0); }
		set{ GameDataBridge.SetInt(PP_PermissionCheckState, (int)value); }
	}

}
