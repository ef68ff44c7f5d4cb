/*
 * Turns outgoing invoice documents into print models for a report. OnGetDataFromServer keeps only
 * OutgoingInvoice documents. For each one it copies header fields into an
 * OutgoingInvoiceProperties, wraps every OutgoingInvoiceItem in an InvoiceRecord, and stores the
 * pair in Containers. ConvertToModels then walks Containers, converts header and records to model
 * types, looks up each item's sale price by department and date, and sums item totals into the
 * header. Buyer balances are read from the injected IBuyersBalances, which BeforeBuildReport
 * refreshes through UpdateBalances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Brarovo.Common.Models;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.UI.PrintTemplates.Core.Converter;
using Brarovo.UI.PrintTemplates.Core.Interfaces;
using Brarovo.UI.PrintTemplates.Models.Common;
using Brarovo.UI.PrintTemplates.Models.Documents.OutgoingInvoice;

namespace Brarovo.UI.PrintTemplates.Core.Providers
{
	public class OutgoingInvoiceDataProvider : DocumentTemplateDataProvider<InvoiceRecord, OutgoingInvoiceProperties>, IBeforeBuildReport
	{
		/// <summary>
		/// Shared by GetBuyerBalance and BeforeBuildReport, so a balance read reflects the last
		/// UpdateBalances call on this object.
		/// </summary>
		private readonly IBuyersBalances buyersBalances;

		/// <summary>
		/// Supplies null items and properties and true for isSavedDocument to the full constructor;
		/// only the balance source is given.
		/// </summary>
		public OutgoingInvoiceDataProvider(IBuyersBalances buyersBalances)
			: this(null, null, buyersBalances, true)
		{
		}

		public OutgoingInvoiceDataProvider(List<InvoiceRecord> items, OutgoingInvoiceProperties properties, IBuyersBalances buyersBalances, bool isSavedDocument)
			: base(items, properties, isSavedDocument)
		{
			this.buyersBalances = buyersBalances;
		}

		protected override void OnGetDataFromServer(List<AbstractDocument> documents, Dictionary<Guid, decimal> costs)
		{
			foreach (AbstractDocument doc in documents)
			{
				OutgoingInvoice recordDocument = doc as OutgoingInvoice;
				// Documents of other types are skipped, so a mixed list produces containers only
				// for outgoing invoices.
				if (recordDocument == null)
				{
					continue;
				}

				// Entries of Items that are not OutgoingInvoiceItem are dropped here and never
				// reach the report.
				var items = recordDocument.Items.OfType<OutgoingInvoiceItem>().ToList();

				// ListOfStores skips items without a store, removes duplicate stores, orders them
				// by local name and joins them into one string, so three items in two stores give
				// two names. When JurPerson is null, the three bank fields become empty strings
				// instead of failing.
				OutgoingInvoiceProperties properties = new OutgoingInvoiceProperties
				{
					Number = recordDocument.DocumentNumber,
					Date = recordDocument.DateIncoming,
					Conception = recordDocument.Conception,
					Comment = recordDocument.Comment,
					BuyerType = recordDocument.RevenueDebitAccount.Type.CounteragentType,
					Buyer = recordDocument.Supplier,
					DefaultStore = recordDocument.DefaultStore,
					ListOfStores = items.Where(i => i.Store != null).Select(i => i.Store).Distinct().OrderByNameLocal().AsString(),
					AccountRevenue = recordDocument.RevenueAccount,
					AccountTo = recordDocument.AccountTo,
					Iban = recordDocument.JurPerson == null ? String.Empty : recordDocument.JurPerson.Iban,
					SwiftBic = recordDocument.JurPerson == null ? String.Empty : recordDocument.JurPerson.SwiftBic,
					RegistrationNumber = recordDocument.JurPerson == null ? String.Empty : recordDocument.JurPerson.RegistrationNumber,
					DueDate = recordDocument.DueDate,
					PaymentDate = recordDocument.ManualPaymentDate,
				};

				List<InvoiceRecord> records = new List<InvoiceRecord>();

				// One list instance is created per document and handed to every record of that
				// document.
				BindingList<InvoiceRecord> invoiceRecords = new BindingList<InvoiceRecord>();

				foreach (OutgoingInvoiceItem item in items)
				{
					records.Add(new InvoiceRecord(item, recordDocument.Supplier, invoiceRecords));
				}

				// Each document gets a fresh records list, so every container key is a distinct
				// list even when two invoices have identical items.
				Containers.Add(records, properties);
			}
		}

		public override List<IModelTemplate> ConvertToModels()
		{
			List<IModelTemplate> models = new List<IModelTemplate>();

			// Prices are fetched once for all containers, keyed first by (department, date) and
			// then by product and size, through the same selectors used in the item loop.
			var productSizePrices = GetPrices(DepartmentSelector, DateSelector, ProductSelector, ProductSizeSelector);

			foreach (var container in Containers)
			{
				ModelOutgoingInvoice model = new ModelOutgoingInvoice();

				List<InvoiceRecord> items = container.Key;
				OutgoingInvoiceProperties properties = container.Value;

				model.Properties.Number = properties.Number;
				model.Properties.Date = properties.Date;
				model.Properties.Conception = ConverterToEntity.ToModelConception(properties.Conception);
				model.Properties.Comment = properties.Comment;
				model.Properties.DefaultStore = ConverterToEntity.ToModelStore(properties.DefaultStore);
				model.Properties.ListOfStores = properties.ListOfStores;
				model.Properties.BuyerType = ConverterToEntity.ToModelCounteragentType(properties.BuyerType);
				model.Properties.Buyer = ConverterToEntity.ToModelUser(properties.Buyer);
				// The balance is taken as of the invoice date, once per container.
				model.Properties.BuyerBalance = GetBuyerBalance(properties.Buyer, properties.Date);
				model.Properties.AccountRevenue = ConverterToEntity.ToModelAccount(properties.AccountRevenue);
				model.Properties.AccountTo = ConverterToEntity.ToModelAccount(properties.AccountTo);
				model.Properties.Iban = properties.Iban;
				model.Properties.SwiftBic = properties.SwiftBic;
				model.Properties.RegistrationNumber = properties.RegistrationNumber;
				model.Properties.DueDate = properties.DueDate;
				model.Properties.PaymentDate = properties.PaymentDate;

				foreach (InvoiceRecord item in items)
				{
					// A missing (department, date) pair yields an empty dictionary, so
					// ProductSalePrice below falls back to 0 instead of throwing.
					Dictionary<ProductSizeKey, decimal> productSizePrice = productSizePrices.GetOrDefault((DepartmentSelector(properties, item), DateSelector(properties)), new Dictionary<ProductSizeKey, decimal>());
					ProductSizeKey productSizeKey = new ProductSizeKey(ProductSelector(item), ProductSizeSelector(item));

					// Barcode is null when the record has none; the product is converted with its
					// store's department, or with null when the record has no store.
					var modelItem = new ModelOutgoingInvoiceItem
					{
						Product = ConverterToEntity.ToModelProduct(item.Product, item.ProductSize, item.Store?.GetDepartmentEntity()),
						ProductSize = ConverterToEntity.ToModelProductSize(item.ProductSize),
						Store = ConverterToEntity.ToModelStore(item.Store),
						Barcode = item.Barcode != null ? ConverterToEntity.ToModelBarcodeContainer(item.Barcode.BarcodeContainer) : null,
						Container = ConverterToEntity.ToModelContainer(item.Container),
						MainUnit = ConverterToEntity.ToModelMeasureUnit(item.Product.MainUnit),
						ContainerCount = item.PackageAmount,
						Amount = item.InCount,
						PriceWithoutVat = item.PriceWithoutVat,
						SumContainer = item.Price,
						SumTotal = item.InPrice,
						SumWithoutNds = item.SummWithoutNDS,
						NdsPercent = item.Nds,
						NdsSum = item.NDSSumm,
						CostPrice = ConverterToEntity.ToModelEvaluableDecimalValue(item.CostPrice),
						CostPriceSum = ConverterToEntity.ToModelEvaluableDecimalValue(item.CostPriceSummary),
						AmountBefore = item.ChangeBefore,
						AmountAfter = item.ChangeAfter,
						Discount = item.Discount,
						Comment = item.Comment,
						ProductSalePrice = productSizePrice.GetOrDefault(productSizeKey, 0)
					};

					// With item totals of 10 and 15, the header SumTotal ends at 25.
					model.Items.Add(modelItem);

					//общая сумма для всей клиентской позиции
					model.Properties.SumTotal += modelItem.SumTotal;
				}

				models.Add(model);
			}

			return models;
		}

		private decimal GetBuyerBalance(User buyer, DateTime date)
		{
			return buyersBalances.GetBuyerBalance(buyer, date);
		}

		private static DepartmentEntity DepartmentSelector(OutgoingInvoiceProperties properties, InvoiceRecord item)
		{
			// The default store's department takes precedence; the item's own store is used only
			// when that yields null, and if both are null the price key has a null department.
			return properties.DefaultStore?.DepartmentEntity ?? item.Store?.DepartmentEntity;
		}

		private static DateTime DateSelector(OutgoingInvoiceProperties properties)
		{
			return properties.Date;
		}

		private static Product ProductSelector(InvoiceRecord record)
		{
			return record.Product;
		}

		private static ProductSize ProductSizeSelector(InvoiceRecord record)
		{
			return record.ProductSize;
		}

		public void BeforeBuildReport()
		{
			// Refreshes balances so that GetBuyerBalance calls made in ConvertToModels afterwards
			// read updated values.
			buyersBalances.UpdateBalances();
		}
	}
}
