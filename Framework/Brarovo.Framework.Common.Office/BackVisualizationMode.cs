namespace Brarovo.Framework.Common.Office
{
    /// <summary>
    /// Редакция продукта.
    /// </summary>
    public enum BackVisualizationMode
    {
        RMS,
        Chain
    }
}
