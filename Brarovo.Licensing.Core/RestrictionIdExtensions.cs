/*
 * Turns a restriction id into its localized display name from the resource strings, and falls back
 * to a generic unknown-restriction text.
 */
using Brarovo.Licensing.Core.Properties;

namespace Brarovo.Licensing.Core
{
    public static class RestrictionIdExtensions
    {
        /// <summary>
        /// The license's text dump uses this to label each restriction line under a module.
        /// </summary>
        public static string GetName(this RestrictionId restrictionId)
        {
            switch (restrictionId)
            {
                case RestrictionId.ConnectionsAndExpirations:
                    return Resources.RestrictionConnectionsAndExpirations;
                case RestrictionId.MaxConnections:
                    return Resources.RestrictionMaxConnections;
                case RestrictionId.ExpireDate:
                    return Resources.RestrictionExpireDate;
                case RestrictionId.Edition:
                    return Resources.RestrictionEdition;
                case RestrictionId.MaxRevenueForDemo:
                    return Resources.RestrictionMaxRevenueForDemo;
                case RestrictionId.CheckRevenuePeriodForDemo:
                    return Resources.RestrictionCheckRevenuePeriodForDemo;
                case RestrictionId.Demo:
                    return Resources.RestrictionDemo;
            }
            // Any value without a case lands here instead of throwing, such as an integer cast to
            // RestrictionId that matches none of the listed members.
            return Resources.RestrictionUnknown;
        }
    }
}
