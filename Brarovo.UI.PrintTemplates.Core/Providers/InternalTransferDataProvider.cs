/*
 * Turns internal transfer documents into print-template models. OnGetDataFromServer keeps only
 * InternalTransfer documents, builds a header with source and target stores, and converts the
 * items through ConvertServerItemsToUiItems together with the supplied costs; each item list and
 * header pair is stored in Containers. ConvertToModels reads those pairs back and builds a
 * ModelInternalTransfer for each. It fills item fields through FillDocumentItemByProduct, adds the
 * stock levels before the transfer, and sums the item totals into the header.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brarovo.Data;
using Brarovo.Common.Models;

using Brarovo.UI.PrintTemplates.Models.Common;
using Brarovo.UI.PrintTemplates.Models.Documents.InternalTransfer;

using Brarovo.UI.PrintTemplates.Core.Converter;

namespace Brarovo.UI.PrintTemplates.Core.Providers
{
	/// <summary>
	/// Поставщик данных для внутреннего перемещения
	/// </summary>
	public class InternalTransferDataProvider : DocumentTemplateDataProvider<IncomingDocumentRecord, InternalTransferProperties>
	{
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public InternalTransferDataProvider()
			: this(null, null, true)
		{
		}
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="items">Данные накладной</param>
		/// <param name="properties">Свойства накладной</param>
		/// <param name="isSavedDocument">Флаг сохраненного документа</param>
		public InternalTransferDataProvider(List<IncomingDocumentRecord> items, InternalTransferProperties properties, bool isSavedDocument)
			: base(items, properties, isSavedDocument)
		{
		}
		/// <summary>
		/// Выполняется при получении данных с сервера
		/// </summary>
		/// <param name="documents">Данные полученные с сервера</param>
		/// <param name="costs">Себестоимости</param>
		protected override void OnGetDataFromServer(List<AbstractDocument> documents, Dictionary<Guid, decimal> costs)
		{
			foreach (AbstractDocument document in documents)
			{
				// Any document that is not an InternalTransfer casts to null and is skipped.
				InternalTransfer transfer = document as InternalTransfer;
				
				if (transfer == null)
				{
					continue;
				}

				InternalTransferProperties properties = new InternalTransferProperties()
				{
					Number    = transfer.DocumentNumber,
					Date    = transfer.DateIncoming,
					Conception = transfer.Conception,
					Comment = transfer.Comment,
					StoreFrom  = transfer.StoreFrom,
					StoreTo = transfer.StoreTo,
				};

				// The costs dictionary is used only here. ToList creates the concrete list that
				// becomes the container key.
				List<IncomingDocumentRecord> uiItems = ConvertServerItemsToUiItems(transfer.DocItems, costs).ToList();
				
				Containers.Add(uiItems, properties);
			}	
		}

		/// <summary>
		/// Конвертировать данные провайдера в список объектов модели
		/// </summary>
		/// <returns>Список объектов модели</returns>
		public override List<IModelTemplate> ConvertToModels()
		{
			List<IModelTemplate> result = new List<IModelTemplate>();
			
			foreach (KeyValuePair<List<IncomingDocumentRecord>, InternalTransferProperties> container in Containers)
			{
				ModelInternalTransfer ticket = new ModelInternalTransfer();
				
				List<IncomingDocumentRecord> recordList	= container.Key;
				
				InternalTransferProperties properties = container.Value;
				
				ticket.Properties.Number   = properties.Number;
				ticket.Properties.Date	   = properties.Date;
				ticket.Properties.Conception = ConverterToEntity.ToModelConception(properties.Conception);
				ticket.Properties.Comment  = properties.Comment;
				ticket.Properties.StoreFrom   = ConverterToEntity.ToModelStore(properties.StoreFrom);
                ticket.Properties.StoreTo  = ConverterToEntity.ToModelStore(properties.StoreTo);
				
				foreach (IncomingDocumentRecord itemValue in recordList)
				{
					ModelInternalTransferItem ticketItem = new ModelInternalTransferItem();
					
					// The department comes from the source store, so items are described from the
					// sending side; a null StoreFrom passes a null department.
					FillDocumentItemByProduct(ticketItem, itemValue, properties.StoreFrom?.GetDepartmentEntity());

                    // These are the stock levels in the source and target stores before the
                    // transfer.
                    ticketItem.AmountFrom	    = itemValue.RestInStoreFromBefore;
                    ticketItem.AmountTo			= itemValue.RestInStoreToBefore;
					
					ticket.Items.Add(ticketItem);
					
					// The header total adds up each item's SumTotal as it stands after
					// FillDocumentItemByProduct.
					ticket.Properties.SumTotal += ticketItem.SumTotal;
				}
				
				result.Add(ticket);
			}
			
			return result;
		}
	}
}
