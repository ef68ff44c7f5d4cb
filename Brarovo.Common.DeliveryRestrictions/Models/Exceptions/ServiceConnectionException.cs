using System;

namespace Brarovo.Common.DeliveryRestrictions.Models.Exceptions
{
    /// <summary>
    /// Нет связи с сервером.
    /// </summary>
    public class ServiceConnectionException : Exception
    {
        public ServiceConnectionException(string message)
            : base(message)
        {
        }
    }
}
