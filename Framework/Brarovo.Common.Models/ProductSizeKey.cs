/*
 * Immutable key that pairs a product with an optional size, for use in dictionaries and sets. Two
 * keys are equal when both parts are equal by their own Equals. A null size matches another null
 * size.
 */
using System;
using Brarovo.Data;

namespace Brarovo.Common.Models
{
    /// <summary>
    /// Продукт в размере (размер может не задаваться).
    /// </summary>
    public sealed class ProductSizeKey : IEquatable<ProductSizeKey>
    {
        public ProductSizeKey(Product product, ProductSize productSize)
        {
            Product = product;
            ProductSize = productSize;
        }

        public Product Product { get; }

        public ProductSize ProductSize { get; }

        public bool Equals(ProductSizeKey other)
        {
            return other != null && Equals(Product, other.Product) && Equals(ProductSize, other.ProductSize);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ProductSizeKey);
        }

        public override int GetHashCode()
        {
            // The product hash is multiplied by 397 before the XOR, so swapping the two parts
            // usually gives a different hash. A null part counts as 0, so a key with no size
            // hashes to the product hash times 397.
            return ((Product?.GetHashCode() ?? 0) * 397) ^ (ProductSize?.GetHashCode() ?? 0);
        }
    }
}
