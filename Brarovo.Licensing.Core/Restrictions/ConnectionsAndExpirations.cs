/*
 * Serializable list of connection allowances, each with a count, an optional date range and
 * optional tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Brarovo.Licensing.Core.Restrictions
{
    [DataContract(Namespace = "")]
    public sealed class ConnectionsAndExpirations
    {
        [DataMember]
        private List<ConnectionsAndExpirationsItem> list = new List<ConnectionsAndExpirationsItem>();

        public List<ConnectionsAndExpirationsItem> List
        {
            get { return list; }
        }
    }

    [DataContract(Namespace = "")]
    public sealed class ConnectionsAndExpirationsItem
    {
        [DataMember]
        private int connectionsCount;
        [DataMember]
        private DateTime? from;
        [DataMember]
        private DateTime? to;
        /// <summary>
        /// Разрешённые теги через запятую; пусто — разрешены все.
        /// </summary>
        [DataMember]
        private string tags;

        public int ConnectionsCount
        {
            get { return connectionsCount; }
        }

        public DateTime? From
        {
            get { return from; }
        }

        public DateTime? To
        {
            get { return to; }
        }

        public bool IsValidForDate(DateTime date)
        {
            // Only calendar dates are compared, and both bounds are inclusive, while a missing
            // bound is open. For example, with From on day 10, a time late on day 9 fails and any
            // time on day 10 passes.
            return (!from.HasValue || from.Value.Date <= date.Date) && (!to.HasValue || date.Date <= to.Value.Date);
        }

        /// <summary>
        /// Разрешённые теги; null — разрешены все.
        /// </summary>
        public IEnumerable<string> GetTagsCollection()
        {
            // Null and empty tags both give null, meaning all tags are allowed; otherwise the
            // string is split on commas and each part is trimmed, so "a, b" gives a and b.
            return string.IsNullOrEmpty(tags) ? null : tags.Split(',').Select(tag => tag.Trim());
        }
    }
}
