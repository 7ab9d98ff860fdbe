/*
 * Wire form of a timeline change. Create turns a Change into strings for the client, and
 * CreateChange parses them back.
 */
using System;
using CyveTor.Server.Migrator.Migration.Target;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3ChangeResource
    {
        /// <summary>
        /// A missing ChangeId stays null. ChangeType is the enum name, which CreateChange parses
        /// back without regard to case.
        /// </summary>
        public static V3ChangeResource Create(Change change) => new V3ChangeResource
        {
            ChangeId = change.ChangeId?.Format(),
            ChangeType = change.ChangeType.ToString(),
            EntityType = change.EntityType,
            EntityId = change.EntityId,
            Values = change.Values
        };

        /// <summary>
        /// A change type other than Create, Update or Delete (any case) throws.
        /// </summary>
        public Change CreateChange() =>
            new Change(RandomSequence.Parse(ChangeId), Enum.Parse<ChangeType>(ChangeType, true), EntityType, EntityId, Values);

        public string ChangeId { get; set; }

        public string ChangeType { get; set; }

        public string EntityType { get; set; }

        public int EntityId { get; set; }

        public EntityValues Values { get; set; }
    }
}
