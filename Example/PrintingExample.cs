/*
 * Builds an incoming invoice in memory and turns it into its print model through
 * IncomingInvoiceDataProvider. It prints the model's header and rows to the console, then, when a
 * display is available, runs the template command and reports and closes the windows it opens.
 * Data flows from entities to InvoiceRecord rows and a properties header, then into one provider.
 * That provider serves both ConvertToModels and the template command.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Brarovo.Common.Localization;
using Brarovo.Common.Models;
using Brarovo.Data;
using Brarovo.UI.PrintTemplates.Core;
using Brarovo.UI.PrintTemplates.Core.Commands;
using Brarovo.UI.PrintTemplates.Core.Providers;
using Brarovo.UI.PrintTemplates.Models.Documents.IncomingInvoice;

namespace Brarovo.Example
{
    internal static class PrintingExample
    {
        public static void Run(string[] args)
        {
            // Подразделение с двумя складами, поставщик, два товара и цена продажи сока в прайс-листе.
            var date = new DateTime(2026, 3, 2, 10, 0, 0);
            var department = new DepartmentEntity { Name = new LocalizableName("Main department") };
            // Both stores share one parent department, which is also the department on the juice
            // price list item.
            var kitchen = new Store { Name = new LocalizableName("Kitchen"), Parent = department };
            var bar = new Store { Name = new LocalizableName("Bar"), Parent = department };
            var supplier = new User { Name = new LocalizableName("Fresh Farms Ltd") };
            var potatoes = new Product { Name = new LocalizableName("Potatoes"), MainUnit = new MeasureUnit { Name = new LocalizableName("kg") } };
            // Count 5 matches the name: 50 kg of potatoes in this container makes 10 bags.
            var bag = new Container { Name = "Bag 5 kg", Count = 5 };
            potatoes.Containers.Add(bag);
            var juice = new Product
            {
                Name = new LocalizableName("Orange juice"),
                MainUnit = new MeasureUnit { Name = new LocalizableName("l") },
                NutritionValue = new NutritionValue { EnergyAmount = 45 }
            };
            // Valid from a week before the invoice date, so it is in force on that date; juice is
            // the only product given a sale price.
            PriceListItemRepositoryInstance.INSTANCE.Add(new PriceListItem { Product = juice, Department = department, DateFrom = date.AddDays(-7), Price = 3.5m });

            // Приходная накладная: картофель в мешках на кухню, сок на бар.
            var records = new System.ComponentModel.BindingList<InvoiceRecord>();
            // The row sums agree with their VAT rates. For potatoes, 40 without VAT plus 10% gives
            // 44. For juice, 12 × 1.2 gives 14.4, and 12 plus 20% also gives 14.4.
            var invoiceRecords = new[]
            {
                new IncomingInvoiceItem { Product = potatoes, Store = kitchen, Amount = 50, ContainerId = bag.Id, Price = 4.4m, Sum = 44, SumWithoutNds = 40, NdsPercent = 10 },
                new IncomingInvoiceItem { Product = juice, Store = bar, Amount = 12, Price = 1.2m, Sum = 14.4m, SumWithoutNds = 12, NdsPercent = 20 }
            }.Select(item => new InvoiceRecord(item, supplier, records)).ToList();
            var properties = new IncomingInvoiceProperties
            {
                Number = "IN-0042",
                Date = date,
                Supplier = supplier,
                ListOfStores = invoiceRecords.Select(record => record.Store).Distinct().OrderByNameLocal().AsString()
            };
            var provider = new IncomingInvoiceDataProvider(invoiceRecords, properties, false);

            // Single throws unless the provider yields exactly one model.
            var model = (ModelIncomingInvoice)provider.ConvertToModels().Single();
            Console.WriteLine("Incoming invoice {0} of {1:yyyy-MM-dd} from {2}, stores: {3}",
                model.Properties.Number, model.Properties.Date, model.Properties.Supplier.Name, model.Properties.ListOfStores);
            Console.WriteLine("Sum total: {0}", model.Properties.SumTotal);
            foreach (var item in model.Items)
            {
                Console.WriteLine("  {0} to {1}: {2} {3} = {4} x {5}, price {6} ({7} without VAT), sum {8}, VAT {9}% = {10}, sale price {11}, energy {12} kcal = {13} kJ",
                    item.Product.Name, item.Store.Name, item.Amount, item.MainUnit.Name, item.ContainerCount, item.Container.Name,
                    item.SumContainer, item.PriceWithoutVat, item.SumTotal, item.NdsPercent, item.NdsSum, item.ProductSalePrice,
                    item.Product.EnergyAmountRuGOST, item.Product.EnergyKJouleAmountRuGOST);
            }

            // The forms need a display; without DISPLAY set, the run ends after the console part.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                Console.WriteLine("No display: run under xvfb-run -a to show the template.");
                return;
            }
            // The same provider used above becomes the template's data source.
            var command = new TemplateCommandBase(new TemplatePresenterData(new TemplatePackage("Incoming invoice", "incoming invoice template"), provider));
            Console.WriteLine("Executing template command \"{0}\"", command.Text);
            command.Execute();
            // ToList copies the open forms first, because closing a form changes
            // Application.OpenForms during the loop.
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                var data = form.Controls.OfType<ListBox>().SelectMany(list => list.Items.Cast<object>());
                // Single throws unless each window holds exactly one PropertyGrid among its direct
                // controls.
                var grid = form.Controls.OfType<PropertyGrid>().Single();
                Console.WriteLine("Window \"{0}\" lists: {1}; its grid shows a {2}", form.Text, string.Join(", ", data), grid.SelectedObject.GetType().Name);
                form.Close();
            }
        }
    }
}
