using System;
using UnityEngine;
using Object=System.Object;

namespace _Rainier.Scripts.Decorators
{
    /// <summary>
    /// Stores the message for a required-field property attribute.
    /// </summary>
    public class RequiredDecorator : PropertyAttribute
    {
        public string message;

        public RequiredDecorator(string message)
        {
            this.message = message;
        }
    }
}
