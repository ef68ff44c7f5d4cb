// Stand-in for the back-office server's price list repository: the server can't be had on this machine.
// It answers from the price list items that the caller puts in.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Common.Models;

namespace Brarovo.Data
{
    /// <summary>
    /// Прайс-лист сервера: цены продаж продуктов по подразделениям с даты.
    /// </summary>
    public sealed class PriceListItemRepositoryInstance
    {
        public static readonly PriceListItemRepositoryInstance INSTANCE = new PriceListItemRepositoryInstance();

        private readonly object sync = new object();
        private readonly List<PriceListItem> items = new List<PriceListItem>();

        public void Add(PriceListItem item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            lock (sync)
                items.Add(item);
        }

        public void Clear()
        {
            lock (sync)
                items.Clear();
        }

        /// <summary>
        /// Цены продуктов в размерах в подразделении для категории цен (null — базовые цены) на дату:
        /// цена из строки, действующей с самой поздней даты не позже данной. Продукта без цены нет в ответе.
        /// </summary>
        public Dictionary<ProductSizeKey, decimal> GetPricesForCategory(IEnumerable<ProductSizeKey> productSizeKeys,
            DepartmentEntity department, ClientPriceCategory clientPriceCategory, DateTime date)
        {
            var result = new Dictionary<ProductSizeKey, decimal>();
            lock (sync)
            {
                foreach (var key in productSizeKeys)
                {
                    var item = items
                        .Where(i => i.Product == key.Product && i.ProductSize == key.ProductSize && i.Department == department
                            && i.ClientPriceCategory == clientPriceCategory && i.DateFrom <= date)
                        .OrderByDescending(i => i.DateFrom)
                        .FirstOrDefault();
                    if (item != null)
                        result[key] = item.Price;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Строка прайс-листа: цена продукта в размере в подразделении с даты.
    /// </summary>
    public sealed class PriceListItem
    {
        public Product Product { get; set; }
        public ProductSize ProductSize { get; set; }
        public DepartmentEntity Department { get; set; }
        public ClientPriceCategory ClientPriceCategory { get; set; }
        public DateTime DateFrom { get; set; }
        public decimal Price { get; set; }
    }
}
