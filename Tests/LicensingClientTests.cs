/*
 * Tests the file-cached license service client against a stub main service or one that always
 * fails. CreateClient builds a new client over the same per-test folder each time, so a second
 * client sees what the first one stored there. ToXml serializes a license or restriction map with
 * DataContractSerializer into the XML form that SetLicenseAndRestrictionsState takes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Brarovo.Framework.Common;
using Brarovo.Licensing.Client;
using Brarovo.Licensing.Core;
using Brarovo.Stubs;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Brarovo.Tests
{
    public class LicensingClientTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name gives each test instance its own cache folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "brarovo-tests-" + Guid.NewGuid().ToString("N"));

        public LicensingClientTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private ILicenseServiceClient CreateClient(IMainLicenseService service = null)
        {
            // Clients created over the same folder share the state stored in it.
            var client = LicenseServiceClient.CreateFileCached(folder, c => { }, NullLogger<LicenseServiceClient>.Instance);
            client.SetMainLicenseService(service ?? new LicenseServer());
            return client;
        }

        private static string ToXml<T>(T value)
        {
            var builder = new StringBuilder();
            // The writer is disposed before the builder is read so that all XML is flushed into
            // it.
            using (var writer = XmlWriter.Create(builder))
                new DataContractSerializer(typeof(T)).WriteObject(writer, value);
            return builder.ToString();
        }

        /// <summary>Сервер, который не отвечает, и запомненные им запросы.</summary>
        private sealed class FailingServer : IMainLicenseService
        {
            /// <summary>
            /// Each requested pair is recorded before the call fails, so tests can compare the ids
            /// sent by separate clients.
            /// </summary>
            public readonly List<Pair<Guid, int>> Requests = new List<Pair<Guid, int>>();

            /// <summary>
            /// Every member throws, standing for a main service that does not answer.
            /// </summary>
            public GetConnectionsResponse GetConnections(IReadOnlyCollection<Pair<Guid, int>> requests, TimeSpan? timeout)
            {
                Requests.AddRange(requests);
                throw new BrarovoException("No answer.");
            }

            public void ReleaseConnections(TimeSpan timeout, Guid[] connectionIds) => throw new BrarovoException("No answer.");

            public bool IsValidConnectionIdForModule(int moduleId, Guid connectionId) => throw new BrarovoException("No answer.");

            public bool GetDeveloperSandboxModeInfo() => throw new BrarovoException("No answer.");
        }

        [Fact]
        public void StateFromTheMainServiceSurvivesANewClientWhileValid()
        {
            var license = new License();
            var key = new RestrictionKey(ModuleId.BackOffice, RestrictionId.Undefined);
            // The license, restriction 3 and hashes 11 and 22 are stored with an expiry one day
            // ahead.
            CreateClient().SetLicenseAndRestrictionsState(ToXml(license), 11, ToXml(new Dictionary<RestrictionKey, object> { [key] = 3 }), 22, DateTime.Now.AddDays(1));

            // The second client gets the state only from the folder.
            var second = CreateClient();
            Assert.Equal(license.Id, second.GetLicense().Id);
            Assert.Equal(11, second.LicenseHash);
            Assert.Equal(22, second.RestrictionsStateHash);
            Assert.Equal(3, second.GetRestrictionStateSafe(ModuleId.BackOffice, RestrictionId.Undefined, 0));
            // Asking with a string default returns that default because the stored value is the
            // int 3.
            Assert.Equal("none", second.GetRestrictionStateSafe(ModuleId.BackOffice, RestrictionId.Undefined, "none"));

            // With null XML, the same hashes and an expiry in the past, the license is still
            // loaded from the folder, but the restriction falls back to the given default 0.
            second.SetLicenseAndRestrictionsState(null, 11, null, 22, DateTime.Now.AddDays(-1));
            var third = CreateClient();
            Assert.Equal(license.Id, third.GetLicense().Id);
            Assert.Equal(0, third.GetRestrictionStateSafe(ModuleId.BackOffice, RestrictionId.Undefined, 0));
        }

        [Fact]
        public void ConnectionsForUnlicensedModulesAreRefused()
        {
            var client = CreateClient();

            // With the stub's empty license the first requested module is the one rejected.
            var response = client.GetSingularConnections(ModuleId.BackOffice, ModuleId.Delivery);
            Assert.Equal(GetConnectionsResponse.ResponseStatus.Unlicensed, response.Status);
            Assert.Equal(ModuleId.BackOffice, response.RejectedModuleId);
            Assert.Equal(ModuleId.Delivery, client.GetPluralConnection(ModuleId.Delivery, Guid.NewGuid()).RejectedModuleId);
            Assert.Empty(client.GetObtainedConnections());
            // A null module array and an empty one are refused with different exception types.
            Assert.Throws<ArgumentNullException>(() => client.GetSingularConnections(null));
            Assert.Throws<ArgumentException>(() => client.GetSingularConnections());
        }

        [Fact]
        public void LocalLicenceAnswersWhenTheServiceFailsOrOfflineAndRequestedIdIsKept()
        {
            var server = new FailingServer();
            var client = CreateClient(server);

            // Passing true keeps the request away from the server, so no request is recorded and
            // Delivery is rejected locally.
            var offline = client.GetPluralConnection(ModuleId.Delivery, Guid.NewGuid(), true);
            Assert.Empty(server.Requests);
            Assert.Equal(ModuleId.Delivery, offline.RejectedModuleId);

            // The failing service is asked, and the local license answers with Unlicensed.
            var response = client.GetSingularConnections(ModuleId.Delivery);
            Assert.Equal(GetConnectionsResponse.ResponseStatus.Unlicensed, response.Status);
            Assert.Equal(ModuleId.Delivery, response.RejectedModuleId);
            CreateClient(server).GetSingularConnections(ModuleId.Delivery);
            Assert.Equal(2, server.Requests.Count);
            // Two requests are recorded, one per client, and both carry the same Guid, so the
            // requested id is kept in the folder and reused by a new client.
            Assert.Equal(server.Requests[0].First, server.Requests[1].First);
        }

        [Fact]
        public void ObtainedConnectionsAreKeptAndRemoteOnesAreSavedAndNotReleasedWhenRefused()
        {
            var client = CreateClient();
            var remote = new ConnectionInfo(ModuleId.BackOffice, Guid.NewGuid(), false);
            var local = new ConnectionInfo(ModuleId.Delivery, Guid.NewGuid(), true);

            client.AddObtainedConnections(new[] { remote, local });
            Assert.Equal(new[] { remote, local }, client.GetObtainedConnections());
            // Only the connection built with false is saved in the folder and seen by a new
            // client.
            Assert.Equal(new[] { remote }, CreateClient().GetObtainedConnections());
            Assert.False(client.IsValidConnectionIdForModule(ModuleId.BackOffice, remote.ConnectionId));

            // The connection built with true is released, while the saved one is not released and
            // stays obtained after releasing all of them.
            Assert.True(client.TryReleaseConnection(local.ConnectionId));
            Assert.False(client.TryReleaseConnection(remote.ConnectionId));
            Assert.False(client.TryReleaseConnections(ModuleId.BackOffice));
            client.TryReleaseObtainedConnections();
            Assert.Equal(new[] { remote }, client.GetObtainedConnections());

            client.DeleteObtainedConnections(new[] { remote });
            // Deleting removes the saved connection from the folder as well.
            Assert.Empty(CreateClient().GetObtainedConnections());
            Assert.Throws<ArgumentException>(() => client.AddObtainedConnections(new ConnectionInfo[0]));
            Assert.Throws<ArgumentException>(() => client.DeleteObtainedConnections(new ConnectionInfo[0]));
            Assert.Throws<ArgumentException>(() => client.TryReleaseConnections());
            Assert.Throws<ArgumentNullException>(() => client.TryReleaseConnections(null));
        }

        [Fact]
        public void LicenceThatGrantsNothingGivesNoExpiryNoLimitsAndNoModules()
        {
            var client = CreateClient();

            Assert.Null(client.GetModuleExpireDate(ModuleId.BackOffice));
            // An empty license gives zero connections with Unlicensed status.
            Assert.Equal((0, GetConnectionsResponse.ResponseStatus.Unlicensed), client.GetMaxAllowedConnections(ModuleId.BackOffice, DateTime.Now));
            Assert.False(client.IsModulePresent(ModuleId.BackOffice));
            // An undefined restriction returns the caller's default.
            Assert.Equal(5, client.GetRestrictionStateSafe(ModuleId.BackOffice, RestrictionId.Undefined, 5));
        }

        [Fact]
        public void RegionalFeaturesTakeTheDefaultAndNoPlanOrSandboxWithoutLicence()
        {
            var client = CreateClient();

            // Without a license the feature check returns the default passed in.
            Assert.True(client.IsRegionalFeatureEnabled(0, true));
            Assert.False(client.IsRegionalFeatureEnabled(0, false));
            Assert.False(client.IsCurrentLicensePlan(default(LicensePlan)));
            Assert.False(client.IsDeveloperSandboxMode());
        }
    }
}
