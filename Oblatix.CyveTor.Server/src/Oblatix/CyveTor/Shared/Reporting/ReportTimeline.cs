/*
 * Keeps a timeline's entities by type and id, rebuilt from batches of changes that Apply takes in
 * order. A delete removes the entity. An update copies the stored values and lays the change's
 * values over them. Any other change replaces the entity with only its own values. LastChangeId
 * follows the last applied change, so the next fetch continues after it.
 */
using System.Collections.Generic;
using System.Linq;
using CyveTor.Server.Migrator.Migration.Target;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.Reporting
{
    /// <summary>
    /// A timeline's folders, groups, group lists and activities (entity types "folder", "group",
    /// "groupList", "activity") after its public changes up to LastChangeId. An update merges its
    /// values into the entity's.
    /// </summary>
    public class ReportTimeline
    {
        private readonly Dictionary<string, Dictionary<int, ReportEntity>> _entities = new Dictionary<string, Dictionary<int, ReportEntity>>();

        public Timeline Timeline { get; set; }

        public RandomSequence LastChangeId { get; private set; }

        public IEnumerable<ReportEntity> Get(string entityType) =>
            _entities.TryGetValue(entityType, out var entities) ? entities.Values : Enumerable.Empty<ReportEntity>();

        public ReportEntity Get(string entityType, int entityId) =>
            _entities.TryGetValue(entityType, out var entities) && entities.TryGetValue(entityId, out var entity) ? entity : null;

        /// <summary>
        /// Only the first change's Random is compared with the last one held, so a batch is treated
        /// as belonging to a single series.
        /// </summary>
        public void Apply(Change[] changes)
        {
            // Changes of another series replace the change log, so what was read before is gone.
            if (changes.Length > 0 && LastChangeId != null && changes[0].ChangeId.Random != LastChangeId.Random)
                _entities.Clear();

            foreach (var change in changes)
            {
                if (!_entities.TryGetValue(change.EntityType, out var entities))
                    _entities[change.EntityType] = entities = new Dictionary<int, ReportEntity>();

                if (change.ChangeType == ChangeType.Delete)
                {
                    // Deleting an id that is not held changes nothing.
                    entities.Remove(change.EntityId);
                }
                else
                {
                    var values = new EntityValues();
                    // A create, or an update of an id not held yet, starts from empty values. Each
                    // stored entity carries the sequence of the change that last wrote it.
                    if (change.ChangeType == ChangeType.Update && entities.TryGetValue(change.EntityId, out var old))
                        foreach (var value in old.Values)
                            values[value.Key] = value.Value;
                    foreach (var value in change.Values ?? new EntityValues())
                        values[value.Key] = value.Value;
                    entities[change.EntityId] = new ReportEntity(change.EntityId, values, change.ChangeId.Sequence);
                }
                // Set after every change, deletes included, so a batch of only deletes still moves
                // the read position on.
                LastChangeId = change.ChangeId;
            }
        }
    }
}
