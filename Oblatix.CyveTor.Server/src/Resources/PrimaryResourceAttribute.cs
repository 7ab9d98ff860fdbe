using System;

namespace Oblatix.CyveTor.Server.Resources
{
    /// <summary>
    /// Names the display text of a member: the resource Name in the ResourceType class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class PrimaryResourceAttribute : Attribute
    {
        public string Name { get; set; }

        public Type ResourceType { get; set; }
    }
}
