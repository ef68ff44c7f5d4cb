namespace Brarovo.Deployment
{
    /// <summary>
    /// An installed component of a product.
    /// </summary>
    public interface IProductComponent
    {
        string InstallPath { get; }
    }
}
