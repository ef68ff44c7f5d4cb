using System.Collections.Generic;
using Brarovo.UI.PrintTemplates.Core.Api;
using Brarovo.UI.PrintTemplates.Models.Common;

namespace Brarovo.UI.PrintTemplates.Core.Providers {
    /// <summary>
    /// Базовый класс, включающий набор данных, необходимых для печати шаблонов
    /// </summary>
    /// <typeparam name="TRecord">Тип, описывающий записи типового документа</typeparam>
    /// <typeparam name="TProperties">Тип, описывающий свойства типового документа</typeparam>
    public abstract class TemplateDataProvider<TRecord, TProperties> : ITemplateDataProvider
        where TRecord : class
        where TProperties : class {

        /// <summary>
        /// Метод преобразует данные документов в модели шаблонов
        /// </summary>
        /// <returns>Список моделей (по одной модели на каждый документ)</returns>
        public abstract List<IModelTemplate> ConvertToModels();

        protected TemplateDataProvider(List<TRecord> items, TProperties properties) {
            Containers = new Dictionary<List<TRecord>, TProperties>();
            if (items != null && properties != null) {
                Containers.Add(items, properties);
            }
        }

        /// <summary>
        /// Записи документов и их свойства
        /// </summary>
        protected Dictionary<List<TRecord>, TProperties> Containers { get; set; }

        public int ModelCount {
            get { return Containers.Count; }
        }
    }
}
