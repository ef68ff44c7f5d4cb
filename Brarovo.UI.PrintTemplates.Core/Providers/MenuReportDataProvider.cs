/*
 * Builds menu report models, one per container. Each model gets the date, the user-selected price
 * category, the department and the schedule names. Each record becomes an item with the product in
 * the record's size, its current and next price, schedule data and the product's converted
 * attributes. The item's output text comes from a dictionary given to the constructor, and its
 * group is the nearest ancestor marked for reports.
 */
using System;
using System.Collections.Generic;
using Brarovo.Common.Models;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.UI.PrintTemplates.Core.Converter;
using Brarovo.UI.PrintTemplates.Models.Common;
using Brarovo.UI.PrintTemplates.Models.Entity;
using Brarovo.UI.PrintTemplates.Models.Reports.MenuReport;

namespace Brarovo.UI.PrintTemplates.Core.Providers
{
    public class MenuReportDataProvider : TemplateDataProvider<IMenuReportRecord, IMenuReportProperties>
    {
        /// <summary>
        /// Output text per product, looked up for each item; products not in the dictionary get an
        /// empty string.
        /// </summary>
        private readonly IDictionary<Product, string> productsOutcomes;

        /// <summary>
        /// Starts with no items or properties and an empty outcome dictionary.
        /// </summary>
        public MenuReportDataProvider() : this(null, null, new Dictionary<Product, string>()) { }

        public MenuReportDataProvider(
            List<IMenuReportRecord> items,
            IMenuReportProperties properties,
            IDictionary<Product, string> productsOutcomes) : base(items, properties)
        {
            this.productsOutcomes = productsOutcomes;
        }

        public override List<IModelTemplate> ConvertToModels()
        {
            var templates = new List<IModelTemplate>();

            foreach (var containerPair in Containers)
            {
                var template = new ModelMenuReport();

                var reportRecords = containerPair.Key;
                var reportProperties = containerPair.Value;
                // The selected department goes both to the template properties and to every
                // product conversion in this container.
                var department = reportProperties.SelectedDepartment;

                //Состав шаблона
                template.Properties.Date = reportProperties.Date;
                template.Properties.PriceCategory = reportProperties.UserSelectedPriceCategory.ToModelClientPriceCategory();
                template.Properties.Department = department.ToModelDepartment();
                template.Properties.Schedules = reportProperties.ScheduleNames;

                foreach (var record in reportRecords)
                {
                    var product = record.ProductSizeKey.Product;
                    // When there is no next price date, NextPrice is set to zero and NextPriceDate
                    // to DateTime.MaxValue. Example: a record with no next date and NextPrice 120
                    // yields 0 and MaxValue. A present date keeps both values from the record.
                    var item = new ModelMenuReportItem
                    {
                        Product = product.ToModelProduct(record.ProductSizeKey.ProductSize, department),
                        ScheduleName = record.ScheduleName,
                        SchedulePeriods = record.SchedulePeriods,
                        Price = record.Price,
                        //Действующая следующая цена может равняться null,
                        //по этой причине свойство больше не объявляется как Nullable
                        NextPrice = record.NextPriceDate.HasValue ? record.NextPrice : decimal.Zero,
                        NextPriceDate = record.NextPriceDate ?? DateTime.MaxValue,
                        DocumentNumber = record.DocumentNumber,
                        ProductOut = productsOutcomes.GetOrDefault(product, string.Empty),
                        Group = GetGroup(product),
                        Type = product.Type.ToModelProductType(),
                        AccountingCategory = product.AccountingCategory.ToModelAccountingCategory(),
                        PlaceType = product.PlaceType.ToModelCookingPlaceType(),
                        MainUnit = product.MainUnit.ToModelMeasureUnit(),
                        Category = product.Category.ToModelProductCategory(),
                        TaxCategory = product.TaxCategory.ToModelTaxCategory(),
                        ProductTypeForCooking = product.ProductTypeForCooking.ToModelProductTypeForCooking(),
                        CookingType = product.CookingType.ToModelCookingType(),
                        SourceNature = product.SourceNature.ToModelSourceNature()
                    };
                    // Items keep the order of the records.
                    template.Items.Add(item);
                }

                templates.Add(template);
            }

            return templates;
        }

        /// <summary>
        /// Метод получения модели группы продукта.
        /// </summary>
        /// <param name="product">Продукт</param>
        private ModelProductGroup GetGroup(Product product)
        {
            // The search starts at the product's parent and walks upward, skipping groups whose
            // IncludeInReportExt is false. Example: if the parent B is not marked and B's parent A
            // is, A is used. When no ancestor is marked, the result is null.
            var productGroup = product.Parent;

            while (productGroup != null && !productGroup.IncludeInReportExt)
            {
                productGroup = productGroup.Parent;
            }

            return productGroup?.ToModelProductGroup();
        }
    }
}
