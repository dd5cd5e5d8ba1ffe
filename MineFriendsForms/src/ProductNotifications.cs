/*
 * Relays in-app purchase outcomes to subscribers. Code that learns a result calls one of the five
 * raiser methods, and each one invokes only its matching event. If nothing is subscribed to an
 * event, its raiser does nothing.
 */
using System.Collections.Generic;

namespace MineFriendsForms
{
	public class ProductNotifications
	{
        public delegate void ReceivedValidProductsHandler(List<Product> products);
        public delegate void PurchaseProductFailedHandler(string message);
        public delegate void PurchaseProductSuccessHandler();
        /// <summary>
        /// The count passed in is the number of purchases that were restored.
        /// </summary>
        public delegate void PurchasesRestoredHandler(int count);
        public delegate void InvalidProductHandler();

        public event ReceivedValidProductsHandler OnReceivedValidProducts;
        public event PurchaseProductFailedHandler OnPurchaseProductFailed;
        public event PurchaseProductSuccessHandler OnPurchaseProductSuccess;
        public event InvalidProductHandler OnInvalidProduct;
        public event PurchasesRestoredHandler OnPurchasesRestored;

        public void ReceivedValidProducts(List<Product> products)
        {
            // The ?.Invoke form reads the delegate once, so an unsubscribe happening between the
            // null check and the call cannot cause a null reference.
            OnReceivedValidProducts?.Invoke(products);
        }

        public void PurchaseFailed(string message)
        {
            OnPurchaseProductFailed?.Invoke(message);
        }

        public void PurchaseSuccess()
        {
            OnPurchaseProductSuccess?.Invoke();
        }

        public void InvalidProduct()
        {
            OnInvalidProduct?.Invoke();
        }

        public void PurchasesRestored(int count)
        {
            OnPurchasesRestored?.Invoke(count);
        }
    }
}
