/*
 * Turns incoming returned invoice documents fetched from the server into print template models.
 * OnGetDataFromServer keeps only IncomingReturnedInvoice documents. For each one it builds a list
 * of invoice records with GetItems and a property set with GetProperties, and stores the pair in
 * the inherited Containers, keyed by the record list. ConvertToModels later walks Containers and
 * produces one ModelIncomingReturnedInvoice per entry, so it gives results only after server data
 * has been loaded. The list record looked up in ServerRecords supplies the caption of the related
 * outgoing invoice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Common.Models;
using Brarovo.Common.Models.Records;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.UI.PrintTemplates.Core.Converter;
using Brarovo.UI.PrintTemplates.Models.Common;
using Brarovo.UI.PrintTemplates.Models.Documents.IncomingReturnedInvoice;
using Brarovo.UI.PrintTemplates.Models.Entity;

namespace Brarovo.UI.PrintTemplates.Core.Providers
{
	/// <inheritdoc />
	public class IncomingReturnedInvoiceDataProvider : DocumentTemplateDataProvider<AbstractInvoiceRecord, IncomingReturnedInvoiceProperties>
	{
		/// <inheritdoc />
		public IncomingReturnedInvoiceDataProvider()
			: this(null, null, true)
		{
		}

		/// <inheritdoc />
		public IncomingReturnedInvoiceDataProvider(List<AbstractInvoiceRecord> items, IncomingReturnedInvoiceProperties properties, bool isSavedDocument)
			: base(items, properties, isSavedDocument)
		{
		}

		/// <inheritdoc />
		protected override void OnGetDataFromServer(List<AbstractDocument> documents, Dictionary<Guid, decimal> costs)
		{
			// GetItems returns a new list for every document, so the reference-based dictionary
			// keys never collide, even when two documents have identical items.
			Containers.AddRange(documents.OfType<IncomingReturnedInvoice>().ToDictionary(GetItems, GetProperties));
		}

		private IncomingReturnedInvoiceProperties GetProperties(IncomingReturnedInvoice document)
		{
			// The first server record whose DocumentID matches the document supplies the caption.
			// If none matches, or the match is not an IncomingReturnedInvoiceListRecord, the
			// invoice text becomes empty.
			var record = ServerRecords.FirstOrDefault(rec => rec.DocumentID.GetValueOrDefault() == document.Id) as IncomingReturnedInvoiceListRecord;
			var invoiceText = record != null ? record.OutgoingInvoiceCaption : string.Empty;
			// A document without a legal person yields empty strings for the IBAN, registration
			// number and SWIFT/BIC rather than nulls.
			var iban = document.JurPerson == null ? string.Empty : document.JurPerson.Iban;
			var registrationNumber = document.JurPerson == null ? string.Empty : document.JurPerson.RegistrationNumber;
			var swiftBic = document.JurPerson == null ? string.Empty : document.JurPerson.SwiftBic;
			return new IncomingReturnedInvoiceProperties
			{
				Number = document.DocumentNumber,
				Date = document.DateIncoming,
				Conception = document.Conception,
				Comment = document.Comment,
				DefaultStore = document.DefaultStore,
				InvoiceText = invoiceText,
				Supplier = document.Supplier,
				AccountTo = document.AccountTo,
				RevenueAccount = document.RevenueAccount,
				Iban = iban,
				SwiftBic = swiftBic,
				RegistrationNumber = registrationNumber
			};
		}

		private List<AbstractInvoiceRecord> GetItems(IncomingReturnedInvoice document)
		{
			var retval = new List<AbstractInvoiceRecord>();
			// Items of any other type in the document are skipped by OfType.
			foreach (var item in document.Items.OfType<IncomingReturnedInvoiceItem>())
			{
				// Missing nullable sums, prices and percents become zero. The VAT share is the
				// gross sum minus the net sum, so Sum 118 with SumWithoutNds 100 gives NDSSum 18.
				// The container is resolved from the product by the item's ContainerId.
				var record = new AbstractInvoiceRecord
				{
					AmountInMeasureUnit = item.Amount,
					InvoiceProduct = item.Product,
					NDSPercent = item.NdsPercent.GetValueOrDefault(),
					Price = item.Price.GetValueOrDefault(),
					RecordDiscount = item.DiscountSum.GetValueOrDefault(),
					RecordStore = item.Store,
					SumWithoutNDS = item.SumWithoutNds.GetValueOrDefault(),
					RecordSum = item.Sum.GetValueOrDefault(),
				
					// [PST-4136] Разбиваем сумму по НДС на сумму по НДС и без НДС
					NDSSum = item.Sum.GetValueOrDefault() - item.SumWithoutNds.GetValueOrDefault(),

					Item = item,
					ProductContainer = item.Product.GetContainerById(item.ContainerId.GetValueOrDefault()),
					IncomePricePerUnit = item.IncomePrice,
					IncomePriceSum = item.IncomePrice * item.Amount,
					CustomsDeclarationNumber = item.CustomsDeclarationNumber
				};
				// A record's tax slot is overwritten only when the item carries tax info;
				// otherwise the record keeps the value it was created with.
				record.LocalTax1 = item.LocalTaxInfo1 ?? record.LocalTax1;
				record.LocalTax2 = item.LocalTaxInfo2 ?? record.LocalTax2;
				record.LocalTax3 = item.LocalTaxInfo3 ?? record.LocalTax3;
				record.LocalTax4 = item.LocalTaxInfo4 ?? record.LocalTax4;
				record.LocalTax5 = item.LocalTaxInfo5 ?? record.LocalTax5;
				// Must run after the initializer has set ProductContainer. For example, 12 units
				// with a container count of 6 give an AmountInContainer of 2.
				record.AmountInContainer = record.AmountInMeasureUnit / record.ProductContainer.Count;
				retval.Add(record);
			}
			return retval;
		}

		/// <inheritdoc />
		public override List<IModelTemplate> ConvertToModels()
		{
			var retval = new List<IModelTemplate>();
			foreach (var container in Containers)
			{
				var model = new ModelIncomingReturnedInvoice();
				// Common report properties are filled on each new model before the
				// document-specific properties and items are copied in.
				model.CommonReportProperties.Fill();

				// Each Containers entry holds the properties as its Value and the item records as
				// its Key.
				ConvertProperties(model, container.Value);
				ConvertItems(model, container.Key);
				retval.Add(model);
			}
			return retval;
		}

		/// <summary>
		/// Copies the gathered properties into the model, converting the conception, store,
		/// accounts and supplier through the model converter extensions. The related-invoice
		/// caption goes into Invoice.
		/// </summary>
		private void ConvertProperties(ModelIncomingReturnedInvoice model, IncomingReturnedInvoiceProperties properties)
		{
			model.Properties.Number = properties.Number;
			model.Properties.Date = properties.Date;
			model.Properties.Conception = properties.Conception.ToModelConception();
			model.Properties.Comment = properties.Comment;
			model.Properties.DefaultStore = properties.DefaultStore.ToModelStore();
			model.Properties.AccountTo = properties.AccountTo.ToModelAccount();
			model.Properties.RevenueAccount = properties.RevenueAccount.ToModelAccount();
			model.Properties.Supplier = properties.Supplier.ToModelUser();
			model.Properties.Invoice = properties.InvoiceText;
			model.Properties.Iban = properties.Iban;
			model.Properties.SwiftBic = properties.SwiftBic;
			model.Properties.RegistrationNumber = properties.RegistrationNumber;
		}

		private void ConvertItems(ModelIncomingReturnedInvoice model, IEnumerable<AbstractInvoiceRecord> items)
		{
			foreach (var item in items)
			{
				// Price goes into SumContainer and AmountInContainer into ContainerCount. The cost
				// sum is wrapped as a non-evaluable value. Each local tax passes through
				// ValidInfoOrNull, and an absent tax stays null.
				var modelItem = new ModelIncomingReturnedInvocieItem
				{
					Product = item.Product.ToModelProduct(item.Product.DefaultSize, item.Store?.GetDepartmentEntity()),
					Store = item.Store.ToModelStore(),
					Barcode = item.BarCode == null ? null : item.BarCode.BarcodeContainer.ToModelBarcodeContainer(),
					Container = item.ProductContainer.ToModelContainer(),
					MainUnit = item.Product.MainUnit.ToModelMeasureUnit(),
					ContainerCount = item.AmountInContainer,
					Amount = item.Amount,
					SumContainer = item.Price,
					SumTotal = item.RecordSum,
					SumWithoutNds = item.SumWithoutNDS,
					NdsPercent = item.NDSPercent,
					NdsSum = item.NDSSum,
					CostPrice = item.CostPrice.ToModelEvaluableDecimalValue(),
					CostPriceSum = new ModelEvaluableDecimalValue
					{
						IsEvaluable = false,
						Value = item.CostPriceSummary
					},
					AmountBefore = item.RemainsBefore,
					AmountAfter = item.RemainsAfter,
					Discount = item.RecordDiscount,
					IncomePricePerUnit = item.IncomePricePerUnit,
					IncomePriceSum = item.IncomePriceSum,
					LocalTax1 = item.LocalTax1?.ValidInfoOrNull.ToModelLocalTaxInfo(),
					LocalTax2 = item.LocalTax2?.ValidInfoOrNull.ToModelLocalTaxInfo(),
					LocalTax3 = item.LocalTax3?.ValidInfoOrNull.ToModelLocalTaxInfo(),
					LocalTax4 = item.LocalTax4?.ValidInfoOrNull.ToModelLocalTaxInfo(),
					LocalTax5 = item.LocalTax5?.ValidInfoOrNull.ToModelLocalTaxInfo()
				};
				
				model.Items.Add(modelItem);
				// The document total grows by each item's SumTotal, so items of 50 and 70 add 120
				// to it.
				model.Properties.SumTotal += modelItem.SumTotal;
			}
		}
	}
}
