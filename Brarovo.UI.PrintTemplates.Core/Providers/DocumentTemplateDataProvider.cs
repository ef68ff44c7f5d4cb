/*
 * Base class for providers that feed operational document print templates. Callers hand it the
 * server list records through SetServerRecords and then call FillData. FillData loads the full
 * documents for those records and the cost of each document item, then passes both to the
 * overridable OnGetDataFromServer hook. Derived providers can turn the loaded items into
 * IncomingDocumentRecord objects with per-unit costs, then copy those into model items with
 * FillDocumentItemByProduct. GetPrices works separately: it groups the records of every container
 * by department and date and runs one price-list lookup per group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Common.Extensions;
using Brarovo.Common.Models;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.Currency;
using Brarovo.UI.PrintTemplates.Core.Converter;
using Brarovo.UI.PrintTemplates.Models.Documents;
using Brarovo.UI.PrintTemplates.Models.Entity;

namespace Brarovo.UI.PrintTemplates.Core.Providers
{
    /// <summary>
    /// Провайдер данных для шаблонов оперативных документов.
    /// </summary>
    /// <typeparam name="TRecord">Тип записи документа</typeparam>
    /// <typeparam name="TProperties">Тип свойств состава шаблонов</typeparam>
    public abstract class DocumentTemplateDataProvider<TRecord, TProperties> : TemplateDataProvider<TRecord, TProperties>, IDocumentTemplateDataProvider
        where TRecord : class
        where TProperties : class
    {
        /// <summary>
        /// Items and properties go to the base provider; the saved-document flag is fixed here and
        /// cannot change later.
        /// </summary>
        protected DocumentTemplateDataProvider(List<TRecord> items, TProperties properties, bool isSavedDocument)
            : base(items, properties)
        {
            IsSavedDocument = isSavedDocument;
        }

        /// <summary>
        /// Записи документа с сервера.
        /// </summary>
        protected List<AbstractDocumentListRecord> ServerRecords { get; set; }

        /// <summary>
        /// Количество записей с сервера.
        /// </summary>
        public int ServerRecordsCount => ServerRecords?.Count ?? 0;

        /// <summary>
        /// Является ли документом, который сохранен в базе.
        /// </summary>
        public bool IsSavedDocument { get; }

        /// <summary>
        /// Событие получения данных с сервера.
        /// </summary>
        /// <param name="documents">Документы с сервера</param>
        /// <param name="costs">Стоимости</param>
        protected virtual void OnGetDataFromServer(List<AbstractDocument> documents, Dictionary<Guid, decimal> costs)
        {
        }

        /// <summary>
        /// Replaces any earlier list. Passing null makes the next FillData load nothing.
        /// </summary>
        public void SetServerRecords(List<AbstractDocumentListRecord> records)
        {
            ServerRecords = records;
        }

        /// <summary>
        /// Derived classes can override this to add their own filling. The base version queries the
        /// server only when records have been set.
        /// </summary>
        public virtual void FillData()
        {
            if (ServerRecords != null)
            {
                GetDataFromServer();
            }
        }

        /// <summary>
        /// Метод получения информации с сервера.
        /// </summary>
        private void GetDataFromServer()
        {
            // An empty list returns here, before the type of the first record is read.
            if (!ServerRecords.Any())
            {
                return;
            }

            // Null entries are skipped, so there can be fewer IDs than records. The whole batch is
            // then requested with the type of the first record only.
            var documentIds = ServerRecords
                .Where(uiRecord => uiRecord != null)
                .Select(uiRecord => uiRecord.DocumentID.GetValueOrFakeDefault())
                .ToList();

            // Выгрузка документов
            var documents = ServiceClientFactory.DocumentService.GetDocuments(
                                        ServerRecords[0].Type,
                                        documentIds)
                                    .CallSync();
            // Without documents there is nothing to price, so the hook is not called.
            if (documents == null)
            {
                return;
            }

            // Выгрузка стоимостей позиций документов
            var costs = ServiceClientFactory.DocumentService.GetDocumentsItemsCosts(
                                        documents.Select(doc => doc.Id).ToList())
                                    .CallSync();

            // The hook runs only when both service calls returned data.
            if (costs == null)
            {
                return;
            }

            // Costs are keyed by document item Id, the key ConvertServerItemsToUiItems looks up.
            OnGetDataFromServer(documents, costs);
        }

        /// <summary>
        /// Конвертация серверных записей в документные записи.
        /// </summary>
        /// <param name="serverItems">Серверные записи</param>
        /// <param name="costs">Стоимости</param>
        /// <returns>Записи оперативного документа</returns>
        protected IEnumerable<IncomingDocumentRecord> ConvertServerItemsToUiItems(IEnumerable<IncomingDocumentItem> serverItems,
            Dictionary<Guid, decimal> costs)
        {
            // Output keeps the input order, minus skipped entries.
            var result = new List<IncomingDocumentRecord>();

            foreach (var serverRecord in serverItems)
            {
                // Items without a product cannot be printed, so they are dropped along with null
                // entries.
                if (serverRecord == null || serverRecord.Product == null)
                {
                    continue;
                }

                var record = new IncomingDocumentRecord(serverRecord);
                // Costs are filled only when one exists for the item and the amount is non-zero,
                // which avoids dividing by zero. Example: cost 150 and amount 4 give CostWhole 150
                // and CostForOne 37.5, rounded to money precision. Otherwise both costs keep the
                // values the record's constructor gave them.
                if (costs.ContainsKey(serverRecord.Id) && serverRecord.Amount != decimal.Zero)
                {
                    record.CostForOne = CurrencyHelper.MoneyPrecisionMoneyRound(costs[serverRecord.Id] / serverRecord.Amount);
                    record.CostWhole = costs[serverRecord.Id];
                }

                result.Add(record);
            }

            return result;
        }

        /// <summary>
        /// Заполнение элемента документа данными из продукта.
        /// </summary>
        /// <param name="item">Элемент документа</param>
        /// <param name="record">Запись из состава</param>
        /// <param name="department">подразделение для фильтрации по подразделению</param>
        public void FillDocumentItemByProduct(BaseModelDocumentItem item, IncomingDocumentRecord record, DepartmentEntity department)
        {
            // When the record has no product size, the product's default size is used. The
            // department is passed on to the product conversion.
            item.Product = record.Product
                .ToModelProduct(record.ProductSize ?? record.Product.DefaultSize, department);
            // A record without a barcode leaves the item's barcode null instead of converting it.
            item.Barcode = record.Barcode == null ? null : record.Barcode.BarcodeContainer.ToModelBarcodeContainer();
            item.Container = record.Container
                .ToModelContainer();
            item.MainUnit = record.Product.MainUnit
                .ToModelMeasureUnit();
            item.Amount = record.Amount;
            item.ContainerCount = record.ContainerAmount;
            // Both cost values are marked as not evaluable and carry the costs computed in
            // ConvertServerItemsToUiItems.
            item.CostPrice = new ModelEvaluableDecimalValue() { IsEvaluable = false, Value = record.CostForOne };
            item.CostPriceSum = new ModelEvaluableDecimalValue() { IsEvaluable = false, Value = record.CostWhole };
            // SumContainer takes the record's Price as it stands.
            item.SumContainer = record.Price;
        }

        /// <summary>
        /// The result maps each (department, date) pair to the prices of the product/size keys that
        /// occur under that pair.
        /// </summary>
        public Dictionary<(DepartmentEntity department, DateTime date), Dictionary<ProductSizeKey, decimal>> GetPrices(
            Func<TProperties, TRecord, DepartmentEntity> departmentSelector,
            Func<TProperties, DateTime> dateSelector,
            Func<TRecord, Product> productSelector,
            Func<TRecord, ProductSize> productSizeSelector)
        {
            // Sets drop repeated product/size pairs within a group, so each key is requested once
            // per group.
            var productSizeKeysByGroup = new Dictionary<(DepartmentEntity department, DateTime date), HashSet<ProductSizeKey>>();
            foreach (var keyValue in Containers)
            {
                var records = keyValue.Key;
                var properties = keyValue.Value;

                // The date comes from a container's properties, while the department is chosen per
                // record. Records in one container can therefore fall into different groups.
                var date = dateSelector(properties);

                foreach (var record in records)
                {
                    var key = (departmentSelector(properties, record), date);
                    // The set for a group is created the first time its key is seen.
                    productSizeKeysByGroup.GetOrAdd(key, _ => new HashSet<ProductSizeKey>())
                        .Add(new ProductSizeKey(productSelector(record), productSizeSelector(record)));
                }
            }
            // One price lookup runs per group, with no client price category. Example: two
            // containers with the same date and department form one group and cause one call.
            return productSizeKeysByGroup.ToDictionary(
                entry => entry.Key,
                entry => PriceListItemRepositoryInstance.INSTANCE.GetPricesForCategory(
                    productSizeKeys: entry.Value,
                    department: entry.Key.department,
                    clientPriceCategory: null,
                    date: entry.Key.date));
        }
    }
}
