// Stand-in for the back-office server's service client: the server can't be had on this machine.
// Its services answer from in-memory data that the caller puts in; when IsServerAvailable is false,
// every call fails as a call to a lost server does.
using System;
using System.Threading.Tasks;

namespace Brarovo.Data
{
    public static partial class ServiceClientFactory
    {
        /// <summary>
        /// Отвечает ли сервер; если нет, каждый вызов завершается ошибкой.
        /// </summary>
        public static bool IsServerAvailable { get; set; } = true;
    }

    /// <summary>
    /// Вызов сервиса сервера.
    /// </summary>
    public sealed class ServiceCall<T>
    {
        private readonly Func<T> call;

        public ServiceCall(Func<T> call)
        {
            this.call = call ?? throw new ArgumentNullException(nameof(call));
        }

        public T CallSync()
        {
            if (!ServiceClientFactory.IsServerAvailable)
                throw new BrarovoServiceException("The server is not available.");
            return call();
        }

        public T CallSync(TimeSpan timeout)
        {
            var task = Task.Run(() => CallSync());
            if (Task.WaitAny(new Task[] { task }, timeout) < 0)
                throw new BrarovoServiceException("The server did not answer in " + timeout + ".");
            return task.GetAwaiter().GetResult();
        }
    }
}
