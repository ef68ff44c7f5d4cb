/*
 * Builds print models for production documents. OnGetDataFromServer keeps only ProductionDocument
 * instances and records their header fields. It converts DocItems into IncomingDocumentRecord
 * objects with the supplied costs map and stores each list and its properties as a pair in
 * Containers. ConvertToModels turns each pair into a ModelProduction, filling the items from
 * product data relative to the source store's department, adding the rests in both stores and
 * totalling item sums into the header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Common.Models;
using Brarovo.Data;
using Brarovo.UI.PrintTemplates.Models.Common;
using Brarovo.UI.PrintTemplates.Models.Documents.Production;
using Brarovo.UI.PrintTemplates.Core.Converter;

namespace Brarovo.UI.PrintTemplates.Core.Providers
{
	public class ProductionDataProvider : DocumentTemplateDataProvider<IncomingDocumentRecord, ProductionProperties>
	{
		/// <summary>
		/// Supplies null items and properties and true for isSavedDocument to the full constructor.
		/// </summary>
		public ProductionDataProvider()
			: this(null, null, true)
		{
		}

		public ProductionDataProvider(List<IncomingDocumentRecord> items, ProductionProperties properties, bool isSavedDocument)
			: base(items, properties, isSavedDocument)
		{
		}

		protected override void OnGetDataFromServer(List<AbstractDocument> documents, Dictionary<Guid, decimal> costs)
		{
			foreach (AbstractDocument doc in documents)
			{
				ProductionDocument recordDocument = doc as ProductionDocument;
				// Other document types are skipped, so only production documents produce
				// containers.
				if (recordDocument == null)
				{
					continue;
				}

				ProductionProperties properties = new ProductionProperties
				{
					Number = recordDocument.DocumentNumber,
					Date = recordDocument.DateIncoming,
					Conception = recordDocument.Conception,
					Comment = recordDocument.Comment,
					StoreFrom = recordDocument.StoreFrom,
					StoreTo = recordDocument.StoreTo
				};
				// The costs map from the server call is passed to the item conversion, and ToList
				// fixes the converted records as a new list that serves as this container's key.
				List<IncomingDocumentRecord> items = ConvertServerItemsToUiItems(recordDocument.DocItems, costs).ToList();

				Containers.Add(items, properties);
			}
		}

		public override List<IModelTemplate> ConvertToModels()
		{
			List<IModelTemplate> models = new List<IModelTemplate>();

			foreach (var container in Containers)
			{
				ModelProduction model = new ModelProduction();

				List<IncomingDocumentRecord> items = container.Key;
				ProductionProperties properties = container.Value;

				model.Properties.Number = properties.Number;
				model.Properties.Date = properties.Date;
				model.Properties.Conception = ConverterToEntity.ToModelConception(properties.Conception);
				model.Properties.Comment = properties.Comment;
				model.Properties.StoreFrom = ConverterToEntity.ToModelStore(properties.StoreFrom);
				model.Properties.StoreTo = ConverterToEntity.ToModelStore(properties.StoreTo);

				foreach (IncomingDocumentRecord item in items)
				{
					var modelItem = new ModelProductionItem();

					// The source store's department is used for every item; when StoreFrom is
					// null, null is passed.
					FillDocumentItemByProduct(modelItem, item, properties.StoreFrom?.GetDepartmentEntity());

					// Both amounts are rests before the document, one for the source store and one
					// for the target store.
					modelItem.AmountFrom = item.RestInStoreFromBefore;
					modelItem.AmountTo = item.RestInStoreToBefore;
					
					model.Items.Add(modelItem);

					//общая сумма для всей клиентской позиции
					model.Properties.SumTotal += modelItem.SumTotal;
				}

				models.Add(model);
			}

			return models;
		}
	}
}
