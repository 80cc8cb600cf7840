using System;
using UnityEngine;
using UnityEngine.UI;

namespace _Rainier.Scripts.Decorators
{
    /// <summary>
    /// Restricted to fields so it can tag serialized references, such as the bundle loader prefab
    /// used by the avatar manager. Stores the message for a required-field property attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RequiredDecorator : PropertyAttribute
    {
        public string Description { get; private set; }
        public string message;

        public RequiredDecorator(string description = null, bool collapsed = false)
        {
            this.message = description;
            Description = description;
        }
    }
}
