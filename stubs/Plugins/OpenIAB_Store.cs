// Stands in for the OpenIAB billing plug-in's store object (OpenIAB_Store): no payment is ever taken,
// so every purchase is answered unpaid. Only a test may set AnswerPaidForTests to get a paid answer.
using System.Collections.Generic;
using UnityEngine;

public class OpenIAB_Store : MonoBehaviour
{
	/// <summary>Set only by tests; nothing in the game, host or settings sets it.</summary>
	public static bool AnswerPaidForTests = false;

	public const int StatusPaid = 0;
	public const int StatusFailed = 2; // StoreMenu.OnStoreKitPurchase: 0 paid, 1 cancelled by the user, other failed

	public bool billingSupported = true;
	public StoreMenu store;

	static OpenIAB_Store instance;
	readonly Queue<string> pending = new Queue<string>();

	public static OpenIAB_Store i()
	{
		if (instance == null)
		{
			instance = (OpenIAB_Store)FindObjectOfType(typeof(OpenIAB_Store));
			if (instance == null)
			{
				GameObject go = new GameObject("OpenIAB_Store");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<OpenIAB_Store>();
			}
		}
		return instance;
	}

	/// <summary>The answer comes in a later frame, as the store's does, after the caller has set up its wait.</summary>
	public void purchaseProduct(string sku, string payload)
	{
		Debug.Log("OpenIAB_Store.purchaseProduct " + sku);
		pending.Enqueue(sku);
	}

	void Update()
	{
		while (pending.Count > 0)
		{
			string sku = pending.Dequeue();
			int status = AnswerPaidForTests ? StatusPaid : StatusFailed;
			Debug.Log("OpenIAB_Store: purchase of " + sku + (status == StatusPaid ? " paid" : " not paid"));
			if (store != null) store.OnStoreKitPurchase(new object[] { sku, status });
		}
	}
}
