using System;
using Brarovo.UI.PrintTemplates.Models.Common;

namespace Brarovo.Common.Models
{
    public static class CommonReportPropertiesExtensions
    {
        /// <summary>
        /// Заполняет общие свойства отчёта: время печати и пользователя, который печатает.
        /// </summary>
        public static void Fill(this CommonReportProperties properties)
        {
            if (properties == null) throw new ArgumentNullException(nameof(properties));
            properties.PrintDate = DateTime.Now;
            properties.UserName = Environment.UserName;
        }
    }
}
