// Stand-in for the Stimulsoft report renderer (Stimulsoft.Report.StiReport), which is not served here.
// It holds the report's name, its template and its data, and renders nothing: Show() opens a plain
// WinForms window titled with the report's name that lists the report's data by name, with a PropertyGrid over the selected one, above its template.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Stimulsoft.Report
{
    public class StiReport
    {
        private readonly List<KeyValuePair<string, object>> data = new List<KeyValuePair<string, object>>();
        private string template;

        public string ReportName { get; set; }

        /// <summary>
        /// Загружает шаблон отчёта из текста.
        /// </summary>
        public void LoadFromString(string reportTemplate)
        {
            template = reportTemplate;
        }

        /// <summary>
        /// Регистрирует данные отчёта под именем.
        /// </summary>
        public void RegData(string name, object value)
        {
            data.Add(new KeyValuePair<string, object>(name, value));
        }

        /// <summary>
        /// Открывает окно отчёта: слева имена данных, справа выбранные данные, внизу шаблон.
        /// </summary>
        public void Show()
        {
            var form = new Form { Text = ReportName, Size = new Size(800, 600) };
            var templateText = new TextBox { Dock = DockStyle.Bottom, Height = 80, Multiline = true, ReadOnly = true, Text = template };
            var grid = new PropertyGrid { Dock = DockStyle.Fill };
            var names = new ListBox { Dock = DockStyle.Left, Width = 200 };
            names.SelectedIndexChanged += (sender, args) => grid.SelectedObject = data[names.SelectedIndex].Value;
            foreach (var entry in data)
                names.Items.Add(entry.Key);
            form.Controls.Add(grid);
            form.Controls.Add(names);
            form.Controls.Add(templateText);
            if (data.Count > 0)
                names.SelectedIndex = 0;
            form.Show();
        }
    }
}
