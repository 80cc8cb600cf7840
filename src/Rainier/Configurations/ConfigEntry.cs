using System;

namespace Rainier.Configurations
{
    /// <summary>One keyed value of a config document, valid over a date range. A new entry already holds an empty content.</summary>
    [Serializable]
    public class ConfigEntry<T>
    {
        public string keyName;
        public DateRange dates = new DateRange();
        public T content = CreateContent();

        private static T CreateContent()
        {
            Type type = typeof(T);
            if (type == typeof(string) || type.IsAbstract || type.IsInterface || (!type.IsValueType && type.GetConstructor(Type.EmptyTypes) == null))
            {
                return default;
            }
            return (T)Activator.CreateInstance(type);
        }
    }
}
