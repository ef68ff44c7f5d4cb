/*
 * Reports that a server service call failed, wrapping the service's own exception as the inner
 * exception.
 */
using System;

namespace Brarovo.Common.DeliveryRestrictions.Models.Exceptions
{
    /// <summary>
    /// Сервис сервера завершился ошибкой.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
