/*
 * Extension entry points that run the validator's date check and minimum-sum check directly on an
 * IDeliveryRestrictions value, all through one shared validator instance.
 */
using System;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Data;
using Brarovo.Framework.Attributes.JetBrains;

namespace Brarovo.Common.DeliveryRestrictions.Restrictions
{
    public static class DeliveryRestrictionsExtentions
    {
        private static readonly DeliveryRestrictionsValidator Validator = new DeliveryRestrictionsValidator();

        [NotNull]
        public static CheckConditionResult FitToDate(this IDeliveryRestrictions restrictions, [CanBeNull] IDeliveryRestrictionItem item,
            DateTime checkedDate, long deliveryDurationInMinutes)
        {
            // The non-nullable DateTime here, and the decimal below, convert to their nullable
            // forms, so the validator's allow-on-missing-value branches are never reached through
            // these wrappers.
            return Validator.FitToDate(restrictions, item, checkedDate, deliveryDurationInMinutes);
        }

        [NotNull]
        public static CheckConditionResult CheckMinSum([NotNull] this IDeliveryRestrictions restrictions, [CanBeNull] IDeliveryRestrictionItem item, decimal checkedSum, bool isCourierDelivery, long deliveryDurationInMinutes)
        {
            return Validator.CheckMinSum(restrictions, item, checkedSum, isCourierDelivery, deliveryDurationInMinutes);
        }
    }
}
