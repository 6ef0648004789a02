// Stands in for the phone store's billing service: the user owns nothing and every purchase is refused as not paid,
// unless a test's own call lets one through. It answers on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class StoreBilling
{
	static List<string> paid = new List<string>();

	public static void LetPurchaseThrough(string sku)
	{
		paid.Add(sku);
	}

	public static void QueryOwned(string[] skus, Action<List<string>> done)
	{
		Engine.Later.Add(() => done(new List<string>()));
	}

	public static void Purchase(string sku, Action<string, string> done)
	{
		string error = paid.Remove(sku) ? null : "not paid";
		Engine.Later.Add(() => done(sku, error));
	}
}
