using System.Diagnostics;
using System.Threading.Tasks;

namespace Brarovo.Deployment
{
    /// <summary>
    /// A component that is a program: it can be started.
    /// </summary>
    public interface IExecutableProductComponent : IProductComponent
    {
        string ExecutableFilePath { get; }

        /// <summary>
        /// Gives the running process of the component, starting it when none runs.
        /// </summary>
        Task<Process> Execute();
    }
}
