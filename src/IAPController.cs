using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// In-app purchases through the store. A purchase of "remove_ads", or its restore, makes the
/// player VIP.
/// </summary>
public class IAPController : IStoreListener {

	public const string removeAdsID = "remove_ads";

	public static IAPController Instance { get; private set; }

	IStoreController storeController;

	public static void InitializePurchasing(){
		if (Instance != null) {
			return;
		}
		Instance = new IAPController ();
		UnityPurchasing.Initialize (Instance, removeAdsID);
	}

	public void OnInitialized(IStoreController controller){
		storeController = controller;
	}

	public void BuyProductID(string productID){
		storeController.InitiatePurchase (productID);
	}

	public void RestorePurchases(){
		storeController.RestoreTransactions ();
	}

	public void ProcessPurchase(string productID){
		if (productID == removeAdsID) {
			GameDataManager.isVIP = true;
		}
	}

	public void OnPurchaseFailed(string productID, string reason){
		Debug.Log ("Purchase of " + productID + " failed: " + reason);
	}
}
