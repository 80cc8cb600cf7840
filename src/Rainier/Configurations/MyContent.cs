/*
 * Serializable struct carrying a single string field.
 */
using System;
using System.Reflection.Emit;
using UnityEngine;
using _Rainier.Scripts.Utils.ReferenceProvider;

namespace Rainier.Configurations
{
    [System.Serializable]
    public struct MyContent
    {
        public string myData;
    }
}
