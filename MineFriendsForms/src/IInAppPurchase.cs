/*
 * Contract for fetching products, buying one Product, and restoring earlier purchases.
 */
namespace MineFriendsForms
{
	public interface IInAppPurchase
	{
		void GetProducts();
		void PurchaseProduct(Product product);
		void RestorePurchases();
	} 
}
