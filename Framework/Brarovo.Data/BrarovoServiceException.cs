using Brarovo.Framework.Common;

namespace Brarovo.Data
{
    /// <summary>
    /// Ошибка вызова сервиса сервера.
    /// </summary>
    public class BrarovoServiceException : BrarovoException
    {
        public BrarovoServiceException(string message)
            : base(message)
        {
        }
    }
}
