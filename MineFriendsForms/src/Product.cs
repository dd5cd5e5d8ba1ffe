namespace MineFriendsForms
{
	/// <summary>
	/// Used for the result of price query
	/// </summary>
	public class Product
    {
        /// <summary>
        /// Title of product
        /// </summary>
		public string Title { get; set; }
        /// <summary>
        /// Description of product
        /// </summary>
		public string Description { get; set; }
        /// <summary>
        /// Store identifier of product
        /// </summary>
		public string ProductIdentifier { get; set; }
        /// <summary>
        /// Price of product
        /// </summary>
		public decimal Price { get; set; }
        /// <summary>
        /// Formatted price for product (so it can contain currency sign)
        /// </summary>
		public string FormattedPrice { get; set; }
        /// <summary>
        /// Indication if the user has purchased this
        /// </summary>
		public bool Purchased {get; set; }
	}



}
