using UnityEngine;

/// <summary>
/// In-app purchase of the full game through the store. A purchase or restore that succeeds sets
/// the full game, ends the ads and opens the thank-you; closing it opens the queued screen.
/// </summary>
public static class PaymentSystem
{
	public const string FULL_GAME = "full_game";

	public struct SProductDesc
	{
		public string productId;
		public string price;
	}

	public delegate void PaymentCallback();

	private static SProductDesc[] m_Products = new SProductDesc[] { new SProductDesc { productId = FULL_GAME } };

	/// <summary>
	/// Asks the store for the prices; a price it does not know stays null.
	/// </summary>
	public static void UpdateProductInfo()
	{
		for (int i = 0; i < m_Products.Length; i++)
		{
			m_Products[i].price = Store.GetPrice(m_Products[i].productId);
		}
	}

	public static SProductDesc GetProductByIdx(int idx)
	{
		return m_Products[idx];
	}

	public static void PurchaseProduct(string productId, PaymentCallback succeeded, PaymentCallback failed)
	{
		Store.Purchase(productId, delegate(bool bought)
		{
			Finish(bought && productId == FULL_GAME, succeeded, failed);
		});
	}

	public static void RestorePurchases(PaymentCallback succeeded, PaymentCallback failed)
	{
		Store.Restore(delegate(string[] owned)
		{
			Finish(System.Array.IndexOf(owned, FULL_GAME) >= 0, succeeded, failed);
		});
	}

	public static void ResetFullGame()
	{
		Player.SetFullGame(false);
	}

	private static void Finish(bool fullGame, PaymentCallback succeeded, PaymentCallback failed)
	{
		if (!fullGame)
		{
			if (failed != null)
			{
				failed();
			}
			return;
		}

		Player.SetFullGame(true);
		if (AdSystem.m_instance != null)
		{
			AdSystem.m_instance.GoAdFree();
		}
		Player.m_ThankYouWindowOpen = true;

		if (succeeded != null)
		{
			succeeded();
		}
	}
}
