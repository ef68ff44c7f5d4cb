using Brarovo.Data;

namespace Brarovo.Common.DeliveryRestrictions.Restrictions
{
    /// <summary>
    /// Сервис назначения доставок на терминалы.
    /// </summary>
    public interface IDeliveryExternalAssignationService
    {
        /// <summary>
        /// Включен ли сервис назначения доставок на терминалы?
        /// </summary>
        bool IsEnabled();

        /// <summary>
        /// Назначает доставку на терминал.
        /// </summary>
        AssignationResponse AssignDeliveryToTerminal(AssignationRequest request);
    }
}
