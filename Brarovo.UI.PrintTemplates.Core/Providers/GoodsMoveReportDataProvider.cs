/*
 * Builds goods movement report models, one per container. Each model gets the report period,
 * category and store list, plus one item per record. An item holds the product in its default
 * size, the sale price, the main unit and the eight movement cells. A department is passed to the
 * product conversion only when all selected stores belong to one department.
 */
using System.Collections.Generic;
using System.Linq;
using Brarovo.Common.Models;
using Brarovo.Data;
using Brarovo.UI.PrintTemplates.Core.Converter;
using Brarovo.UI.PrintTemplates.Models.Common;
using Brarovo.UI.PrintTemplates.Models.Reports.GoodsMove;

namespace Brarovo.UI.PrintTemplates.Core.Providers
{
    /// <summary>
    /// Records and properties are paired per container by the base provider; this class only turns
    /// them into models.
    /// </summary>
    public class GoodsMoveReportDataProvider : TemplateDataProvider<GoodsMoveRecord, GoodsMoveReportProperties>
    {
        /// <summary>
        /// Starts with no items and no properties.
        /// </summary>
        public GoodsMoveReportDataProvider() : this(null, null) { }

        public GoodsMoveReportDataProvider(
            List<GoodsMoveRecord> items,
            GoodsMoveReportProperties properties) : base(items, properties)
        {
        }

        /// <summary>
        /// Templates are returned in the order the containers are enumerated.
        /// </summary>
        public override List<IModelTemplate> ConvertToModels()
        {
            var templates = new List<IModelTemplate>();

            foreach (var containerPair in Containers)
            {
                var template = new ModelGoodsMoveReport();

                var records = containerPair.Key;
                var properties = containerPair.Value;

                //Состав шаблона
                template.Properties.DateFrom = properties.DateFrom;
                template.Properties.DateTo = properties.DateTo;
                template.Properties.Category = properties.Category
                    .ToModelProductCategory();
                // Each store is converted on its own, keeping the order of the properties list.
                template.Properties.Stores = properties.Stores
                    .Select(x => x.ToModelStore())
                    .ToList();

                // The set removes repeated departments. Example: three stores in one department
                // give a set of one, and that department is used. Stores in two departments, or no
                // stores, leave department null.
                DepartmentEntity department = null;
                var departments = properties.Stores
                    .Select(store => 
                        store.GetDepartmentEntity())
                    .ToHashSet();
                if (departments.Count == 1)
                {
                    department = departments.Single();
                }

                foreach (var record in records)
                {
                    //Для отчета по движению товаров всегда выводим значения по умолчанию
                    var productSize = record.Product.DefaultSize;

                    // Each movement cell is converted separately, so a missing cell stays null in
                    // the model.
                    var item = new ModelGoodsMoveReportItem()
                    {
                        Product = record.Product.ToModelProduct(productSize, department),
                        SalePrice = record.SalePrice,
                        MainUnit = record.Product.MainUnit.ToModelMeasureUnit(),
                        //Преобразование данных по ячейкам в модели данных
                        InventoryExcess = ToDataContainer(record.InventoryExcess),
                        InventoryShortage = ToDataContainer(record.InventoryShortage),
                        Invoice = ToDataContainer(record.Invoice),
                        RemainsStart = ToDataContainer(record.RemainsStart),
                        RemainsEnd = ToDataContainer(record.RemainsEnd),
                        Sale = ToDataContainer(record.Sale),
                        Transfer = ToDataContainer(record.Transfer),
                        Writeoff = ToDataContainer(record.Writeoff)
                    };

                    // Items keep the order of the records.
                    template.Items.Add(item);
                }

                templates.Add(template);
            }

            return templates;
        }

        /// <summary>
        /// Конвертация данных состава в данные модели данных.
        /// </summary>
        /// <param name="value">Состав значения из состава шаблонов</param>
        /// <returns>Модель данных</returns>
        private ModelGoodsMoveReportItem.DataContainer ToDataContainer(GoodsMoveRecord.DataContainer value)
        {
            // A missing cell maps to null. Inside an existing cell, a missing Amount, Nds or Sum
            // becomes zero.
            if (value == null)
            {
                return null;
            }
            return new ModelGoodsMoveReportItem.DataContainer()
            {
                Amount = value.Amount.GetValueOrDefault(),
                Nds = value.Nds.GetValueOrDefault(),
                Sum = value.Sum.GetValueOrDefault()
            };
        }
    }
}
