// Stand-in for the store behind Unity IAP (UnityEngine.Purchasing), a billing service: it answers
// unpaid, so nothing is bought and nothing restored. Only a test's own call to
// AnswerPaidForTesting makes it answer paid; a paid purchase goes into the transaction log, which
// Restore hands back and ClearTransactionLog empties.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller);
		void ProcessPurchase(string productId);
		void OnPurchaseFailed(string productId, string reason);
	}

	public interface IStoreController
	{
		void InitiatePurchase(string productId);
		void RestoreTransactions();
	}

	public class UnityPurchasing : IStoreController
	{
		static bool answersPaid;
		static readonly List<string> transactionLog = new List<string>();
		readonly IStoreListener listener;

		UnityPurchasing(IStoreListener listener)
		{
			this.listener = listener;
		}

		public static void Initialize(IStoreListener listener, params string[] products)
		{
			listener.OnInitialized(new UnityPurchasing(listener));
		}

		public static void AnswerPaidForTesting(bool paid) { answersPaid = paid; }

		public static void ClearTransactionLog() { transactionLog.Clear(); }

		public void InitiatePurchase(string productId)
		{
			Debug.Log("Store: purchase of " + productId + (answersPaid ? " paid" : " not paid"));
			if (!answersPaid)
			{
				listener.OnPurchaseFailed(productId, "PaymentDeclined");
				return;
			}
			if (!transactionLog.Contains(productId)) transactionLog.Add(productId);
			listener.ProcessPurchase(productId);
		}

		public void RestoreTransactions()
		{
			Debug.Log("Store: restoring " + transactionLog.Count + " purchase(s)");
			foreach (var productId in transactionLog.ToArray()) listener.ProcessPurchase(productId);
		}
	}
}
