/*
 * Validates a delivery against configured restrictions: it picks the items for given zones, tests
 * the requested time against a weekday mask and a working-hours interval, and tests the order sum
 * against a minimum. The class keeps no state. In each check a restriction-wide default wins when
 * its 'use same' flag is set; otherwise the given item decides, and a null item passes. Rejections
 * carry the delivery duration back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Data;
using Brarovo.Framework.Attributes.JetBrains;

namespace Brarovo.Common.DeliveryRestrictions
{
    internal class DeliveryRestrictionsValidator
    {
        [NotNull]
        internal IDeliveryRestrictionItem[] FindItemsByZones(
            [NotNull] IDeliveryRestrictions restrictions, [NotNull] ICollection<string> zonesNames)
        {
            if (restrictions == null)
                throw new ArgumentNullException(nameof(restrictions));

            // Keeps the source order of Restrictions; names match through the collection's own
            // Contains, and an empty name set gives an empty array.
            return restrictions.Restrictions.Where(r => zonesNames.Contains(r.Zone)).ToArray();
        }

        [NotNull]
        internal CheckConditionResult FitToDate(
            [NotNull] IDeliveryRestrictions restrictions, [CanBeNull] IDeliveryRestrictionItem item,
            DateTime? checkedDate, long deliveryDurationInMinutes)
        {
            if (restrictions == null)
                throw new ArgumentNullException(nameof(restrictions));

            if (!checkedDate.HasValue)
                return CheckConditionResult.CreateAllow();

            //IMPORTANT!
            //All time calculations are done in local time
            var checkedDateReduceDuration = checkedDate.Value.AddMinutes(-deliveryDurationInMinutes);
            // Delivery starts at the requested time minus the duration, and the weekday of that
            // start, not of the arrival, picks the WeekMap bit; a day number of 2 gives mask 4.
            var weekDayMark = 1 << (DateTimeUtils.GetDayOfWeekNumber(checkedDateReduceDuration.DayOfWeek));
            // Skipped when one schedule covers the whole week or no item is given; a zero result
            // of the AND means the day is not enabled for the item.
            if (!restrictions.UseSameRestrictionsOnAllWeek && item != null && (item.WeekMap & weekDayMark) <= 0)
            {
                return CheckConditionResult.Reject(Properties.Resources.DayOfTheWeekIsUnacceptable,
                    deliveryDurationInMinutes);
            }

            // A shared interval decides alone and the item's From and To are ignored. Start and
            // end must both fall inside it: with 10:00–22:00, a 60-minute delivery due at 10:30
            // starts at 09:30 and is rejected.
            if (restrictions.UseSameWorkTimeInterval)
            {
                if (!CheckFrom(restrictions.DefaultFrom, restrictions.DefaultTo, checkedDateReduceDuration) ||
                    !CheckTo(restrictions.DefaultFrom, restrictions.DefaultTo, checkedDate.Value))
                {
                    return CheckConditionResult.Reject(
                        string.Format(
                            Properties.Resources.DeliveryTimeIsUnacceptable,
                            restrictions.DefaultFrom.ToTimeSpan().ToString(@"hh\:mm"),
                            restrictions.DefaultTo.ToTimeSpan().ToString(@"hh\:mm")), deliveryDurationInMinutes);
                }

                return CheckConditionResult.CreateAllow();
            }

            if (item != null && (!CheckFrom(item.From, item.To, checkedDateReduceDuration) ||
                                 !CheckTo(item.From, item.To, checkedDate.Value)))
            {
                return CheckConditionResult.Reject(
                    Properties.Resources.DeliveryTimeIsUnacceptableToRestrictionItem, deliveryDurationInMinutes);
            }
            
            return CheckConditionResult.CreateAllow();
        }
        
        /// <summary>
        /// Tests the start, in whole minutes since midnight, against From; a null From passes. When
        /// To is not after From, the interval wraps past midnight: for 17:00–04:00 (1020, 240), a
        /// start at 02:00 (120) passes and one at 10:00 (600) fails.
        /// </summary>
        private bool CheckFrom(DayTime from, DayTime to, DateTime checkedDate)
        {
            if (from == null)
                return true;

            if (to != null && to.Minutes <= from.Minutes) //ночная смена (например с 17-00 до 4-00)
            {
                if (Math.Truncate(checkedDate.TimeOfDay.TotalMinutes) <= to.Minutes)
                    return true;

                return Math.Truncate(checkedDate.TimeOfDay.TotalMinutes) >= from.Minutes;
            }
            
            return Math.Truncate(checkedDate.TimeOfDay.TotalMinutes) >= from.Minutes;
        }

        /// <summary>
        /// Mirrors CheckFrom for the arrival against To; a null To or a To of 0 passes in both
        /// branches. For 17:00–04:00, arrivals at 23:00 (1380) and at 03:30 (210) both pass.
        /// </summary>
        private bool CheckTo(DayTime from, DayTime to, DateTime checkedDate)
        {
            if (to == null)
                return true;

            if (from != null && to.Minutes <= from.Minutes) //ночная смена (например с 17-00 до 4-00)
            {
                if (to.Minutes == 0)
                    return true;
                if (Math.Truncate(checkedDate.TimeOfDay.TotalMinutes) >= from.Minutes)
                    return true;
                
                return Math.Truncate(checkedDate.TimeOfDay.TotalMinutes) <= to.Minutes;
            }
            if (to.Minutes == 0)
                return true;
            
            return Math.Truncate(checkedDate.TimeOfDay.TotalMinutes) <= to.Minutes;
        }

        [NotNull]
        internal CheckConditionResult CheckMinSum([NotNull] IDeliveryRestrictions restrictions, [CanBeNull] IDeliveryRestrictionItem item, decimal? checkedSum, bool isCourierDelivery, long deliveryDurationInMinutes)
        {
            // Only courier deliveries with a known sum are checked; anything else is allowed.
            if (checkedSum == null || !isCourierDelivery)
                return CheckConditionResult.CreateAllow();

            if (restrictions.UseSameMinSum)
            {
                // The lifted comparison is false when DefaultMinSum is null, so an unset minimum
                // never rejects; a minimum of 500 rejects a sum of 450, and the message shows 500.
                if (checkedSum < restrictions.DefaultMinSum)
                    return CheckConditionResult.Reject(string.Format(Properties.Resources.SumIsLessThenMinimum, restrictions.DefaultMinSum.GetValueOrDefault()), deliveryDurationInMinutes);

                return CheckConditionResult.CreateAllow();
            }

            if (item != null && checkedSum < item.MinSum)
            {
              return CheckConditionResult.Reject(string.Format(Properties.Resources.SumIsLessThenMinimum, item.MinSum.GetValueOrDefault()), deliveryDurationInMinutes);
            }

            return CheckConditionResult.CreateAllow();
        }
    }
}
