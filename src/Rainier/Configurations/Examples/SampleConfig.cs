/*
 * Declares a serializable sample data class with one string and one int field.
 */
using UnityEngine;
using System;

namespace Rainier.Configurations.Examples {
    [Serializable]
    public class SampleConfig {
        public string stringValue;
        public int intValue;
    }
}
