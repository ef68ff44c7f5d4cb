/*
 * Wraps the remote service that assigns deliveries to terminals. Both calls first ask the injected
 * availability function. When the server is down, or the call throws BrarovoServiceException, they
 * return a neutral answer instead of propagating the failure: IsEnabled reports false, and
 * AssignDeliveryToTerminal returns an unsuccessful response with a resource message.
 */
using System;
using Brarovo.Common.DeliveryRestrictions.Properties;
using Brarovo.Data;
using Brarovo.Framework.Attributes.JetBrains;
using Brarovo.Framework.Common;
using log4net;

namespace Brarovo.Common.DeliveryRestrictions.Restrictions
{
    /// <summary>
    /// Сервис назначения доставок на терминалы.
    /// </summary>
    public class DeliveryRestrictionsExternalAssignationService : IDeliveryExternalAssignationService
    {
        [NotNull]
        private readonly Func<bool> isServerAvailable;

        private readonly ILog log = LogFactory.Instance.GetLogger(typeof(DeliveryRestrictionsExternalAssignationService));

        private readonly TimeSpan geocodingTimeout;

        public DeliveryRestrictionsExternalAssignationService(TimeSpan geocodingTimeout, [NotNull] Func<bool> isServerAvailable)
        {
            this.geocodingTimeout = geocodingTimeout;
            // The availability function is required; CommonDeliveryRestrictionService passes a
            // constant-true function when none is configured.
            this.isServerAvailable = isServerAvailable ?? throw new ArgumentNullException(nameof(isServerAvailable));
        }

        /// <summary>
        /// Включен ли сервис назначения доставок на терминалы?
        /// </summary>
        /// <returns>Возвращает true, если сервис назначения доставок на терминалы включен, в противном случае false.</returns>
        public bool IsEnabled()
        {
            if (!isServerAvailable())
            {
                log.Debug("Skip checking whether delivery assignation service is enable: server is not available.");
                return false;
            }

            try
            {
                // The enabled check is bounded by the geocoding timeout given to the constructor;
                // exception types other than BrarovoServiceException are not caught and reach the
                // caller.
                return ServiceClientFactory.DeliveryExternalAssignationService.IsEnabled().CallSync(geocodingTimeout);
            }
            catch (BrarovoServiceException e)
            {
                log.Error("Couldn't get whether delivery assignation service is available.", e);
                return false;
            }
        }

        /// <summary>
        /// Назначает доставку на терминал.
        /// </summary>
        /// <param name="request">Запрос для назначения доставки на терминал.</param>
        /// <returns>Ответ с информацией о назначении доставки на терминал.</returns>
        public AssignationResponse AssignDeliveryToTerminal(AssignationRequest request)
        {
            if (!isServerAvailable())
            {
                return CreateFallbackResponse();
            }

            try
            {
                return ServiceClientFactory.DeliveryExternalAssignationService.AssignDeliveryToTerminal(request).CallSync();
            }
            catch (BrarovoServiceException)
            {
                // Failures are not logged here, unlike in IsEnabled; the caller sees only the
                // fallback response.
                return CreateFallbackResponse();
            }
        }

        /// <summary>
        /// Builds a response whose first argument is false, together with the localized
        /// assignation-error text; each failure gets a new object.
        /// </summary>
        private static AssignationResponse CreateFallbackResponse()
        {
            return new AssignationResponse(false, Resources.DeliveryExternalAssignationServiceError);
        }
    }
}
