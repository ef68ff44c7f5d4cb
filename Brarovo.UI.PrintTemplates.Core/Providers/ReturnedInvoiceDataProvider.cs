/*
 * Turns returned invoice documents into print models in two stages. OnGetDataFromServer picks the
 * ReturnedInvoice documents out of a batch. It copies each document's header into a
 * ReturnedInvoiceProperties and each of its items into an AbstractInvoiceRecord, then stores the
 * pair in Containers. ConvertToModels then walks Containers and builds one ModelReturnedInvoice
 * per stored pair, converting entities through the ToModel extension methods and totalling the
 * item sums. Documents loaded from the server reach the models only after OnGetDataFromServer has
 * filled Containers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Common.Extensions;
using Brarovo.Common.Models;
using Brarovo.Data;
using Brarovo.Framework.Attributes.JetBrains;
using Brarovo.UI.PrintTemplates.Core.Converter;
using Brarovo.UI.PrintTemplates.Models.Common;
using Brarovo.UI.PrintTemplates.Models.Documents.ReturnedInvoice;
using Brarovo.UI.PrintTemplates.Models.Entity;

namespace Brarovo.UI.PrintTemplates.Core.Providers {
    public class ReturnedInvoiceDataProvider : DocumentTemplateDataProvider<AbstractInvoiceRecord, ReturnedInvoiceProperties> {
        public ReturnedInvoiceDataProvider() : this(null, null, true) { }

        public ReturnedInvoiceDataProvider(
            [CanBeNull] List<AbstractInvoiceRecord> items,
            [CanBeNull] ReturnedInvoiceProperties properties,
            bool isSavedDocument)
            : base(items, properties, isSavedDocument) {
        }

        /// <summary>
        /// Documents that are not ReturnedInvoice fail the as-cast and are skipped. Each matching
        /// document adds exactly one Containers entry, keyed by a freshly created list, so two
        /// documents never collide even when their contents are equal.
        /// </summary>
        protected override void OnGetDataFromServer(List<AbstractDocument> documents, Dictionary<Guid, decimal> costs) {
            foreach (var document in documents) {
                var invoiceDocument = document as ReturnedInvoice;
                if (invoiceDocument != null) {
                    // The incoming invoice caption comes from the ServerRecords entry whose
                    // DocumentID matches the document Id; with no match the text is an empty
                    // string rather than null.
                    var listRecord = ServerRecords.FirstOrDefault(x => x.DocumentID.GetValueOrFakeDefault() == document.Id);
                    var invoiceText = listRecord != null ? listRecord.IncomingInvoiceCaptionString : string.Empty;

                    // JurPerson is optional: when it is null, Iban, SwiftBic and
                    // RegistrationNumber are set to empty strings, so the template receives text
                    // for them in either case.
                    var properties = new ReturnedInvoiceProperties {
                        Number = document.DocumentNumber,
                        Date = document.DateIncoming,
                        Conception = document.Conception,
                        Comment = document.Comment,
                        DefaultStore = invoiceDocument.DefaultStore,
                        InvoiceText = invoiceText,
                        Supplier = invoiceDocument.Supplier,
                        AccountTo = invoiceDocument.AccountTo,
                        Iban = invoiceDocument.JurPerson == null ? string.Empty : invoiceDocument.JurPerson.Iban,
                        SwiftBic = invoiceDocument.JurPerson == null ? string.Empty : invoiceDocument.JurPerson.SwiftBic,
                        RegistrationNumber = invoiceDocument.JurPerson == null ? string.Empty : invoiceDocument.JurPerson.RegistrationNumber
                    };

                    var items = new List<AbstractInvoiceRecord>();

                    // Only ReturnedInvoiceItem entries are kept; items of any other type in Items
                    // do not appear in the printout.
                    foreach (var item in invoiceDocument.Items.OfType<ReturnedInvoiceItem>()) {
                        // NDSSum is derived rather than read: for Sum 120 and SumWithoutNds 100
                        // the record gets NDSSum 20. ProductContainer is looked up on the product
                        // by ContainerId.
                        var record = new AbstractInvoiceRecord {
                            AmountInMeasureUnit = item.Amount,
                            InvoiceProduct = item.Product,
                            NDSPercent = item.NdsPercent.GetValueOrFakeDefault(),
                            Price = item.Price.GetValueOrFakeDefault(),
                            RecordDiscount = item.DiscountSum.GetValueOrFakeDefault(),
                            RecordStore = item.Store,
                            SumWithoutNDS = item.SumWithoutNds.GetValueOrFakeDefault(),
                            RecordSum = item.Sum.GetValueOrFakeDefault(),
                            NDSSum = item.Sum.GetValueOrFakeDefault() - item.SumWithoutNds.GetValueOrFakeDefault(),
                            Item = item,
                            ProductContainer = item.Product.GetContainerById(item.ContainerId.GetValueOrFakeDefault()),
                            CustomsDeclarationNumber = item.CustomsDeclarationNumber
                        };
                        // Amount in containers is the measure-unit amount divided by the container
                        // Count, e.g. 12 units in a container of 6 gives 2. This step relies on
                        // ProductContainer having been set by the initializer above.
                        record.AmountInContainer = record.AmountInMeasureUnit / record.ProductContainer.Count;
                        items.Add(record);
                    }

                    Containers.Add(items, properties);
                }
            }
        }

        /// <summary>
        /// Produces one ModelReturnedInvoice per Containers entry, in the dictionary's enumeration
        /// order, copying the header values and converting entities for the template.
        /// </summary>
        public override List<IModelTemplate> ConvertToModels() {
            var result = new List<IModelTemplate>();

            // для каждого документа
            foreach (var keyValuePair in Containers) {
                var modelInvoice = new ModelReturnedInvoice();
                var items = keyValuePair.Key;
                var properties = keyValuePair.Value;
                modelInvoice.Properties.Number = properties.Number;
                modelInvoice.Properties.Date = properties.Date;
                modelInvoice.Properties.Conception = properties.Conception.ToModelConception();
                modelInvoice.Properties.Comment = properties.Comment;
                modelInvoice.Properties.DefaultStore = properties.DefaultStore.ToModelStore();
                modelInvoice.Properties.AccountTo = properties.AccountTo.ToModelAccount();
                modelInvoice.Properties.Supplier = properties.Supplier.ToModelUser();
                modelInvoice.Properties.Invoice = properties.InvoiceText;
                modelInvoice.Properties.Iban = properties.Iban;
                modelInvoice.Properties.SwiftBic = properties.SwiftBic;
                modelInvoice.Properties.RegistrationNumber = properties.RegistrationNumber;

                //список товаров для каждого документа
                foreach (var item in items) {
                    // Product is converted with its DefaultSize and the store's department entity;
                    // a null Store passes null to the conversion through the conditional operator.
                    // A missing barcode leaves Barcode null. CostPriceSum is built directly as a
                    // non-evaluable value holding CostPriceSummary, whereas CostPrice goes through
                    // ToModelEvaluableDecimalValue.
                    var newItem = new ModelReturnedInvoiceItem {
                        Product = item.Product.ToModelProduct(item.Product.DefaultSize, item.Store?.GetDepartmentEntity()),
                        Store = item.Store.ToModelStore(),
                        Barcode = item.BarCode != null ? item.BarCode.BarcodeContainer.ToModelBarcodeContainer() : null,
                        Container = item.ProductContainer.ToModelContainer(),
                        MainUnit = item.Product.MainUnit.ToModelMeasureUnit(),
                        ContainerCount = item.AmountInContainer,
                        Amount = item.Amount,
                        PriceWithoutVat = item.PriceWithoutVat,
                        SumContainer = item.Price,
                        SumTotal = item.RecordSum,
                        SumWithoutNds = item.SumWithoutNDS,
                        NdsPercent = item.NDSPercent,
                        NdsSum = item.NDSSum,
                        CostPrice = item.CostPrice.ToModelEvaluableDecimalValue(),
                        CostPriceSum = new ModelEvaluableDecimalValue {
                            IsEvaluable = false,
                            Value = item.CostPriceSummary
                        },
                        AmountBefore = item.RemainsBefore,
                        AmountAfter = item.RemainsAfter,
                        Discount = item.RecordDiscount
                    };
                    modelInvoice.Items.Add(newItem);
                    // The document total accumulates each item's SumTotal, which is its RecordSum;
                    // items of 50 and 70 add 120 to it.
                    modelInvoice.Properties.SumTotal += newItem.SumTotal;
                }
                result.Add(modelInvoice);
            }
            return result;
        }
    }
}
