using System;
using UnityEngine;
using UnityEngine.UI;

namespace _Rainier.Scripts.Decorators
{
    /// <summary>
    /// Restricted to fields so it can tag serialized references, such as the bundle loader prefab
    /// used by the avatar manager.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RequiredDecorator : PropertyAttribute
    {
        public string Description { get; private set; }
        /// <summary>
        /// The constructor assigns nothing, so Description stays null whatever text is passed; only
        /// the attribute's presence on a field carries meaning.
        /// </summary>
        public RequiredDecorator(string description = null, bool collapsed = false)
        {
        }
    }
}
