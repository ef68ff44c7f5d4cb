/*
 * Prepares sales documents for printing in two stages that share the Containers map.
 * OnGetDataFromServer takes every SalesDocument from a batch and captures its header in a
 * SalesInvoiceProperties. It wraps each of the document's items in an InvoiceRecord and adds one
 * Containers entry per document. ConvertToModels later turns each entry into a ModelSalesInvoice,
 * with converted entities, per-item local tax data and a running document total.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Brarovo.Common.Models;
using Brarovo.Data;
using Brarovo.Framework.Attributes.JetBrains;
using Brarovo.UI.PrintTemplates.Core.Converter;
using Brarovo.UI.PrintTemplates.Models.Common;
using Brarovo.UI.PrintTemplates.Models.Documents.SalesInvoice;

namespace Brarovo.UI.PrintTemplates.Core.Providers {
    public class SalesInvoiceDataProvider : DocumentTemplateDataProvider<InvoiceRecord, SalesInvoiceProperties> {
        public SalesInvoiceDataProvider() : this(null, null, true) { }

        public SalesInvoiceDataProvider([CanBeNull] List<InvoiceRecord> items, [CanBeNull] SalesInvoiceProperties properties, bool isSavedDocument)
            : base(items, properties, isSavedDocument) { }    

        protected override void OnGetDataFromServer(List<AbstractDocument> documents, Dictionary<Guid, decimal> costs) {
            foreach (var document in documents) {
                // Documents of other types fail the as-cast and add nothing to Containers.
                var invoiceDocument = document as SalesDocument;
                if (invoiceDocument != null) {
                    var properties = new SalesInvoiceProperties {
                        Number = document.DocumentNumber,
                        Date = document.DateIncoming,
                        Conception = document.Conception,
                        Comment = document.Comment,
                        DefaultStore = invoiceDocument.DefaultStore,
                        AccountRevenue = invoiceDocument.RevenueAccount,
                        AccountTo = invoiceDocument.AccountTo
                    };

                    var items = new List<InvoiceRecord>();
                    // One BindingList is created per document, and that same instance is handed to
                    // every InvoiceRecord built for the document, together with the document's
                    // Supplier.
                    var invoiceRecords = new BindingList<InvoiceRecord>();

                    // Only SalesDocumentItem entries become records; other item types are left out
                    // of the printout.
                    foreach (var item in invoiceDocument.Items.OfType<SalesDocumentItem>()) {
                        items.Add(new InvoiceRecord(item, invoiceDocument.Supplier, invoiceRecords));
                    }

                    // The new list object is the dictionary key, so each document gets its own
                    // entry even when two documents hold equal data.
                    Containers.Add(items, properties);
                }
            }
        }

        public override List<IModelTemplate> ConvertToModels() {
            var result = new List<IModelTemplate>();
            // One report model is built per Containers entry, in the dictionary's enumeration
            // order.
            foreach (var keyValuePair in Containers) {
                var reportModel = new ModelSalesInvoice();
                reportModel.CommonReportProperties.Fill();
                var items = keyValuePair.Key;
                var properties = keyValuePair.Value;
                reportModel.Properties.Number = properties.Number;
                reportModel.Properties.Date = properties.Date;
                reportModel.Properties.Conception = properties.Conception.ToModelConception();
                reportModel.Properties.Comment = properties.Comment;
                reportModel.Properties.DefaultStore = properties.DefaultStore.ToModelStore();
                reportModel.Properties.AccountRevenue = properties.AccountRevenue.ToModelAccount();
                reportModel.Properties.AccountTo = properties.AccountTo.ToModelAccount();
                foreach (var item in items) {
                    // Product is converted with the record's own ProductSize and, through the
                    // conditional operator, a null department when Store is null. CostPrice and
                    // CostPriceSum both pass through ToModelEvaluableDecimalValue. In each
                    // LocalTax expression the null-conditional operator short-circuits the whole
                    // chain, so a missing LocalTaxN yields null for that slot without calling the
                    // conversion.
                    var newItem = new ModelSalesInvoiceItem {
                        Product = item.Product.ToModelProduct(item.ProductSize, item.Store?.GetDepartmentEntity()),
                        Store = item.Store.ToModelStore(),
                        Barcode = item.Barcode != null ? item.Barcode.BarcodeContainer.ToModelBarcodeContainer() : null,
                        Container = item.Container.ToModelContainer(),
                        MainUnit = item.Product.MainUnit.ToModelMeasureUnit(),
                        ContainerCount = item.PackageAmount,
                        Amount = item.InCount,
                        SumContainer = item.Price,
                        SumTotal = item.InPrice,
                        SumWithoutNds = item.SummWithoutNDS,
                        NdsPercent = item.Nds,
                        NdsSum = item.NDSSumm,
                        CostPrice = item.CostPrice.ToModelEvaluableDecimalValue(),
                        CostPriceSum = item.CostPriceSummary.ToModelEvaluableDecimalValue(),
                        AmountBefore = item.ChangeBefore,
                        AmountAfter = item.ChangeAfter,
                        Discount = item.Discount,
                        LocalTaxInfo1 = item.LocalTax1?.ValidInfoOrNull.ToModelLocalTaxInfo(),
                        LocalTaxInfo2 = item.LocalTax2?.ValidInfoOrNull.ToModelLocalTaxInfo(),
                        LocalTaxInfo3 = item.LocalTax3?.ValidInfoOrNull.ToModelLocalTaxInfo(),
                        LocalTaxInfo4 = item.LocalTax4?.ValidInfoOrNull.ToModelLocalTaxInfo(),
                        LocalTaxInfo5 = item.LocalTax5?.ValidInfoOrNull.ToModelLocalTaxInfo()
                    };
                    reportModel.Items.Add(newItem);
                    // The invoice total accumulates each item's SumTotal, taken from InPrice;
                    // items of 30 and 45 add 75 to it.
                    reportModel.Properties.SumTotal += newItem.SumTotal;
                }
                result.Add(reportModel);
            }
            return result;
        }
    }
}
