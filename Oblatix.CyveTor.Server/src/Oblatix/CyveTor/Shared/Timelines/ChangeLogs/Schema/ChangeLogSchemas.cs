using System;
using CyveTor.Server.Migrator.Migration.Target.Schemas;

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema
{
    /// <summary>
    /// The schemas the server supports, named as the migration part writes them.
    /// </summary>
    public static class ChangeLogSchemas
    {
        /// <summary>
        /// Every supported schema is 1.0, so Find accepts any 1.x.
        /// </summary>
        private static readonly Version Version1 = new Version(1, 0);

        public static readonly ChangeLogSchema Tag = Create(TimelineTypeNames.Tags);
        public static readonly ChangeLogSchema ComputerUsage = Create(TimelineTypeNames.ComputerUsage);
        public static readonly ChangeLogSchema Applications = Create(TimelineTypeNames.Applications);
        public static readonly ChangeLogSchema Documents = Create(TimelineTypeNames.Documents);
        public static readonly ChangeLogSchema GenericGroup = Create(TimelineTypeNames.GenericGroup);
        public static readonly ChangeLogSchema GenericGroupList = Create(TimelineTypeNames.GenericGroupList);

        /// <summary>
        /// Static fields initialize in text order, so All must stay below the fields it lists. Find
        /// takes the first match in this order.
        /// </summary>
        public static readonly ChangeLogSchema[] All = { Tag, ComputerUsage, Applications, Documents, GenericGroup, GenericGroupList };

        private static ChangeLogSchema Create(string name) => new ChangeLogSchema(new ChangeLogSchemaType(name, Version1));
    }
}
