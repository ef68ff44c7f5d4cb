/*
 * Exercises CommonDeliveryRestrictionService and the FitToDate, CheckMinSum and Restrict calls
 * against the settings classes from DeliveryRestrictionsSettings.cs. The cases cover zone matching
 * by manually defined house ranges or by geocoding, time windows that count the delivery duration
 * back from the delivery time, weekday masks, minimum sums, external terminal assignation, and
 * what happens when geocoding or the server connection fails. Tests that use the service call
 * InitializeCustom with a connectivity delegate and register geocoder or assignation answers on
 * the static ServiceClientFactory services, so all tests share static state. Helpers build one
 * department with two restriction items and courier orders on a Monday.
 */
using System;
using System.Linq;
using Brarovo.Common.DeliveryRestrictions.Restrictions;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Data;
using Xunit;

namespace Brarovo.Tests
{
    // The server stand-in is static: these tests run alone.
    [CollectionDefinition("Server stand-in", DisableParallelization = true)]
    public class ServerStandInCollection
    {
    }

    /// <summary>
    /// Joins the collection defined above, so these tests never run in parallel, because they
    /// change static state in ServiceClientFactory and CommonDeliveryRestrictionService.
    /// </summary>
    [Collection("Server stand-in")]
    public class DeliveryRestrictionsTests
    {
        /// <summary>
        /// Shared by all tests: every item and order uses Department, so Restrict keeps them, while
        /// North and Night tell the two terminals apart in the results.
        /// </summary>
        private static readonly Guid Department = Guid.NewGuid(), North = Guid.NewGuid(), Night = Guid.NewGuid(), Street = Guid.NewGuid();
        /// <summary>
        /// Midnight at the start of a Monday; tests add hours to pick the delivery time, and the
        /// weekday matters for the WeekMap checks.
        /// </summary>
        private static readonly DateTime Monday = new DateTime(2026, 3, 2);

        /// <summary>
        /// DayTime takes minutes since midnight: Hours(17) gives 1020, which the messages show as
        /// 17:00.
        /// </summary>
        private static DayTime Hours(int hours) => new DayTime(hours * 60);

        /// <summary>
        /// Day item: zone North, open 10:00 to 22:00, minimum sum 500, 60 minutes, priority 1.
        /// </summary>
        private static DeliveryItem NorthItem() => new DeliveryItem { DepartmentId = Department, DeliveryTerminalId = North, Zone = "North", From = Hours(10), To = Hours(22), MinSum = 500, DeliveryDurationInMinutes = 60, Priority = 1 };

        /// <summary>
        /// Night item: its window from 17:00 to 04:00 crosses midnight, and priority 2 ranks it
        /// after NorthItem.
        /// </summary>
        private static DeliveryItem NightItem() => new DeliveryItem { DepartmentId = Department, DeliveryTerminalId = Night, Zone = "Center", From = Hours(17), To = Hours(4), MinSum = 1000, DeliveryDurationInMinutes = 45, Priority = 2 };

        /// <summary>
        /// Lists Night before North, so any result that puts North first shows ordering by Priority
        /// rather than by list position.
        /// </summary>
        private static DeliverySettings Settings(params IDeliveryRestrictionItem[] items) => new DeliverySettings { Restrictions = items.Length > 0 ? items : new IDeliveryRestrictionItem[] { NightItem(), NorthItem() } };

        /// <summary>
        /// Builds a courier order for Department with a fixed street id and the index 125009.
        /// Manually defined zones therefore match on house number and index, while the geocoder is
        /// keyed on the raw address text.
        /// </summary>
        private static DeliveryCheckRestrictionsRequest Order(IDeliveryRestrictions settings, string address, decimal sum, DateTime date, string house = null) => new DeliveryCheckRestrictionsRequest
        {
            DeliveryRestrictions = settings, DepartmentId = Department, IsCourierDelivery = true, DeliverySum = sum, DeliveryDate = date,
            DeliveryAddress = new AssignationAddress { Raw = address, StreetId = Street, House = house, Index = "125009" },
        };

        /// <summary>
        /// Runs call with ServiceClientFactory reporting the given server availability, and
        /// restores true in finally so that a failing call does not leave later tests without a
        /// server.
        /// </summary>
        private static T WithServer<T>(bool available, Func<T> call)
        {
            ServiceClientFactory.IsServerAvailable = available;
            try
            {
                return call();
            }
            finally
            {
                ServiceClientFactory.IsServerAvailable = true;
            }
        }

        [Fact]
        public void CheckAllowsByManuallyDefinedZonesWithHouseRangesAndSetsTheRequestHash()
        {
            // The delegate reports whether the server connection is up; true lets checks run
            // normally, while later tests pass false to reach the lost-connection path.
            CommonDeliveryRestrictionService.InitializeCustom(() => true);
            var settings = Settings();
            // Zones now come from DeliveryZones instead of the geocoder, matched by street id,
            // index and house range.
            settings.ZonesMode = DeliveryRestrictionsMode.MANUALLY_DEFINED;
            // Kept in a variable so the test can change its parity later and see the same request
            // rejected.
            var northHouses = new DeliveryHouses { Type = HousesRangeType.EVEN, StartingNumber = 2, MaxNumber = 20 };
            // North takes even houses 2 to 20 on Street with any index; Center takes odd houses
            // with no limit, but only for index 101000, which differs from the order's 125009.
            settings.DeliveryZones = new[]
            {
                new DeliveryZone { Name = "North", Addresses = new[] { new DeliveryZoneAddress { StreetId = Street, Houses = northHouses } } },
                new DeliveryZone { Name = "Center", Addresses = new[] { new DeliveryZoneAddress { StreetId = Street, Index = "101000", Houses = new DeliveryHouses { Type = HousesRangeType.ODD, IsUnlimitedRange = true } } } },
            };

            // House 12A counts as 12, which is even and within 2 to 20, so zone North matches. At
            // 20:00 the North item's 60 minutes start at 19:00, inside 10:00 to 22:00, and 1500
            // exceeds 500, so terminal North with 60 minutes is returned.
            var request = Order(settings, "Street 12A", 1500, Monday.AddHours(20), "12A");
            var result = CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(request);
            Assert.True(result.Allow, result.Error);
            Assert.Equal(North, result.DeliveryTerminalId);
            Assert.Equal(60, result.DeliveryDurationInMinutes);
            // The result stores the CalculateHash value of the request it checked.
            Assert.Equal(request.CalculateHash(), result.DeliveryRestrictionsRequestHash);
            // Дома зоны входят в хэш: тот же заказ при нечетных домах зоны отклонен с другим хэшем.
            northHouses.Type = HousesRangeType.ODD;
            var odd = CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(request);
            Assert.False(odd.Allow);
            Assert.NotEqual(result.DeliveryRestrictionsRequestHash, odd.DeliveryRestrictionsRequestHash);
            northHouses.Type = HousesRangeType.EVEN;
            request.DeliverySum = 1600;
            // Raising the sum changes CalculateHash, so the stored hash covers the order sum as
            // well as the zone settings.
            Assert.NotEqual(request.CalculateHash(), result.DeliveryRestrictionsRequestHash);

            // House 22 is even but above MaxNumber 20, and Center needs odd houses, so no zone
            // covers it; the message quotes the raw address.
            var outOfRange = CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(Order(settings, "Street 22", 1500, Monday.AddHours(20), "22"));
            Assert.Equal("The address Street 22 is not covered by any delivery zone", outOfRange.Error);
            // Дом 13 нечетный, но индекс зоны Center другой.
            Assert.False(CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(Order(settings, "Street 13", 1500, Monday.AddHours(20), "13")).Allow);
        }

        [Fact]
        public void HousesRangeIncludesSpecificAllEvenOddBoundedAndLetteredNumbers()
        {
            // The arguments are range type, specific numbers, unlimited flag, starting number,
            // maximum number and house. Specific numbers compare the whole string, so the list
            // matches 7A but not 7.
            Assert.True(CommonDeliveryRestrictionService.HousesRangeIncludes(HousesRangeType.SPECIFIC_NUMBERS, new[] { "2", "7A" }, false, 0, 0, "7A"));
            Assert.False(CommonDeliveryRestrictionService.HousesRangeIncludes(HousesRangeType.SPECIFIC_NUMBERS, new[] { "2", "7A" }, false, 0, 0, "7"));
            // ALL with an unlimited range accepts any text, even one without a number.
            Assert.True(CommonDeliveryRestrictionService.HousesRangeIncludes(HousesRangeType.ALL, new string[0], true, 0, 0, "no number"));
            // Bounds are inclusive (10 is in 1 to 10), and a house with no leading number, such as
            // B5, fails a bounded range.
            Assert.True(CommonDeliveryRestrictionService.HousesRangeIncludes(HousesRangeType.ALL, new string[0], false, 1, 10, "10"));
            Assert.False(CommonDeliveryRestrictionService.HousesRangeIncludes(HousesRangeType.ALL, new string[0], false, 1, 10, "11"));
            Assert.False(CommonDeliveryRestrictionService.HousesRangeIncludes(HousesRangeType.ALL, new string[0], false, 1, 10, "B5"));
            // Parity uses the leading number: 12A is 12, which is even.
            Assert.True(CommonDeliveryRestrictionService.HousesRangeIncludes(HousesRangeType.EVEN, new string[0], true, 0, 0, "12A"));
            Assert.False(CommonDeliveryRestrictionService.HousesRangeIncludes(HousesRangeType.EVEN, new string[0], true, 0, 0, "13"));
            // A bounded ODD range needs both conditions: 9 passes, 8 is even, and 11 is odd but
            // above 9.
            Assert.True(CommonDeliveryRestrictionService.HousesRangeIncludes(HousesRangeType.ODD, new string[0], false, 1, 9, "9"));
            Assert.False(CommonDeliveryRestrictionService.HousesRangeIncludes(HousesRangeType.ODD, new string[0], false, 1, 9, "8"));
            Assert.False(CommonDeliveryRestrictionService.HousesRangeIncludes(HousesRangeType.ODD, new string[0], false, 1, 9, "11"));
        }

        [Fact]
        public void NightShiftCountsTheDurationBeforeTheDeliveryAndCrossesMidnight()
        {
            var settings = Settings();
            var item = NightItem();
            // FitToDate takes the item, the delivery time and the duration. With 60 minutes, a
            // delivery at 18:00 starts at 17:00, the opening of the night window; at 17:59 the
            // start, 16:59, comes before it.
            Assert.True(settings.FitToDate(item, Monday.AddHours(18), 60).Allow);
            Assert.False(settings.FitToDate(item, Monday.AddHours(18).AddMinutes(-1), 60).Allow);
            // Tuesday 00:30 starts at Monday 23:30, inside the window that crosses midnight.
            // Monday 04:00 (start 03:00) fits the part of the window after midnight, with the
            // delivery ending exactly at 04:00.
            Assert.True(settings.FitToDate(item, Monday.AddHours(24.5), 60).Allow);
            Assert.True(settings.FitToDate(item, Monday.AddHours(4), 60).Allow);
            // At 04:01 the start, 03:01, is still inside the window, but the delivery ends after
            // 04:00, so the delivery time itself must not pass To.
            Assert.Equal("Delivery time is not allowed for the delivery terminal", settings.FitToDate(item, Monday.AddHours(4).AddMinutes(1), 60).Error);

            // With a common interval, the item's 17:00 to 04:00 is replaced by 10:00 to 00:00.
            // Tuesday 00:30 (start 23:30) passes, while Monday 10:30 (start 09:30) is rejected
            // with the common hours in the message.
            settings.UseSameWorkTimeInterval = true;
            settings.DefaultFrom = Hours(10);
            settings.DefaultTo = Hours(0);
            Assert.True(settings.FitToDate(item, Monday.AddHours(24.5), 60).Allow);
            Assert.Equal("Delivery time is not allowed: deliveries are made from 10:00 to 00:00", settings.FitToDate(item, Monday.AddHours(10.5), 60).Error);
        }

        [Fact]
        public void WeekMapAllowsTheMarkedDaysOfTheCookingStart()
        {
            var settings = Settings();
            // An item with only WeekMap set, where bit 1 is Monday.
            var mondayOnly = new DeliveryItem { WeekMap = 1 };
            Assert.True(settings.FitToDate(mondayOnly, Monday.AddHours(12), 60).Allow);
            Assert.Equal("Delivery on this day of the week is not allowed", settings.FitToDate(mondayOnly, Monday.AddDays(1).AddHours(12), 60).Error);
            // Monday 00:30 minus 60 minutes starts on Sunday 23:30, so the day checked is the day
            // of the start, not of the delivery; WeekMap 64 marks Sunday and passes.
            Assert.False(settings.FitToDate(mondayOnly, Monday.AddMinutes(30), 60).Allow);
            Assert.True(settings.FitToDate(new DeliveryItem { WeekMap = 64 }, Monday.AddMinutes(30), 60).Allow);

            // This flag makes the weekday mask irrelevant, so the Monday-only item also passes on
            // Tuesday.
            settings.UseSameRestrictionsOnAllWeek = true;
            Assert.True(settings.FitToDate(mondayOnly, Monday.AddDays(1).AddHours(12), 60).Allow);
        }

        [Fact]
        public void MinimumSumIsPerItemOrCommonAndOnlyForCourierDelivery()
        {
            var settings = Settings();
            // CheckMinSum takes the item, the order sum, the courier flag and the duration. The
            // minimum is inclusive: 499 fails, 500 passes, and the message shows the minimum.
            Assert.Equal("The order sum is less than the minimum sum 500", settings.CheckMinSum(NorthItem(), 499, true, 60).Error);
            Assert.True(settings.CheckMinSum(NorthItem(), 500, true, 60).Allow);
            // Non-courier orders skip the minimum, and an item whose MinSum is null has none.
            Assert.True(settings.CheckMinSum(NorthItem(), 1, false, 60).Allow);
            Assert.True(settings.CheckMinSum(new DeliveryItem { MinSum = null }, 1, true, 60).Allow);

            // The common minimum replaces the item's own 500, so 600 fails against 1000; a null
            // common minimum then removes the limit altogether.
            settings.UseSameMinSum = true;
            settings.DefaultMinSum = 1000;
            Assert.Equal("The order sum is less than the minimum sum 1000", settings.CheckMinSum(NorthItem(), 600, true, 60).Error);
            settings.DefaultMinSum = null;
            Assert.True(settings.CheckMinSum(NorthItem(), 1, true, 60).Allow);
            settings.DefaultMinSum = 1000;
            CommonDeliveryRestrictionService.InitializeCustom(() => true);
            // Through the full check, the common minimum still rejects 999, and the result carries
            // DefaultDeliveryDurationInMinutes, 30, as its duration.
            var result = CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(Order(settings, "Any", 999, Monday.AddHours(20)));
            Assert.Equal("The order sum is less than the minimum sum 1000", result.Error);
            Assert.Equal(30, result.DeliveryDurationInMinutes);
        }

        [Fact]
        public void GeocodedZonesDecideAndGeocodingFailuresFollowTheSettings()
        {
            // SetAddress tells the geocoder what to answer for a raw address: its coordinates and
            // the names of the zones that contain it. Geo nowhere gets coordinates but no zone.
            ServiceClientFactory.DeliveryGeocodeService.SetAddress("Geo North", 55.1m, 37.2m, "North");
            ServiceClientFactory.DeliveryGeocodeService.SetAddress("Geo nowhere", 55.3m, 37.4m);
            CommonDeliveryRestrictionService.InitializeCustom(() => true);
            var settings = Settings();

            // At Monday 12:00 the North item fits (start 11:00, inside 10:00 to 22:00) and 1500
            // exceeds 500, so North is chosen and the geocoded point is returned.
            var allowed = CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(Order(settings, "Geo North", 1500, Monday.AddHours(12)));
            Assert.Equal(North, allowed.DeliveryTerminalId);
            Assert.Equal(55.1, allowed.Location.Latitude);
            // An address in no zone is rejected, but the result still carries its coordinates.
            var notCovered = CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(Order(settings, "Geo nowhere", 1500, Monday.AddHours(12)));
            Assert.Equal("The address Geo nowhere is not covered by any delivery zone", notCovered.Error);
            Assert.Equal(37.4, notCovered.Location.Longitude);
            // An address the geocoder has no answer for is reported as incorrect, which is a
            // different message from not covered.
            Assert.Equal("The address Unknown is incorrect", CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(Order(settings, "Unknown", 1500, Monday.AddHours(12))).Error);

            // With the server unavailable, geocoding fails and the order is allowed by default;
            // RejectOnGeocodingError turns that into a rejection that names the address.
            var geocodingError = WithServer(false, () => CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(Order(settings, "Geo North", 1500, Monday.AddHours(12))));
            Assert.True(geocodingError.Allow);
            settings.RejectOnGeocodingError = true;
            geocodingError = WithServer(false, () => CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(Order(settings, "Geo North", 1500, Monday.AddHours(12))));
            Assert.Equal("Could not geocode the address Geo North", geocodingError.Error);

            // A connectivity delegate that returns false lets the order through with an Attention
            // text instead of an Error, even with RejectOnGeocodingError set.
            CommonDeliveryRestrictionService.InitializeCustom(() => false);
            var lost = CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(Order(settings, "Geo North", 1500, Monday.AddHours(12)));
            Assert.True(lost.Allow);
            Assert.Equal("Communication with the server is lost: the delivery restrictions could not be checked", lost.Attention);
        }

        [Fact]
        public void AllowedRestrictionsComeInPriorityOrderWithTheirDurationsOrAreRejected()
        {
            // Geo both lies in both zones, so both items are candidates.
            ServiceClientFactory.DeliveryGeocodeService.SetAddress("Geo both", 55.5m, 37.5m, "North", "Center");
            ServiceClientFactory.DeliveryGeocodeService.SetAddress("Geo center", 55.6m, 37.6m, "Center");
            CommonDeliveryRestrictionService.InitializeCustom(() => true);
            var settings = Settings();
            var request = Order(settings, "Geo both", 1500, Monday.AddHours(20));

            // At 20:00 both items fit: North starts at 19:00, inside 10:00 to 22:00, and Night
            // starts at 19:15, inside 17:00 to 04:00. They come back North first, then Night, by
            // Priority, each with its own duration and the request's department.
            var response = CommonDeliveryRestrictionService.GetAllowedRestrictions(request);
            Assert.Equal(new Guid?[] { North, Night }, response.AllowedItems.Select(i => i.DeliveryTerminalId));
            Assert.Equal(new long[] { 60, 45 }, response.AllowedItems.Select(i => i.DeliveryDurationInMinutes));
            Assert.Equal(Department, response.AllowedItems[0].DepartmentId);
            Assert.Equal(55.5, response.Location.Latitude);
            // Duration precedence: UseSameDeliveryDuration gives every item the default 30, and
            // OverrideTerminalDeliveryDurationInMinutes overrides that with 15.
            settings.UseSameDeliveryDuration = true;
            Assert.All(CommonDeliveryRestrictionService.GetAllowedRestrictions(request).AllowedItems, i => Assert.Equal(30, i.DeliveryDurationInMinutes));
            request.OverrideTerminalDeliveryDurationInMinutes = 15;
            Assert.All(CommonDeliveryRestrictionService.GetAllowedRestrictions(request).AllowedItems, i => Assert.Equal(15, i.DeliveryDurationInMinutes));
            // A self-service order with no address and a sum of 1 still gets both items, with
            // SelfServiceDeliveryDuration 20 taking the place of the common 30.
            var selfService = Order(settings, null, 1, Monday.AddHours(20));
            selfService.IsCourierDelivery = false;
            selfService.SelfServiceDeliveryDuration = 20;
            Assert.Equal(new long[] { 20, 20 }, CommonDeliveryRestrictionService.GetAllowedRestrictions(selfService).AllowedItems.Select(i => i.DeliveryDurationInMinutes));

            // Geo center at 12:00 matches only zone Center, whose Night item is closed at that
            // hour, so no terminal remains for the zone.
            Assert.Equal("Cannot find a delivery terminal for the delivery zone", CommonDeliveryRestrictionService.GetAllowedRestrictions(Order(settings, "Geo center", 1500, Monday.AddHours(12))).RejectCause);
            Assert.Equal("The address Unknown is incorrect", CommonDeliveryRestrictionService.GetAllowedRestrictions(Order(settings, "Unknown", 1500, Monday.AddHours(12))).RejectCause);
            settings.RejectOnGeocodingError = true;
            Assert.Equal("Could not geocode the address Geo both", WithServer(false, () => CommonDeliveryRestrictionService.GetAllowedRestrictions(request)).RejectCause);
            // A replication-configured request without restriction settings is rejected with a
            // message asking for replication.
            var replication = new DeliveryRestrictionsRequest { IsReplicationConfigured = true };
            Assert.Equal("The delivery restrictions are not received yet: make the replication to get them", CommonDeliveryRestrictionService.GetAllowedRestrictions(replication).RejectCause);
            // A common minimum of 2000 is above the order's 1500 and gives a reject cause; setting
            // it to 0 then removes it for the next step.
            settings.UseSameMinSum = true;
            settings.DefaultMinSum = 2000;
            Assert.Equal("The order sum is less than the minimum sum 2000", CommonDeliveryRestrictionService.GetAllowedRestrictions(request).RejectCause);
            settings.DefaultMinSum = 0;
            // CheckIfDeliveryAllowed lets the order through with an Attention text in this case,
            // but GetAllowedRestrictions rejects it when the connection is lost.
            CommonDeliveryRestrictionService.InitializeCustom(() => false);
            var lost = CommonDeliveryRestrictionService.GetAllowedRestrictions(request);
            Assert.False(lost.IsAllowed);
            Assert.Equal("Communication with the server is lost: the delivery restrictions could not be checked", lost.RejectCause);
        }

        [Fact]
        public void ExternalAssignationServiceAssignsVerifiesTheSelectedTerminalAndRejects()
        {
            // The assignation service answers Ext 1 with terminal North and 35 minutes; Ext 2,
            // used below, gets no terminal.
            ServiceClientFactory.DeliveryExternalAssignationService.SetAssignation("Ext 1", North, 35);
            CommonDeliveryRestrictionService.InitializeCustom(() => true);
            var settings = Settings();
            settings.UseExternalAssignationService = true;

            // At 03:00 with a sum of 100, the North item's hours and its 500 minimum would not
            // fit, yet the assigned terminal comes back alone with the service's 35 minutes.
            var assigned = CommonDeliveryRestrictionService.GetAllowedRestrictions(Order(settings, "Ext 1", 100, Monday.AddHours(3)));
            Assert.Equal(North, assigned.AllowedItems.Single().DeliveryTerminalId);
            Assert.Equal(35, assigned.AllowedItems.Single().DeliveryDurationInMinutes);
            // Without an assignment, the reject cause joins the zone message and the service's
            // text on separate lines.
            Assert.Equal("Cannot find a delivery terminal for the delivery zone" + Environment.NewLine + "No delivery terminal serves the address.",
                CommonDeliveryRestrictionService.GetAllowedRestrictions(Order(settings, "Ext 2", 100, Monday)).RejectCause);

            var check = Order(settings, "Ext 1", 100, Monday.AddHours(3));
            // Without a chosen terminal, the check returns the default 30 minutes rather than the
            // service's 35.
            Assert.Equal(30, CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(check).DeliveryDurationInMinutes);
            // With a terminal chosen, the check compares it with the assignation: North is
            // accepted and Night is rejected.
            check.DeliveryTerminalId = North;
            Assert.Equal(North, CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(check).DeliveryTerminalId);
            check.DeliveryTerminalId = Night;
            Assert.Equal("The address is served by another delivery terminal.", CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(check).Error);
        }

        [Fact]
        public void ExternalAssignationIsAskedOnceAndIsOffWithoutTheServer()
        {
            // The first call reads Enabled and keeps the answer, so turning Enabled off afterwards
            // still gives true.
            ServiceClientFactory.DeliveryExternalAssignationService.Enabled = true;
            CommonDeliveryRestrictionService.InitializeCustom(() => true);
            Assert.True(CommonDeliveryRestrictionService.IsExternalAssignationEnabled());
            ServiceClientFactory.DeliveryExternalAssignationService.Enabled = false;
            Assert.True(CommonDeliveryRestrictionService.IsExternalAssignationEnabled());
            // Enabled stays on from here, so the false results below come from the connection, not
            // the flag; they also show that InitializeCustom drops the kept answer.
            ServiceClientFactory.DeliveryExternalAssignationService.Enabled = true;

            CommonDeliveryRestrictionService.InitializeCustom(() => false);
            Assert.False(CommonDeliveryRestrictionService.IsExternalAssignationEnabled());
            CommonDeliveryRestrictionService.InitializeCustom(() => true);
            // With the connectivity delegate true but the server unavailable, external assignation
            // also counts as off.
            Assert.False(WithServer(false, CommonDeliveryRestrictionService.IsExternalAssignationEnabled));
            // Resets the flag so that later tests start with the service disabled.
            ServiceClientFactory.DeliveryExternalAssignationService.Enabled = false;
        }

        [Fact]
        public void AddressForGeocodingUsesTheFormatOrTheDefault()
        {
            // The placeholders are {0} city, {1} street, {2} house, {3} building and {4} index.
            Assert.Equal("125009 Moscow Tverskaya 1/2", CommonDeliveryRestrictionService.GetAddressForGeocoding("Moscow", "Tverskaya", "1", "2", "125009", "{4} {0} {1} {2}/{3}"));
            // A null format gives city, street and house separated by commas, and a blank building
            // is dropped.
            Assert.Equal("Moscow, Tverskaya, 1", CommonDeliveryRestrictionService.GetAddressForGeocoding("Moscow", "Tverskaya", "1", " ", "125009", null));
            // {5} stands for that default text, with the building added as building 2 when one is
            // present.
            Assert.Equal("Moscow, Tverskaya, 1, building 2", CommonDeliveryRestrictionService.GetAddressForGeocoding("Moscow", "Tverskaya", "1", "2", "125009", "{5}"));
        }

        [Fact]
        public void ReplicationWithoutRestrictionsAndDisabledChecksAllow()
        {
            CommonDeliveryRestrictionService.InitializeCustom(() => true);
            // With replication configured but no restrictions, the check allows the order and
            // takes the duration from the override first, then from SelfServiceDeliveryDuration.
            var replication = new DeliveryCheckRestrictionsRequest { IsReplicationConfigured = true, OverrideTerminalDeliveryDurationInMinutes = 25 };
            Assert.Equal(25, CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(replication).DeliveryDurationInMinutes);
            replication.OverrideTerminalDeliveryDurationInMinutes = null;
            replication.SelfServiceDeliveryDuration = 20;
            Assert.Equal(20, CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(replication).DeliveryDurationInMinutes);
            // A courier order in that state is allowed as well.
            replication.IsCourierDelivery = true;
            Assert.True(CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(replication).Allow);
            var disabled = Order(Settings(), "Unknown", 1, Monday.AddHours(12));
            // With checks disabled, even an address the geocoder does not know passes.
            disabled.DisableCheckRestrictions = true;
            Assert.True(CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(disabled).Allow);
        }

        [Fact]
        public void RestrictKeepsTheDepartmentsItemsOfTheTerminalAndLogStringsSeparateFields()
        {
            // Three items: one for the department's North terminal, one for the whole department,
            // and one for another department.
            var ofTerminal = new DeliveryItem { DepartmentId = Department, DeliveryTerminalId = North };
            var ofDepartment = new DeliveryItem { DepartmentId = Department };
            var other = new DeliveryItem { DepartmentId = Guid.NewGuid() };
            var request = new DeliveryCheckRestrictionsRequest { DepartmentId = Department };
            var items = new[] { ofTerminal, ofDepartment, other };
            // With no terminal on the request, both department items stay, in input order. With
            // terminal Night, only the department-wide item stays, since the other belongs to
            // North.
            Assert.Equal(new[] { ofTerminal, ofDepartment }, request.Restrict(items));
            request.DeliveryTerminalId = Night;
            Assert.Equal(new[] { ofDepartment }, request.Restrict(items));
            // Restrict on an item takes a department and a terminal; an item of another department
            // fails even when no terminal is given.
            Assert.False(other.Restrict(Department, null));

            request.DeliveryId = Guid.NewGuid();
            request.OrderId = Guid.NewGuid();
            // The short log string begins with the delivery, order and terminal ids in this exact
            // format; the full one lists the order items, here empty as [], followed by the
            // restriction settings.
            Assert.StartsWith($"DeliveryId : {request.DeliveryId}, OrderId : {request.OrderId}, DeliveryTerminalId: {Night}, ", request.ToShortLogString());
            Assert.Contains("OrderItems: [], DeliveryRestrictions: ", request.ToFullLogString());
        }
    }
}
