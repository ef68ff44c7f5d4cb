/*
 * Drives the print-template data providers, the converter, the template commands and nutrition
 * formatting, and checks the template models they build. A provider is either built from records
 * plus properties and converted at once with ConvertToModels, or built empty and then given list
 * records with SetServerRecords, loaded with FillData and converted. The fixtures form one small
 * graph of a department, two stores, two products and one container, with figures picked so
 * derived values can be checked by hand. The document service and price-list repository are
 * static, so they are emptied around every test.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Brarovo.Common;
using Brarovo.Common.Localization;
using Brarovo.Common.Models;
using Brarovo.Common.Models.Records;
using Brarovo.Data;
using Brarovo.UI.PrintTemplates.Core;
using Brarovo.UI.PrintTemplates.Core.Api;
using Brarovo.UI.PrintTemplates.Core.Commands;
using Brarovo.UI.PrintTemplates.Core.Converter;
using Brarovo.UI.PrintTemplates.Core.Interfaces;
using Brarovo.UI.PrintTemplates.Core.Providers;
using Brarovo.UI.PrintTemplates.Models.Documents.IncomingInvoice;
using Brarovo.UI.PrintTemplates.Models.Documents.IncomingReturnedInvoice;
using Brarovo.UI.PrintTemplates.Models.Documents.InternalTransfer;
using Brarovo.UI.PrintTemplates.Models.Documents.OutgoingInvoice;
using Brarovo.UI.PrintTemplates.Models.Documents.Production;
using Brarovo.UI.PrintTemplates.Models.Documents.ReturnedInvoice;
using Brarovo.UI.PrintTemplates.Models.Documents.SalesInvoice;
using Brarovo.UI.PrintTemplates.Models.Reports.GoodsMove;
using Brarovo.UI.PrintTemplates.Models.Reports.MenuReport;
using Xunit;
using Container = Brarovo.Data.Container;

namespace Brarovo.Tests
{
    /// <summary>
    /// Print templates core. The tests share the back-office server stand-in: one collection, run one by one.
    /// </summary>
    [Collection("Back-office server")]
    public class PrintTemplatesTests : IDisposable
    {
        /// <summary>
        /// Serves as both the document date and the price-list date. Balances reports a balance
        /// only for this exact moment, so any other date yields 0.
        /// </summary>
        private static readonly DateTime Date = new DateTime(2026, 3, 2, 10, 0, 0);
        /// <summary>
        /// Parent of both stores, so sale prices for lines in either store are looked up in this
        /// department. Its JurPerson parent reappears as Department.JurPerson in the menu model.
        /// </summary>
        private readonly DepartmentEntity department;
        private readonly Store kitchen;
        private readonly Store bar;
        /// <summary>
        /// Supplier on the incoming and returned fixtures. Tests add entries to its
        /// SupplierProducts map to get a supplier-side product name.
        /// </summary>
        private readonly User supplier = new User { Name = N("Fresh Farms") };
        /// <summary>
        /// Its name matches the one Balances checks, so as a buyer it gets the −120 balance.
        /// </summary>
        private readonly User cafe = new User { Name = N("Cafe") };
        /// <summary>
        /// Holds five units per container: 50 kg of potatoes make 10 containers, and 10 kg make 2.
        /// </summary>
        private readonly Container bag = new Container { Name = "Bag", Count = 5 };
        private readonly Product potatoes;
        /// <summary>
        /// Has no group and no container, so its container count equals its amount (12). Several
        /// tests give it a group, type or nutrition; that change lasts only for the instance of
        /// that one test.
        /// </summary>
        private readonly Product juice = new Product { Name = N("Juice"), MainUnit = new MeasureUnit { Name = N("l") } };

        /// <summary>
        /// Empties the shared stores first in case an earlier test left data behind. It then builds
        /// the fixtures that read other instance fields, which C# field initializers cannot do.
        /// Items name the bag only by bag.Id, and this product's container list is where that id is
        /// registered.
        /// </summary>
        public PrintTemplatesTests()
        {
            Dispose();
            department = new DepartmentEntity { Name = N("Centre"), Parent = new JurPerson { Name = N("Brarovo LLC") } };
            kitchen = new Store { Name = N("Kitchen"), Parent = department };
            bar = new Store { Name = N("Bar"), Parent = department };
            potatoes = new Product { Name = N("Potatoes"), Parent = new ProductGroup { Name = N("Vegetables") }, MainUnit = new MeasureUnit { Name = N("kg") } };
            potatoes.Containers.Add(bag);
        }

        /// <summary>
        /// xUnit calls this after each test, and the constructor calls it before. Without it, saved
        /// documents and price items from one test would leak into the next through the static
        /// stores.
        /// </summary>
        public void Dispose()
        {
            ServiceClientFactory.DocumentService.Clear();
            PriceListItemRepositoryInstance.INSTANCE.Clear();
        }

        /// <summary>
        /// Localizable names hold the plain text the assertions compare with; Balances reads it
        /// back through NameLocal.
        /// </summary>
        private static LocalizableName N(string text) => new LocalizableName(text);

        /// <summary>
        /// Asserts that exactly one model comes out and that it is of type T itself, then returns
        /// it. Assert.IsType rejects subclasses.
        /// </summary>
        private static T Single<T>(ITemplateDataProvider provider) => Assert.IsType<T>(Assert.Single(provider.ConvertToModels()));

        /// <summary>
        /// Builds the single list record that a saved-document provider receives; the record points
        /// at the document by Id and DocumentType. Callers pass a subclass instance when the
        /// provider also reads a caption from the record. Otherwise the empty ListRecord is used.
        /// </summary>
        private static List<AbstractDocumentListRecord> Listed(AbstractDocument document, AbstractDocumentListRecord record = null)
        {
            record = record ?? new ListRecord();
            record.DocumentID = document.Id;
            record.Type = document.DocumentType;
            return new List<AbstractDocumentListRecord> { record };
        }

        /// <summary>
        /// Ten bags at 4.4 each give Sum 44. Adding 10 % to 40 without VAT also gives 44, so the
        /// model shows PriceWithoutVat 4 (40 over 10 bags) and NdsSum 4. These figures treat Price
        /// as a price per bag.
        /// </summary>
        private T Potatoes<T>() where T : AbstractInvoiceItem, new() =>
            new T { Product = potatoes, Store = kitchen, Amount = 50, ContainerId = bag.Id, Price = 4.4m, Sum = 44, SumWithoutNds = 40, NdsPercent = 10, DiscountSum = 1 };

        /// <summary>
        /// Twelve litres at 1.2 give 14.4. Adding 20 % to 12 without VAT also gives 14.4, so NdsSum
        /// is 2.4. No container is set.
        /// </summary>
        private T Juice<T>() where T : AbstractInvoiceItem, new() =>
            new T { Product = juice, Store = bar, Amount = 12, Price = 1.2m, Sum = 14.4m, SumWithoutNds = 12, NdsPercent = 20 };

        /// <summary>
        /// Wraps each item in an InvoiceRecord tied to the supplier and to a new binding list of
        /// its own.
        /// </summary>
        private List<InvoiceRecord> Records(params AbstractInvoiceItem[] items) =>
            items.Select(item => new InvoiceRecord(item, supplier, new BindingList<InvoiceRecord>())).ToList();

        /// <summary>
        /// A returned line of 10 kg in 2 bags at 11 per bag. The sum is 22, made of 20 without VAT
        /// plus 2 VAT, so PriceWithoutVat is 20 / 2 = 10. Stock goes from 12 to 2, and only a total
        /// cost of 15 is given.
        /// </summary>
        private AbstractInvoiceRecord ReturnedRecord() => new AbstractInvoiceRecord
        {
            InvoiceProduct = potatoes, RecordStore = kitchen, ProductContainer = bag, AmountInMeasureUnit = 10, AmountInContainer = 2,
            Price = 11, RecordSum = 22, SumWithoutNDS = 20, NDSPercent = 10, NDSSum = 2, RecordDiscount = 1, CostPriceSummary = 15, RemainsBefore = 12, RemainsAfter = 2
        };

        /// <summary>
        /// One moved potato line. Its whole cost is costForOne × amount, and stock before the move
        /// is fixed at 30 in the source and 1 in the destination. For Moved(10, 2): 2 bags, a whole
        /// cost of 20 and a cost of 10 per bag.
        /// </summary>
        private List<IncomingDocumentRecord> Moved(decimal amount, decimal costForOne) => new List<IncomingDocumentRecord>
        {
            new IncomingDocumentRecord(new IncomingDocumentItem { Product = potatoes, Amount = amount, ContainerId = bag.Id })
            {
                CostForOne = costForOne, CostWhole = costForOne * amount, RestInStoreFromBefore = 30, RestInStoreToBefore = 1
            }
        };

        /// <summary>
        /// Used by Listed when a test needs no caption on the list record.
        /// </summary>
        private sealed class ListRecord : AbstractDocumentListRecord
        {
        }

        /// <summary>
        /// Answers −120 only for a buyer whose NameLocal is "Cafe" at exactly Date. It counts
        /// UpdateBalances calls, so tests can see how often a provider refreshes balances.
        /// </summary>
        private sealed class Balances : IBuyersBalances
        {
            public int Updates { get; private set; }

            public decimal GetBuyerBalance(User buyer, DateTime date) => buyer.NameLocal == "Cafe" && date == Date ? -120m : 0m;

            public void UpdateBalances() => Updates++;
        }

        /// <summary>
        /// A settable menu report line whose values the menu model is expected to carry.
        /// </summary>
        private sealed class MenuRecord : IMenuReportRecord
        {
            public ProductSizeKey ProductSizeKey { get; set; }
            public string ScheduleName { get; set; }
            public string SchedulePeriods { get; set; }
            public decimal Price { get; set; }
            public decimal NextPrice { get; set; }
            public DateTime? NextPriceDate { get; set; }
            public string DocumentNumber { get; set; }
        }

        /// <summary>
        /// Report options for the menu provider: date, department, price category and schedule
        /// names.
        /// </summary>
        private sealed class MenuProperties : IMenuReportProperties
        {
            public DateTime Date { get; set; }
            public ClientPriceCategory UserSelectedPriceCategory { get; set; }
            public DepartmentEntity SelectedDepartment { get; set; }
            public string ScheduleNames { get; set; }
        }

        [Fact]
        public void IncomingInvoiceModelHasPropertiesItemsSalePricesAndSumTotal()
        {
            // Maps potatoes to a supplier-side product, which the model shows as SupplierProduct.
            supplier.SupplierProducts[potatoes] = new Product { Name = N("Farm potatoes") };
            // The juice price starts a day before the document date and still applies on that
            // date. Potatoes get no price, so their sale price is 0.
            PriceListItemRepositoryInstance.INSTANCE.Add(new PriceListItem { Product = juice, Department = department, DateFrom = Date.AddDays(-1), Price = 3.5m });
            var potatoItem = Potatoes<IncomingInvoiceItem>();
            // ActualAmount (49) is carried separately from the ordered Amount (50).
            potatoItem.ActualAmount = 49;
            var records = Records(potatoItem, Juice<IncomingInvoiceItem>());
            // An evaluative cost price is passed on as evaluable together with its value, and the
            // model then has no CostPriceSum.
            records[0].CostPrice = new EvaluableDecimalValue { Evaluative = true, Value = 0.8m };
            // ChangeBefore and ChangeAfter become AmountBefore 3 and AmountAfter 53.
            records[0].ChangeBefore = 3;
            records[0].ChangeAfter = 53;
            var properties = new IncomingInvoiceProperties { Number = "IN-1", Date = Date, Supplier = supplier, DateFrom = Date.AddDays(-2) };

            var model = Single<ModelIncomingInvoice>(new IncomingInvoiceDataProvider(records, properties, false));

            Assert.Equal("IN-1", model.Properties.Number);
            Assert.Equal("Fresh Farms", model.Properties.Supplier.Name);
            Assert.Equal(Date.AddDays(-2), model.Properties.DateFrom);
            Assert.Equal(DateTime.MaxValue, model.Properties.DateDue);
            // 58.4 is 44 + 14.4, the two line sums.
            Assert.Equal(58.4m, model.Properties.SumTotal);
            var potato = model.Items[0];
            Assert.Equal(new[] { "Potatoes", "Vegetables", "Kitchen", "Bag", "kg", "Farm potatoes" },
                new[] { potato.Product.Name, potato.Product.Parent.Name, potato.Store.Name, potato.Container.Name, potato.MainUnit.Name, potato.SupplierProduct.Name });
            Assert.Equal(new[] { 50m, 49m, 10m, 4.4m, 4m, 44m, 40m, 10m, 4m, 1m, 3m, 53m, 0m },
                new[] { potato.Amount, potato.ActualAmount, potato.ContainerCount, potato.SumContainer, potato.PriceWithoutVat, potato.SumTotal, potato.SumWithoutNds,
                    potato.NdsPercent, potato.NdsSum, potato.Discount, potato.AmountBefore, potato.AmountAfter, potato.ProductSalePrice });
            Assert.True(potato.CostPrice.IsEvaluable);
            Assert.Equal(0.8m, potato.CostPrice.Value);
            Assert.Null(potato.CostPriceSum);
            // Juice has no container, so its container count is its amount.
            Assert.Equal(12m, model.Items[1].ContainerCount);
            Assert.Equal(3.5m, model.Items[1].ProductSalePrice);
            var storeless = Juice<IncomingInvoiceItem>();
            // Without a store, the expected sale price is 0 even though a juice price exists in
            // the department.
            storeless.Store = null;
            Assert.Equal(0m, Single<ModelIncomingInvoice>(new IncomingInvoiceDataProvider(Records(storeless), new IncomingInvoiceProperties { Date = Date }, false)).Items.Single().ProductSalePrice);
        }

        [Fact]
        public void OutgoingInvoiceModelHasBuyerBalanceAndSizePriceAndBeforeBuildUpdatesBalances()
        {
            var large = new ProductSize { Name = N("Large") };
            // Two juice prices exist in the department: 3 without a size and 4 for Large. The
            // Large line must pick 4.
            PriceListItemRepositoryInstance.INSTANCE.Add(new PriceListItem { Product = juice, Department = department, DateFrom = Date, Price = 3 });
            PriceListItemRepositoryInstance.INSTANCE.Add(new PriceListItem { Product = juice, ProductSize = large, Department = department, DateFrom = Date, Price = 4 });
            var item = Juice<OutgoingInvoiceItem>();
            item.ProductSize = large;
            item.Comment = "chilled";
            var balances = new Balances();
            var properties = new OutgoingInvoiceProperties { Number = "OUT-1", Date = Date, Buyer = cafe, BuyerType = new CounteragentType("CLIENT"), DefaultStore = bar };
            var provider = new OutgoingInvoiceDataProvider(Records(item), properties, balances, false);

            // BeforeBuildReport is the step that refreshes balances: after it and one conversion,
            // Updates is 1.
            provider.BeforeBuildReport();
            var model = Single<ModelOutgoingInvoice>(provider);

            Assert.Equal(1, balances.Updates);
            // The balance is −120 because the buyer is cafe and the date is Date.
            Assert.Equal(-120m, model.Properties.BuyerBalance);
            Assert.Equal("CLIENT", model.Properties.BuyerType.Name);
            Assert.Equal("Bar", model.Properties.DefaultStore.Name);
            Assert.Equal(14.4m, model.Properties.SumTotal);
            var modelItem = Assert.Single(model.Items);
            Assert.Equal("Large", modelItem.ProductSize.Name);
            Assert.Equal("chilled", modelItem.Comment);
            Assert.Equal(4m, modelItem.ProductSalePrice);
            // 2.4 is 14.4 − 12.
            Assert.Equal(2.4m, modelItem.NdsSum);
            // With neither a line store nor a default store, the expected price falls to 0.
            item.Store = null;
            properties.DefaultStore = null;
            Assert.Equal(0m, Single<ModelOutgoingInvoice>(new OutgoingInvoiceDataProvider(Records(item), properties, balances, false)).Items.Single().ProductSalePrice);
        }

        [Fact]
        public void InternalTransferModelHasStoresRemainsAndCosts()
        {
            var properties = new InternalTransferProperties { Number = "T-1", Date = Date, StoreFrom = kitchen, StoreTo = bar, Conception = new Conception { Name = N("Main"), Code = "1" } };

            // Moved(10, 2) means 10 kg in 2 bags, at a cost of 2 per kg and 10 per bag, 20 in all.
            // Stock before the move is 30 in the source and 1 in the destination.
            var model = Single<ModelInternalTransfer>(new InternalTransferDataProvider(Moved(10, 2), properties, false));

            Assert.Equal(new[] { "T-1", "Kitchen", "Bar", "Main" },
                new[] { model.Properties.Number, model.Properties.StoreFrom.Name, model.Properties.StoreTo.Name, model.Properties.Conception.Name });
            var item = Assert.Single(model.Items);
            Assert.Equal(new[] { 10m, 2m, 10m, 30m, 1m, 2m, 20m, 20m },
                new[] { item.Amount, item.ContainerCount, item.SumContainer, item.AmountFrom, item.AmountTo, item.CostPrice.Value, item.CostPriceSum.Value, item.SumTotal });
            // Cost prices that come from moved records are not marked evaluable.
            Assert.False(item.CostPrice.IsEvaluable);
            Assert.Equal(20m, model.Properties.SumTotal);
        }

        [Fact]
        public void ProductionModelHasStoresItemsAndCostTotal()
        {
            // Two lines: 5 × 3 = 15 and 1 × 4 = 4, so the total is 19. Both lines start from a
            // source stock of 30.
            var records = Moved(5, 3).Concat(Moved(1, 4)).ToList();

            var model = Single<ModelProduction>(new ProductionDataProvider(records, new ProductionProperties { Number = "P-1", StoreFrom = kitchen, StoreTo = bar }, false));

            Assert.Equal("Kitchen", model.Properties.StoreFrom.Name);
            Assert.Equal("Bar", model.Properties.StoreTo.Name);
            Assert.Equal(new[] { 15m, 4m }, model.Items.Select(item => item.SumTotal));
            Assert.Equal(new[] { 30m, 30m }, model.Items.Select(item => item.AmountFrom));
            Assert.Equal(19m, model.Properties.SumTotal);
        }

        [Fact]
        public void ReturnedInvoiceModelHasInvoiceAccountAndItemSums()
        {
            // InvoiceText becomes the model's Invoice.
            var properties = new ReturnedInvoiceProperties { Number = "R-1", Date = Date, Supplier = supplier, InvoiceText = "IN-1", AccountTo = new Account { Name = N("Payables") } };

            var model = Single<ModelReturnedInvoice>(new ReturnedInvoiceDataProvider(new List<AbstractInvoiceRecord> { ReturnedRecord() }, properties, false));

            Assert.Equal(new[] { "R-1", "IN-1", "Payables", "Fresh Farms" },
                new[] { model.Properties.Number, model.Properties.Invoice, model.Properties.AccountTo.Name, model.Properties.Supplier.Name });
            // Figures follow ReturnedRecord, and the cost total maps to CostPriceSum. With no unit
            // cost given, CostPrice is expected to stay null.
            var item = Assert.Single(model.Items);
            Assert.Equal(new[] { 10m, 2m, 10m, 11m, 22m, 2m, 15m, 12m, 2m, 1m },
                new[] { item.Amount, item.ContainerCount, item.PriceWithoutVat, item.SumContainer, item.SumTotal, item.NdsSum, item.CostPriceSum.Value, item.AmountBefore, item.AmountAfter, item.Discount });
            Assert.Equal("Kitchen", item.Store.Name);
            Assert.Null(item.CostPrice);
            Assert.Equal(22m, model.Properties.SumTotal);
        }

        [Fact]
        public void IncomingReturnedInvoiceModelHasCommonPropertiesIncomePricesAndValidLocalTaxes()
        {
            var record = ReturnedRecord();
            record.IncomePricePerUnit = 4;
            record.IncomePriceSum = 40;
            record.LocalTax1 = new LocalTaxInfo { Percent = 5, Sum = 1.1m, VatPercent = 20, VatSum = 0.22m };
            // A default LocalTaxInfo counts as no tax, so the model's LocalTax2 is null. LocalTax3
            // is also null, since it was never set.
            record.LocalTax2 = new LocalTaxInfo();
            var properties = new IncomingReturnedInvoiceProperties { Number = "IR-1", Supplier = cafe, RevenueAccount = new Account { Name = N("Revenue") } };

            var model = Single<ModelIncomingReturnedInvoice>(new IncomingReturnedInvoiceDataProvider(new List<AbstractInvoiceRecord> { record }, properties, false));

            // Common properties are filled during conversion with the current OS user and a print
            // date.
            Assert.Equal(Environment.UserName, model.CommonReportProperties.UserName);
            Assert.NotEqual(default(DateTime), model.CommonReportProperties.PrintDate);
            Assert.Equal("Revenue", model.Properties.RevenueAccount.Name);
            var item = Assert.Single(model.Items);
            Assert.Equal(new[] { 4m, 40m, 5m, 1.1m, 20m, 0.22m },
                new[] { item.IncomePricePerUnit, item.IncomePriceSum, item.LocalTax1.Percent, item.LocalTax1.Sum, item.LocalTax1.VatPercent, item.LocalTax1.VatSum });
            Assert.Null(item.LocalTax2);
            Assert.Null(item.LocalTax3);
            // The total is the record sum, 22.
            Assert.Equal(22m, model.Properties.SumTotal);
        }

        [Fact]
        public void SalesInvoiceModelHasCommonPropertiesAccountsAndLocalTaxes()
        {
            var item = Potatoes<SalesDocumentItem>();
            // 0.88 is 2 % of the 44 line sum.
            item.LocalTaxInfo1 = new LocalTaxInfo { Percent = 2, Sum = 0.88m };
            // The account type's value reaches the model as Type.Value.
            var revenue = new Account { Name = N("Sales"), Type = new AccountType("INCOME", null) };
            var properties = new SalesInvoiceProperties { Number = "S-1", Date = Date, DefaultStore = kitchen, AccountRevenue = revenue };

            var model = Single<ModelSalesInvoice>(new SalesInvoiceDataProvider(Records(item), properties, false));

            Assert.Equal(Environment.UserName, model.CommonReportProperties.UserName);
            Assert.Equal("INCOME", model.Properties.AccountRevenue.Type.Value);
            Assert.Equal("Kitchen", model.Properties.DefaultStore.Name);
            var modelItem = Assert.Single(model.Items);
            // ContainerCount 10 comes from 50 kg in 5-unit bags, and NdsSum 4 from 44 − 40.
            Assert.Equal(new[] { 10m, 44m, 4m, 0.88m }, new[] { modelItem.ContainerCount, modelItem.SumTotal, modelItem.NdsSum, modelItem.LocalTaxInfo1.Sum });
            Assert.Null(modelItem.LocalTaxInfo2);
            Assert.Equal(44m, model.Properties.SumTotal);
        }

        [Fact]
        public void GoodsMoveReportModelHasEachOfTheEightCells()
        {
            // Each cell n has Amount n, Nds n / 10 and Sum n × 10, so a wrong cell mapping shows
            // up as a wrong number. For example, Sale (3) has Nds 0.3.
            Func<decimal, GoodsMoveRecord.DataContainer> cell = n => new GoodsMoveRecord.DataContainer { Amount = n, Nds = n / 10, Sum = n * 10 };
            // InventoryShortage sets only Amount, so its Sum stays 0. RemainsEnd is null and must
            // stay null rather than become an empty cell.
            var record = new GoodsMoveRecord
            {
                Product = potatoes, SalePrice = 2, RemainsStart = cell(1), Invoice = cell(2), Sale = cell(3), Transfer = cell(4), Writeoff = cell(5),
                InventoryExcess = cell(6), InventoryShortage = new GoodsMoveRecord.DataContainer { Amount = 7 }, RemainsEnd = null
            };
            // The Stores collection initializer adds kitchen and then bar to the list the
            // properties already hold, and the model keeps that order.
            var properties = new GoodsMoveReportProperties { DateFrom = Date.AddDays(-7), DateTo = Date, Category = new ProductCategory { Name = N("Food") }, Stores = { kitchen, bar } };

            var model = Single<ModelGoodsMoveReport>(new GoodsMoveReportDataProvider(new List<GoodsMoveRecord> { record }, properties));

            Assert.Equal(new[] { "Kitchen", "Bar" }, model.Properties.Stores.Select(store => store.Name));
            Assert.Equal("Food", model.Properties.Category.Name);
            var item = Assert.Single(model.Items);
            var cells = new[] { item.RemainsStart, item.Invoice, item.Sale, item.Transfer, item.Writeoff, item.InventoryExcess, item.InventoryShortage };
            Assert.Equal(new[] { 1m, 2m, 3m, 4m, 5m, 6m, 7m }, cells.Select(c => c.Amount));
            Assert.Equal(new[] { 10m, 20m, 30m, 40m, 50m, 60m, 0m }, cells.Select(c => c.Sum));
            Assert.Equal(0.3m, item.Sale.Nds);
            Assert.Null(item.RemainsEnd);
            Assert.Equal(2m, item.SalePrice);
            // The record holds no unit; kg comes from the product.
            Assert.Equal("kg", item.MainUnit.Name);
        }

        [Fact]
        public void MenuReportModelShowsTheNearestReportedGroupOutcomesAndNextPrices()
        {
            // Only Drinks is flagged for the report. Juice sits in Juices under Drinks, and the
            // model's Group is Drinks, the nearest flagged ancestor. Potatoes' group Vegetables is
            // not flagged, so their Group is null.
            var drinks = new ProductGroup { Name = N("Drinks"), IncludeInReportExt = true };
            juice.Parent = new ProductGroup { Name = N("Juices"), Parent = drinks };
            juice.Type = new ProductType("GOODS", true);
            juice.SourceNature = new SourceNature { TwoLettersCode = "ES", ThreeLettersCode = "ESP" };
            // The potato line has a next price but no date, so the model drops the price to 0 and
            // sets NextPriceDate to DateTime.MaxValue. Juice keeps its next price of 4 with its
            // date.
            var records = new List<IMenuReportRecord>
            {
                new MenuRecord { ProductSizeKey = new ProductSizeKey(juice, null), ScheduleName = "Lunch", Price = 3, NextPrice = 4, NextPriceDate = Date.AddDays(7), DocumentNumber = "PL-1" },
                new MenuRecord { ProductSizeKey = new ProductSizeKey(potatoes, null), Price = 1, NextPrice = 9 }
            };
            var properties = new MenuProperties { Date = Date, SelectedDepartment = department, UserSelectedPriceCategory = new ClientPriceCategory { Name = N("Staff") }, ScheduleNames = "Lunch" };
            // Outcome text per product. Potatoes have no entry and get an empty string.
            var outcomes = new Dictionary<Product, string> { [juice] = "0.25 l" };

            var model = Single<ModelMenuReport>(new MenuReportDataProvider(records, properties, outcomes));

            Assert.Equal(new[] { "Centre", "Brarovo LLC", "Staff", "Lunch" },
                new[] { model.Properties.Department.Name, model.Properties.Department.JurPerson.Name, model.Properties.PriceCategory.Name, model.Properties.Schedules });
            var juiceItem = model.Items[0];
            Assert.Equal(new[] { "Drinks", "Juices", "0.25 l", "GOODS", "ES", "ESP", "PL-1" },
                new[] { juiceItem.Group.Name, juiceItem.Product.Parent.Name, juiceItem.ProductOut, juiceItem.Type.Value, juiceItem.SourceNature.TwoLettersCode, juiceItem.SourceNature.ThreeLettersCode, juiceItem.DocumentNumber });
            Assert.Equal(4m, juiceItem.NextPrice);
            Assert.Equal(Date.AddDays(7), juiceItem.NextPriceDate);
            var potatoItem = model.Items[1];
            Assert.Null(potatoItem.Group);
            Assert.Equal(string.Empty, potatoItem.ProductOut);
            Assert.Equal(0m, potatoItem.NextPrice);
            Assert.Equal(DateTime.MaxValue, potatoItem.NextPriceDate);
        }

        [Fact]
        public void SavedDocumentsComeFromTheServerWithItemCostsAndMissingCostsStayZero()
        {
            var document = new ProductionDocument { DocumentNumber = "P-7", DateIncoming = Date, StoreFrom = kitchen, StoreTo = bar };
            var costed = new IncomingDocumentItem { Product = potatoes, Amount = 3 };
            document.DocItems.Add(costed);
            document.DocItems.Add(new IncomingDocumentItem { Product = juice, Amount = 2 });
            // Costs are passed alongside the document, keyed by item Id. Only the potato line gets
            // a whole cost (7); juice gets none.
            ServiceClientFactory.DocumentService.SaveDocument(document, new Dictionary<Guid, decimal> { [costed.Id] = 7 });
            // A provider built without arguments takes its data from the server. SetServerRecords
            // names the documents, FillData loads them, and only after that does ConvertToModels
            // have anything to convert.
            var provider = new ProductionDataProvider();
            provider.SetServerRecords(Listed(document));

            provider.FillData();
            var model = Single<ModelProduction>(provider);

            Assert.Equal("P-7", model.Properties.Number);
            Assert.Equal(Date, model.Properties.Date);
            Assert.Equal("Kitchen", model.Properties.StoreFrom.Name);
            // 2.33 is 7 / 3 rounded to two places. Juice's missing cost yields 0 for both the unit
            // cost and the line cost, not an error.
            Assert.Equal(new[] { 2.33m, 0m }, model.Items.Select(item => item.CostPrice.Value));
            Assert.Equal(new[] { 7m, 0m }, model.Items.Select(item => item.CostPriceSum.Value));
            // The total counts only the costed line, 7.
            Assert.Equal(7m, model.Properties.SumTotal);
        }

        [Fact]
        public void SavedDocumentsOfAnotherTypeAreSkipped()
        {
            var transfer = new InternalTransfer { DocumentNumber = "T-9", DateIncoming = Date, StoreFrom = kitchen, StoreTo = bar };
            ServiceClientFactory.DocumentService.SaveDocument(transfer, null);
            var production = new ProductionDataProvider();
            // Both providers get the same transfer record. The production provider skips it by
            // type and yields no model, while the transfer provider yields one.
            production.SetServerRecords(Listed(transfer));
            var transfers = new InternalTransferDataProvider();
            transfers.SetServerRecords(Listed(transfer));

            production.FillData();
            transfers.FillData();

            Assert.Empty(production.ConvertToModels());
            Assert.Equal("T-9", Single<ModelInternalTransfer>(transfers).Properties.Number);
        }

        [Fact]
        public void SavedInvoicesFillTheirPropertiesAndRecordsFromTheDocuments()
        {
            var revenue = new Account { Name = N("Revenue") };
            var incoming = new IncomingInvoice { DocumentNumber = "IN-2", DateIncoming = Date, Supplier = supplier, Invoice = "INV 77", JurPerson = new JurPerson { Iban = "DE89", SwiftBic = "FARMDE" } };
            incoming.Items.Add(Potatoes<IncomingInvoiceItem>());
            incoming.Items.Add(Juice<IncomingInvoiceItem>());
            var outgoing = new OutgoingInvoice
            {
                DocumentNumber = "OUT-2", DateIncoming = Date, Supplier = cafe, RevenueAccount = revenue, ManualPaymentDate = Date.AddDays(5),
                RevenueDebitAccount = new Account { Type = new AccountType("DEBTS_OF_GUESTS", new CounteragentType("CLIENT")) }
            };
            outgoing.Items.Add(Juice<OutgoingInvoiceItem>());
            var returned = new ReturnedInvoice { DocumentNumber = "R-2", DateIncoming = Date, Supplier = supplier };
            returned.Items.Add(Potatoes<ReturnedInvoiceItem>());
            var incomingReturned = new IncomingReturnedInvoice { DocumentNumber = "IR-2", DateIncoming = Date, Supplier = cafe, RevenueAccount = revenue };
            var incomingReturnedItem = Juice<IncomingReturnedInvoiceItem>();
            incomingReturnedItem.IncomePrice = 0.5m;
            incomingReturnedItem.LocalTaxInfo1 = new LocalTaxInfo { Percent = 5, Sum = 0.7m };
            incomingReturned.Items.Add(incomingReturnedItem);
            var sales = new SalesDocument { DocumentNumber = "S-2", DateIncoming = Date, RevenueAccount = revenue };
            sales.Items.Add(Potatoes<SalesDocumentItem>());
            // All five documents are saved before any provider runs, so each provider finds its
            // own document in the shared service by the id in its list record.
            foreach (var document in new AbstractDocument[] { incoming, outgoing, returned, incomingReturned, sales })
                ServiceClientFactory.DocumentService.SaveDocument(document, null);

            var incomingProvider = new IncomingInvoiceDataProvider();
            incomingProvider.SetServerRecords(Listed(incoming));
            incomingProvider.FillData();
            var incomingModel = Single<ModelIncomingInvoice>(incomingProvider);
            // ListOfStores names both line stores, Bar before Kitchen, although the kitchen line
            // comes first. Iban and SwiftBic come from the invoice's JurPerson. RegistrationNumber
            // is unset, and both null and empty are accepted.
            Assert.Equal(new[] { "IN-2", "Bar, Kitchen", "INV 77", "DE89", "FARMDE", string.Empty },
                new[] { incomingModel.Properties.Number, incomingModel.Properties.ListOfStores, incomingModel.Properties.InvoiceText, incomingModel.Properties.Iban, incomingModel.Properties.SwiftBic, incomingModel.Properties.RegistrationNumber ?? string.Empty });
            Assert.Equal(58.4m, incomingModel.Properties.SumTotal);

            // The Balances instance given here supplies the −120 buyer balance.
            var outgoingProvider = new OutgoingInvoiceDataProvider(new Balances());
            outgoingProvider.SetServerRecords(Listed(outgoing));
            outgoingProvider.FillData();
            var outgoingModel = Single<ModelOutgoingInvoice>(outgoingProvider);
            // BuyerType comes from the counteragent type of the revenue debit account, and Buyer
            // from the document's Supplier. Iban is empty when no JurPerson is set.
            Assert.Equal(new[] { "CLIENT", "Cafe", "Revenue", "Bar", string.Empty },
                new[] { outgoingModel.Properties.BuyerType.Name, outgoingModel.Properties.Buyer.Name, outgoingModel.Properties.AccountRevenue.Name, outgoingModel.Properties.ListOfStores, outgoingModel.Properties.Iban });
            Assert.Equal(-120m, outgoingModel.Properties.BuyerBalance);
            // PaymentDate is the manual payment date, five days later.
            Assert.Equal(Date.AddDays(5), outgoingModel.Properties.PaymentDate);

            var returnedProvider = new ReturnedInvoiceDataProvider();
            // This provider takes the incoming invoice caption from the list record, not from the
            // document.
            returnedProvider.SetServerRecords(Listed(returned, new ListRecord { IncomingInvoiceCaptionString = "IN-1 of 1 March" }));
            returnedProvider.FillData();
            var returnedModel = Single<ModelReturnedInvoice>(returnedProvider);
            Assert.Equal("IN-1 of 1 March", returnedModel.Properties.Invoice);
            var returnedItem = Assert.Single(returnedModel.Items);
            // The returned line keeps the potato figures: 10 bags, 4.4 per bag and 4 without VAT.
            Assert.Equal(new[] { 50m, 10m, 4.4m, 4m, 44m, 4m, 1m },
                new[] { returnedItem.Amount, returnedItem.ContainerCount, returnedItem.SumContainer, returnedItem.PriceWithoutVat, returnedItem.SumTotal, returnedItem.NdsSum, returnedItem.Discount });

            var incomingReturnedProvider = new IncomingReturnedInvoiceDataProvider();
            // Here the caption comes from OutgoingInvoiceCaption on a list record type of its own.
            incomingReturnedProvider.SetServerRecords(Listed(incomingReturned, new IncomingReturnedInvoiceListRecord { OutgoingInvoiceCaption = "OUT-2" }));
            incomingReturnedProvider.FillData();
            var incomingReturnedModel = Single<ModelIncomingReturnedInvoice>(incomingReturnedProvider);
            Assert.Equal("OUT-2", incomingReturnedModel.Properties.Invoice);
            Assert.Equal("Revenue", incomingReturnedModel.Properties.RevenueAccount.Name);
            var incomingReturnedModelItem = Assert.Single(incomingReturnedModel.Items);
            // IncomePriceSum 6 is 0.5 × 12 l. With no container, the count equals the amount, 12.
            Assert.Equal(new[] { 0.5m, 6m, 0.7m, 12m }, new[] { incomingReturnedModelItem.IncomePricePerUnit, incomingReturnedModelItem.IncomePriceSum, incomingReturnedModelItem.LocalTax1.Sum, incomingReturnedModelItem.ContainerCount });

            var salesProvider = new SalesInvoiceDataProvider();
            salesProvider.SetServerRecords(Listed(sales));
            salesProvider.FillData();
            var salesModel = Single<ModelSalesInvoice>(salesProvider);
            Assert.Equal("Revenue", salesModel.Properties.AccountRevenue.Name);
            // 44 is the sum of the single potato line.
            Assert.Equal(44m, salesModel.Properties.SumTotal);
        }

        [Fact]
        public void SalePricesAreTakenPerDepartmentAndDate()
        {
            // North has no legal entity, and only its own juice price applies to lines stored in
            // it.
            var north = new DepartmentEntity { Name = N("North") };
            var prices = PriceListItemRepositoryInstance.INSTANCE;
            prices.Add(new PriceListItem { Product = juice, Department = department, DateFrom = Date, Price = 3.5m });
            prices.Add(new PriceListItem { Product = juice, Department = north, DateFrom = Date, Price = 5 });
            var northJuice = Juice<IncomingInvoiceItem>();
            northJuice.Store = new Store { Name = N("North store"), Parent = north };
            var provider = new IncomingInvoiceDataProvider(Records(Juice<IncomingInvoiceItem>(), northJuice), new IncomingInvoiceProperties { Date = Date }, false);
            var key = new ProductSizeKey(juice, null);

            // GetPrices takes selectors for department, date, product and size, and it groups
            // prices by the (department, date) pair; here the date selector ignores its record.
            // Two stores in two departments on one date give two groups, each keyed by
            // ProductSizeKey.
            var groups = provider.GetPrices((properties, record) => record.Store.DepartmentEntity, _ => Date, record => record.Product, record => record.Product.DefaultSize);
            Assert.Equal(2, groups.Count);
            // Looking up ProductSizeKey(juice, null) works, so juice's DefaultSize gives a key
            // equal to one with no size.
            Assert.Equal(3.5m, groups[(department, Date)][key]);
            Assert.Equal(5m, groups[(north, Date)][key]);
            // The model picks each line's price from its store's department: 3.5 for the bar and 5
            // for the north store.
            Assert.Equal(new[] { 3.5m, 5m }, Single<ModelIncomingInvoice>(provider).Items.Select(item => item.ProductSalePrice));
        }

        [Fact]
        public void TemplateCommandsShowTheReportsOfTheirTemplates()
        {
            var outgoing = new OutgoingInvoice { DocumentNumber = "OUT-3", DateIncoming = Date, Supplier = cafe, RevenueDebitAccount = new Account { Type = new AccountType("DEBTS", null) } };
            outgoing.Items.Add(Juice<OutgoingInvoiceItem>());
            ServiceClientFactory.DocumentService.SaveDocument(outgoing, null);
            var balances = new Balances();
            // This provider gets records but no FillData call, so the command is expected to load
            // the document itself.
            var saved = new OutgoingInvoiceDataProvider(balances);
            saved.SetServerRecords(Listed(outgoing));
            // A records-based provider and an empty goods move report, which the compound command
            // below shows together.
            var transfer = new InternalTransferDataProvider(Moved(10, 2), new InternalTransferProperties { Number = "T-3", StoreFrom = kitchen, StoreTo = bar }, false);
            var goodsMove = new GoodsMoveReportDataProvider(new List<GoodsMoveRecord>(), new GoodsMoveReportProperties());
            try
            {
                // A command pairs a template package (name and template text) with a provider.
                // Executing it opens a form titled with the package name, whose PropertyGrid shows
                // the model.
                var invoice = new TemplateCommandBase(new TemplatePresenterData(new TemplatePackage("Invoice", "invoice template"), saved));
                invoice.Execute();

                var form = Assert.Single(Application.OpenForms.Cast<Form>());
                Assert.Equal("Invoice", form.Text);
                var model = Assert.IsType<ModelOutgoingInvoice>(form.Controls.OfType<PropertyGrid>().Single().SelectedObject);
                Assert.Equal("OUT-3", model.Properties.Number);
                // The balance refresh ran exactly once during Execute.
                Assert.Equal(1, balances.Updates);
                form.Close();
                // Повторная команда показывает загруженный документ один раз.
                invoice.Execute();
                form = Assert.Single(Application.OpenForms.Cast<Form>());
                Assert.Single(form.Controls.OfType<PropertyGrid>());
                form.Close();

                // The compound command joins the package names with ", " for its text and opens
                // one form per template, in the order given.
                var compound = new TemplateCommandCompound(new[]
                {
                    new TemplatePresenterData(new TemplatePackage("Transfer", "transfer template"), transfer),
                    new TemplatePresenterData(new TemplatePackage("Goods move", "goods move template"), goodsMove)
                });
                Assert.Equal("Transfer, Goods move", compound.Text);
                compound.Execute();

                Assert.Equal(new[] { "Transfer", "Goods move" }, Application.OpenForms.Cast<Form>().Select(f => f.Text));
            }
            finally
            {
                // Closes every form even after a failed assertion, because later checks expect
                // Application.OpenForms to hold only their own forms. ToList copies the collection
                // first, since closing a form removes it from OpenForms while the loop is
                // enumerating it.
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                    form.Close();
            }
        }

        [Fact]
        public void ConverterGivesNullForNullAndConvertsStoresCompaniesTypesAndModifiers()
        {
            // Each converter gives null for null input; ToModelProduct gets all three arguments as
            // null here.
            Assert.Null(ConverterToEntity.ToModelCompany(null));
            Assert.Null(ConverterToEntity.ToModelRateSchedule(null));
            Assert.Null(ConverterToEntity.ToModelCorporated(null));
            Assert.Null(ConverterToEntity.ToModelDateInfo(null));
            Assert.Null(ConverterToEntity.ToModelDayTime(null));
            Assert.Null(ConverterToEntity.ToModelTransactionType(null));
            Assert.Null(ConverterToEntity.ToModelDocumentType(null));
            Assert.Null(ConverterToEntity.ToModelModifier(null));
            Assert.Null(ConverterToEntity.ToModelProduct(null, null, null));

            var corporation = new Corporation { Name = N("Group"), LocalTaxSettings = new LocalTaxSettings { LocalTax1 = new LocalTax { Name = N("City tax") } } };
            var jurPerson = new JurPerson { Name = N("LLC"), Parent = corporation };
            var region = new DepartmentEntity { Name = N("Region"), Parent = jurPerson };
            // Cellar sits in Section, inside Region, inside LLC, inside Group. So the model's
            // DepartmentEntity is Section, its Department is Region, and the local tax is reached
            // through the corporation's tax settings.
            var store = new Store { Name = N("Cellar"), Parent = new DepartmentEntity { Name = N("Section"), Parent = region } }.ToModelStore();
            Assert.Equal(new[] { "Region", "Section", "LLC", "City tax" },
                new[] { store.Department.Name, store.DepartmentEntity.Name, store.DepartmentEntity.JurPerson.Name, store.DepartmentEntity.JurPerson.Corporation.LocalTax1.Name });
            var company = new CompanySetup { LegalName = "Brarovo", JurPerson = jurPerson, Department = region }.ToModelCompany();
            Assert.Equal(new[] { "Brarovo", "LLC", "Region" }, new[] { company.LegalName, company.JurPerson.Name, company.Department.Name });
            Assert.Equal("Group", corporation.ToModelCorporated().Name);
            Assert.NotNull(new RateSchedule().ToModelRateSchedule());
            Assert.Equal(1990, new DateInfo { Day = 1, Month = 2, Year = 1990 }.ToModelDateInfo().Year);
            // DayTime(90) keeps its 90 minutes.
            Assert.Equal(90, new DayTime(90).ToModelDayTime().Minutes);
            var sourceNature = new SourceNature { TwoLettersCode = "RU", ThreeLettersCode = "RUS" }.ToModelSourceNature();
            Assert.Equal(new[] { "RU", "RUS" }, new[] { sourceNature.TwoLettersCode, sourceNature.ThreeLettersCode });
            var transactionType = new TransactionType("INVOICE", "Inv.").ToModelTransactionType();
            Assert.Equal(new[] { "INVOICE", "Inv." }, new[] { transactionType.Name, transactionType.ShortName });
            var documentType = DocumentType.IncomingInvoice.ToModelDocumentType();
            // The document type converts to its constant name and its short name.
            Assert.Equal(new[] { "INCOMING_INVOICE", "Inc. inv." }, new[] { documentType.Name, documentType.ShortName });
            var modifier = new ChoiceBinding { Modifier = new Product { Name = N("Ice") }, MaximumAmount = 3, DefaultAmount = 1, Required = true }.ToModelModifier();
            Assert.Equal("Ice", modifier.Product);
            // MinAmount was never set and is 0. The modifier converts to its product's name.
            Assert.Equal(new[] { 0, 3, 1 }, new[] { modifier.MinAmount, modifier.MaxAmount, modifier.DefaultAmount });
            Assert.True(modifier.Required);
        }

        [Fact]
        public void NutritionComesFromTheSizeWithEnergyInKiloJoulesAndGostFormats()
        {
            // Juice's own nutrition is used only when no size is given.
            juice.NutritionValue = new NutritionValue { EnergyAmount = 45, FatAmount = 0.04m };
            var large = new ProductSize { Name = N("Large"), NutritionValue = new NutritionValue { EnergyAmount = 250, FatAmount = 12.46m, CarbohydrateAmount = 3.45m } };

            // With the Large size given, the size's nutrition replaces the product's.
            var sized = juice.ToModelProduct(large, department);
            var plain = juice.ToModelProduct(null, department);

            // Energy converts at 4.184 kJ per kcal: 250 gives 1046, and 45 gives 188.28.
            Assert.Equal(1046m, sized.EnergyKJouleAmount);
            // RuGOST strings show energy as whole numbers (1046, and 188 from 188.28) and fat
            // 12.46 as 12. Carbohydrate 3.45 shows one decimal and rounds up to 3.5, while the
            // unset fibre and the small fat value (0.04) show 0.0. Expected decimals go through
            // ToString("0.0"), so the separator follows the current culture.
            Assert.Equal(new[] { "250", "1046", "12", 3.5m.ToString("0.0"), 0m.ToString("0.0") },
                new[] { sized.EnergyAmountRuGOST, sized.EnergyKJouleAmountRuGOST, sized.FatAmountRuGOST, sized.CarbohydrateAmountRuGOST, sized.FiberAmountRuGOST });
            Assert.Equal(45m, plain.EnergyAmount);
            Assert.Equal(188.28m, plain.EnergyKJouleAmount);
            Assert.Equal("188", plain.EnergyKJouleAmountRuGOST);
            Assert.Equal(0m.ToString("0.0"), plain.FatAmountRuGOST);
        }
    }
}
