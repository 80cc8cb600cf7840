/*
 * Gives access to objects by type through a dictionary that is filled lazily, with an optional
 * fallback provider behind it. Subclasses override Register to add entries. The first
 * TryGetReference call runs Register, and a false result makes later lookups run it again. A
 * lookup uses the exact requested type and asks the fallback only when that type has no entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace _Rainier.Scripts.Utils.ReferenceProvider
{
    /// <summary>
    /// An scene dependent component used to give access to MonoBehavior references.
    /// </summary>
    public class ComponentReferenceProvider : MonoBehaviour
    {
        protected readonly Dictionary<Type, object> typedObjects = new Dictionary<Type, object>();
        [SerializeField, Tooltip("this will be used if the reference failed to resolve")] protected ComponentReferenceProvider fallbackProvider;
        /// <summary>
        /// Holds the last result of Register, not merely whether Register has run.
        /// </summary>
        private bool registered;

        protected virtual bool Register()
        {
            return true;
        }

        public virtual bool TryGetReference<T>(out T component) where T : class
        {
            if (!registered)
            {
                registered = Register();
            }

            component = default;
            // A stored entry that is null or not a T returns false without asking the fallback.
            if (typedObjects.TryGetValue(typeof(T), out object storedReference))
            {

                component = storedReference as T;
                
                return component != null;
            }

            if (fallbackProvider != null)
            {
                if (fallbackProvider.TryGetReference(out component))
                {
                    return true;
                }
            }
            
            return false;
        }

        public void RegisterReference<T>(T component) where T : class
        {
            // The key is the compile-time T, so an entry registered with
            // RegisterReference<IFriendService> is found through IFriendService but not through
            // its own class.
            Type type = typeof(T);
            if (!typedObjects.ContainsKey(type))
            {
                typedObjects.Add(type, component);
                return;
            }

            // A second registration for the same type replaces the first.
            typedObjects[type] = component;
            return;
        }

        public void RegisterReference(Type t, Component component)
        {
            if (!typedObjects.ContainsKey(t))
            {
                typedObjects.Add(t, component);
                return;
            }

            typedObjects[t] = component;
            return;
        }
    }
}
