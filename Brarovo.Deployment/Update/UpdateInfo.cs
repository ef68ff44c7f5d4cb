/*
 * Selects the releases that can be applied over the current version, ordered from lowest to
 * highest.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Deployment.Update
{
    public class UpdateInfo
    {
        public Version CurrentVersion { get; private set; }

        public IList<ReleaseInfo> ApplicableUpdates { get; private set; }

        private UpdateInfo()
        {
        }

        public static UpdateInfo Create(Version current, IEnumerable<ReleaseInfo> updates)
        {
            // Version 0.0 marks releases whose version string could not be parsed. They are always
            // kept and, being lowest, sort first.
            var unknownVer = new Version();
            return new UpdateInfo
            {
                CurrentVersion = current,
                ApplicableUpdates = updates.Where(info => info.Version > current || info.Version == unknownVer).OrderBy(info => info.Version).ToList().AsReadOnly()
            };
        }
    }
}
