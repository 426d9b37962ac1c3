// Stand-in for the app store's billing (a billing service, not rebuilt): it answers unpaid. A
// purchase fails, a restore finds nothing and no price is known, unless a test grants a product
// with GrantForTest.
using System;
using System.Collections.Generic;

public static class Store
{
	private static readonly HashSet<string> s_Granted = new HashSet<string>();

	public static void GrantForTest(string productId)
	{
		s_Granted.Add(productId);
	}

	public static void ClearForTest()
	{
		s_Granted.Clear();
	}

	public static string GetPrice(string productId)
	{
		return null;
	}

	public static void Purchase(string productId, Action<bool> done)
	{
		done(s_Granted.Contains(productId));
	}

	public static void Restore(Action<string[]> done)
	{
		done(new List<string>(s_Granted).ToArray());
	}
}
