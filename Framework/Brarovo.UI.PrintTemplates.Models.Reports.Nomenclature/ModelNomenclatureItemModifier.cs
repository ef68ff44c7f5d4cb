/*
 * Holds one modifier row of a nomenclature report as plain settable values: the modifier product
 * as text, its minimum, maximum and default amounts, and three boolean flags.
 */
namespace Brarovo.UI.PrintTemplates.Models.Reports.Nomenclature
{
    /// <summary>
    /// Модификатор блюда в отчёте по номенклатуре.
    /// </summary>
    public class ModelNomenclatureItemModifier
    {
        public string Product { get; set; }
        public int MinAmount { get; set; }
        public int MaxAmount { get; set; }
        public int DefaultAmount { get; set; }
        public bool Required { get; set; }
        public bool ChildModifiersHaveMinMaxRestrictions { get; set; }
        public bool HideIfDefaultAmount { get; set; }
    }
}
