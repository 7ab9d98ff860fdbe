using System;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// Names the key a service is registered under, such as the resource type whose names it
    /// provides.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceProviderAttribute : Attribute
    {
        public ServiceProviderAttribute(object key)
        {
            Key = key;
        }

        public object Key { get; }
    }
}
