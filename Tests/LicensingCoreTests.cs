/*
 * Checks the licensing core from the outside. A default License and a RestrictionKey are each
 * written and read back through DataContractSerializer, and the copies are then queried, printed
 * and compared. The two contract tests go through the shared RoundTrip helper, so their results
 * show what survives serialization rather than what a constructor set. The name lookups for module
 * and restriction ids are checked against resource text, including the fallback texts for ids that
 * have no name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Brarovo.Licensing.Core;
using Xunit;

namespace Brarovo.Tests
{
    public class LicensingCoreTests
    {
        /// <summary>
        /// DataContractSerializer builds the copy without running its constructor, so field
        /// initializers do not apply to the returned object; only what the data contract carries
        /// comes back.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                // Rewinds after writing; otherwise ReadObject would start at the end of the stream
                // and find no data.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void LicenceReadFromItsContractGrantsNothing()
        {
            // Even though it was created without a constructor call, the copy reports version 4
            // and answers every query below as empty, absent or permissive. GetModuleRestrictions
            // is the only call here that throws for a module the license lacks.
            var license = RoundTrip(new License());

            Assert.Equal(4, license.Version);
            Assert.Empty(license.GetModuleIds());
            Assert.False(license.IsModulePresent(ModuleId.BackOffice));
            Assert.Null(license.TryGetRestriction(ModuleId.BackOffice, RestrictionId.ExpireDate));
            Assert.Empty(license.GetAllRestrictions());
            Assert.Equal("200", license.GetOrDefaultModuleName(ModuleId.BackOffice));
            Assert.Null(license.GetModuleTagsAllowed(ModuleId.Delivery));
            // A null tag list goes together with any tag, here "any", being allowed.
            Assert.True(license.IsModuleTagAllowed(ModuleId.Delivery, "any"));
            Assert.Throws<KeyNotFoundException>(() => license.GetModuleRestrictions(ModuleId.BackOffice));
        }

        [Fact]
        public void LicenceTextHasHeaderAndNoModules()
        {
            // Splitting on '\n' and trimming '\r' makes the line checks hold whether ToString ends
            // lines with "\r\n" or "\n".
            var lines = new License().ToString().Split('\n').Select(line => line.TrimEnd('\r')).ToArray();

            Assert.Equal("License version 4 for braratro", lines[0]);
            Assert.StartsWith("Company                   : ", lines[1]);
            Assert.StartsWith("Hardware ID", lines[2]);
            Assert.StartsWith("Organization ID", lines[3]);
            Assert.StartsWith("Generated", lines[4]);
            // Five header lines are followed by two empty strings: the header ends with a line
            // break, one empty line follows, and no module section is printed.
            Assert.Equal(new[] { "", "" }, lines.Skip(5));
        }

        [Fact]
        public void NamesComeFromResourcesAndUnknownIdsGiveUnknownText()
        {
            Assert.Equal("Back office", ModuleId.GetName(ModuleId.BackOffice));
            Assert.Equal("Unknown module", ModuleId.GetName(12345));
            Assert.Equal("Connections and expirations", RestrictionId.ConnectionsAndExpirationsList.GetName());
            Assert.Equal("Expire date", RestrictionId.ExpireDate.GetName());
            // QuietLoaderRflags is a declared id, yet its expected name is the unknown-restriction
            // text.
            Assert.Equal("Unknown restriction", RestrictionId.QuietLoaderRflags.GetName());
        }

        [Fact]
        public void RestrictionKeyComparesHashesPrintsAndSurvivesItsContract()
        {
            var key = new RestrictionKey(ModuleId.Delivery, RestrictionId.ConnectionsAndExpirations);
            var copy = RoundTrip(key);

            Assert.Equal(key, copy);
            Assert.Equal(key.GetHashCode(), copy.GetHashCode());
            // ConnectionsAndExpirations and ConnectionsAndExpirationsList give equal keys.
            Assert.Equal(key, new RestrictionKey(ModuleId.Delivery, RestrictionId.ConnectionsAndExpirationsList));
            Assert.NotEqual(key, new RestrictionKey(ModuleId.BackOffice, RestrictionId.ConnectionsAndExpirations));
            Assert.NotEqual(key, new RestrictionKey(ModuleId.Delivery, RestrictionId.ExpireDate));
            Assert.False(key.Equals(null));
            // ToString prints the module as its number and the restriction by its member name.
            Assert.Equal("[400, ExpireDate]", new RestrictionKey(ModuleId.Delivery, RestrictionId.ExpireDate).ToString());
        }
    }
}
