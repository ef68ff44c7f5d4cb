/*
 * Turns incoming invoices received from the server into print-template models in two steps that
 * share the base class's Containers collection. OnGetDataFromServer keeps only IncomingInvoice
 * documents, wraps each invoice item in an InvoiceRecord and builds a header properties object,
 * then stores the record list and header as one container. ConvertToModels must run after that
 * step, because it only reads Containers. It fetches sale prices once through GetPrices using the
 * four selector methods at the end, then maps every container to a ModelIncomingInvoice with its
 * items and a running total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using Brarovo.Common.Models;
using Brarovo.Data;
using Brarovo.Framework.Common;

using Brarovo.UI.PrintTemplates.Models.Common;
using Brarovo.UI.PrintTemplates.Models.Documents.IncomingInvoice;

using Brarovo.UI.PrintTemplates.Core.Converter;

namespace Brarovo.UI.PrintTemplates.Core.Providers
{
	/// <summary>
	/// Поставщик данных для входящей накладной
	/// </summary>
	public class IncomingInvoiceDataProvider : DocumentTemplateDataProvider<InvoiceRecord, IncomingInvoiceProperties>
	{
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public IncomingInvoiceDataProvider()
			: this(null, null, true)
		{
		}
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="items">Данные накладной</param>
		/// <param name="properties">Свойства накладной</param>
		/// <param name="isSavedDocument">Флаг сохраненного документа</param>
		public IncomingInvoiceDataProvider(List<InvoiceRecord> items, IncomingInvoiceProperties properties, bool isSavedDocument)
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
				// The as-cast yields null for any other document type, so a mixed list is handled
				// by skipping those documents rather than failing.
				IncomingInvoice invoice = document as IncomingInvoice;

				if (invoice == null)
				{
					continue;
				}

				List<InvoiceRecord> uiItems = new List<InvoiceRecord>();

				// A single BindingList is created per invoice and handed to every record built
				// from that invoice; nothing is added to it in this method.
				BindingList<InvoiceRecord> invoiceRecords = new BindingList<InvoiceRecord>();
				// OfType silently drops invoice items that are not IncomingInvoiceItem.
				foreach (var docItem in invoice.Items.OfType<IncomingInvoiceItem>())
				{
					uiItems.Add(new InvoiceRecord(docItem, invoice.Supplier, invoiceRecords));
				}

				// ListOfStores drops records without a store, removes duplicates and orders by
				// local name before joining: records in stores B, A, B and none give A and B once
				// each. A missing JurPerson turns the three bank fields into empty strings instead
				// of null.
				IncomingInvoiceProperties containerProperties = new IncomingInvoiceProperties()
				{
					Number					= invoice.DocumentNumber,
					Date					= invoice.DateIncoming,
					Conception				= invoice.Conception,
					IncomingNumber			= invoice.IncomingDocumentNumber,
					Comment					= invoice.Comment,
					Supplier				= invoice.Supplier,
					DefaultStore			= invoice.DefaultStore,
					ListOfStores			= uiItems.Where(i => i.Store != null).Select(i => i.Store).Distinct().OrderByNameLocal().AsString(),
					Employee				= invoice.EmployeePassToAccount,
					InvoiceText				= invoice.Invoice,
					DateFrom				= invoice.IncomingDate,
					DateDue					= invoice.DueDate,
					TransportInvoiceNumber	= invoice.TransportInvoiceNumber,
					Iban					= invoice.JurPerson == null ? string.Empty : invoice.JurPerson.Iban,
					SwiftBic				= invoice.JurPerson == null ? string.Empty : invoice.JurPerson.SwiftBic,
					RegistrationNumber		= invoice.JurPerson == null ? string.Empty : invoice.JurPerson.RegistrationNumber
				};

				// The record list itself is the container key, and the header is the value read
				// back in ConvertToModels.
				Containers.Add(uiItems, containerProperties);
			}
		}
	    public override List<IModelTemplate> ConvertToModels()
	    {
	        List<IModelTemplate> result = new List<IModelTemplate>();
	        // Prices are loaded once for all containers and looked up per record below: first by
	        // department and date, then by product and size. The same selectors build both the
	        // request and the lookup keys, so the keys match.
	        var productSizePrices = GetPrices(DepartmentSelector, DateSelector, ProductSelector, ProductSizeSelector);

            foreach (KeyValuePair<List<InvoiceRecord>, IncomingInvoiceProperties> container in Containers)
	        {
	            ModelIncomingInvoice ticket = new ModelIncomingInvoice();

	            List<InvoiceRecord> recordList = container.Key;

                IncomingInvoiceProperties properties = container.Value;

	            ticket.Properties.Number            = properties.Number;
	            ticket.Properties.Date              = properties.Date;
                ticket.Properties.Conception        = ConverterToEntity.ToModelConception(properties.Conception);
				ticket.Properties.IncomingNumber    = properties.IncomingNumber;
	            ticket.Properties.Comment           = properties.Comment;
				ticket.Properties.Supplier          = ConverterToEntity.ToModelUser(properties.Supplier);
				ticket.Properties.DefaultStore      = ConverterToEntity.ToModelStore(properties.DefaultStore);
				ticket.Properties.ListOfStores      = properties.ListOfStores;
				ticket.Properties.Employee          = ConverterToEntity.ToModelUser(properties.Employee);
				ticket.Properties.InvoiceText       = properties.InvoiceText;
				// Missing dates are replaced with DateTime.MaxValue rather than left empty.
				ticket.Properties.DateFrom          = properties.DateFrom ?? DateTime.MaxValue;
				ticket.Properties.DateDue           = properties.DateDue ?? DateTime.MaxValue;
				ticket.Properties.TransportInvoiceNumber = properties.TransportInvoiceNumber;
				ticket.Properties.Iban              = properties.Iban;
				ticket.Properties.SwiftBic          = properties.SwiftBic;
				ticket.Properties.RegistrationNumber = properties.RegistrationNumber;

			    foreach (InvoiceRecord invoiceRecord in recordList)
			    {
			        // When no prices exist for this department and date, an empty dictionary is
			        // used, so the sale price below falls back to zero instead of throwing.
			        var productSizePrice = productSizePrices.GetOrDefault((DepartmentSelector(properties, invoiceRecord), DateSelector(properties)),
			            new Dictionary<ProductSizeKey, decimal>());
			        var key = new ProductSizeKey(ProductSelector(invoiceRecord), ProductSizeSelector(invoiceRecord));
                    
			        // ActualAmount falls back to 0 when unset, Barcode stays null when the record
			        // has none, and both product fields are converted with the product's default
			        // size and the record store's department.
			        ModelIncomingInvoiceItem item = new ModelIncomingInvoiceItem()
			        {
			            Product             = ConverterToEntity.ToModelProduct(invoiceRecord.Product, invoiceRecord.Product.DefaultSize, invoiceRecord.Store?.GetDepartmentEntity()),
                        Store               = ConverterToEntity.ToModelStore(invoiceRecord.Store),
                        Barcode = invoiceRecord.Barcode != null ? ConverterToEntity.ToModelBarcodeContainer(invoiceRecord.Barcode.BarcodeContainer) : null,
                        Container           = ConverterToEntity.ToModelContainer(invoiceRecord.Container),
                        MainUnit            = ConverterToEntity.ToModelMeasureUnit(invoiceRecord.Product.MainUnit),
                        ContainerCount      = invoiceRecord.PackageAmount,
                        Amount              = invoiceRecord.InCount,
                        ActualAmount        = invoiceRecord.ActualAmount ?? 0,
                        PriceWithoutVat     = invoiceRecord.PriceWithoutVat,
                        SumContainer        = invoiceRecord.Price,
                        SumTotal            = invoiceRecord.InPrice,
                        SumWithoutNds       = invoiceRecord.SummWithoutNDS,
                        NdsPercent          = invoiceRecord.Nds,
                        NdsSum              = invoiceRecord.NDSSumm,
				        CostPrice           = ConverterToEntity.ToModelEvaluableDecimalValue(invoiceRecord.CostPrice),
				        CostPriceSum        = ConverterToEntity.ToModelEvaluableDecimalValue(invoiceRecord.CostPriceSummary),
                        AmountBefore        = invoiceRecord.ChangeBefore,
                        AmountAfter         = invoiceRecord.ChangeAfter,
                        Discount            = invoiceRecord.Discount,
				        ProductSalePrice    = productSizePrice.GetOrDefault(key, Decimal.Zero),
				        SupplierProduct		= ConverterToEntity.ToModelProduct(invoiceRecord.SupplierProduct, invoiceRecord.Product.DefaultSize, invoiceRecord.Store?.GetDepartmentEntity()),
                    };

                    ticket.Items.Add(item);

                    // The header total is the sum of the items' SumTotal (the record's InPrice):
                    // items of 100 and 50 add 150.
                    ticket.Properties.SumTotal += item.SumTotal;
                }

                result.Add(ticket);
            }

	        return result;
	    }

	    /// <summary>
	    /// The invoice's default store takes precedence over the record's own store; if neither is
	    /// set, the department is null.
	    /// </summary>
	    private static DepartmentEntity DepartmentSelector(IncomingInvoiceProperties properties, InvoiceRecord item) => (properties.DefaultStore ?? item.Store)?.DepartmentEntity;
	    private static DateTime DateSelector(IncomingInvoiceProperties properties) => properties.Date;
	    private static Product ProductSelector(InvoiceRecord record) => record.Product;
	    /// <summary>
	    /// The record's product default size is always used, never a size chosen on the record.
	    /// </summary>
	    private static ProductSize ProductSizeSelector(InvoiceRecord record) => record.Product.DefaultSize;
    }
}
