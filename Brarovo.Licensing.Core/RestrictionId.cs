/*
 * Identifies the kinds of license restrictions. ConnectionsAndExpirationsList is an alias with the
 * same value 1, so the two names compare equal.
 */
namespace Brarovo.Licensing.Core
{
    public enum RestrictionId
    {
        Undefined = 0,
        ConnectionsAndExpirations = 1,
        ConnectionsAndExpirationsList = ConnectionsAndExpirations,
        MaxConnections = 2,
        ExpireDate = 3,
        Edition = 4,
        MaxRevenueForDemo = 5,
        CheckRevenuePeriodForDemo = 6,
        Demo = 7,
        QuietLoaderRflags = 8,
        LicensingPlanModuleThreshold = 9
    }
}
