/*
 * Decides whether a restriction item applies to a department and an optional delivery terminal;
 * DeliveryCheckRestrictionsRequest.Restrict uses it to filter items.
 */
using System;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Data;
using Brarovo.Framework.Attributes.JetBrains;

namespace Brarovo.Common.DeliveryRestrictions.Restrictions
{
    public static class DeliveryRestrictionItemExtentions
    {
        /// <summary>
        ///     Использовать ли данное ограничение в параметрах поиска.
        /// </summary>
        /// <returns>Содержит значение true в случае успеха, в противном случае false.</returns>
        public static bool Restrict(this IDeliveryRestrictionItem item, Guid departmentId, Guid? deliveryTerminalId)
        {
	        if (item == null)
		        throw new ArgumentNullException(nameof(item));
            
            if (deliveryTerminalId == null)
                return item.DepartmentId.GetValueOrDefault().Equals(departmentId);

            // When a terminal is given, the department must still match. An item tied to a
            // terminal then needs that exact terminal, while an item without one covers every
            // terminal of its department.
            if (item.DepartmentId.GetValueOrDefault() == departmentId)
            {
                if (item.DeliveryTerminalId != null)
                    return item.DeliveryTerminalId.Value.Equals(deliveryTerminalId);

                return true;
            }

            return false;
        }
    }
}
