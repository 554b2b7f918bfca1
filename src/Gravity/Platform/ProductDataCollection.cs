using System.Collections.Generic;
using Gravity.DOB;

namespace Gravity.Platform
{
    /// <summary>
    /// The products offered in the store, by product ID.
    /// </summary>
    public class ProductDataCollection
    {
        private Dictionary<string, ProductData> products = new Dictionary<string, ProductData>();

        public void AddProductData(ProductData data)
        {
            products[data.productID] = data;
        }

        public ProductData GetProductDataByProductID(string productID)
        {
            return products[productID];
        }
    }
}
