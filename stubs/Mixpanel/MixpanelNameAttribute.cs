// Stands in for MixpanelNameAttribute of the Mixpanel client package (mixpanel-csharp, namespace Mixpanel),
// which no registry here serves.
using System;

namespace Mixpanel
{
    /// <summary>
    /// The name under which a property or field goes to Mixpanel.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class MixpanelNameAttribute : Attribute
    {
        public MixpanelNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
