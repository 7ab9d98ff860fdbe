using System;

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema
{
    /// <summary>
    /// A schema's name and version, with the generic type it is made of as base type; equal when
    /// all three are equal.
    /// </summary>
    public record ChangeLogSchemaType(string Name, Version Version, ChangeLogSchemaType BaseType = null);
}
