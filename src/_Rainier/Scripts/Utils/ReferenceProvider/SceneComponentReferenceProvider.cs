/*
 * Registers each component assigned in the inspector under its runtime class. Lookups must
 * therefore ask for that exact class, not a base class or interface, and of two components of the
 * same class the later one wins.
 */
using System;
using UnityEngine;

namespace _Rainier.Scripts.Utils.ReferenceProvider
{
    public class SceneComponentReferenceProvider : ComponentReferenceProvider
    {
        [SerializeField] private Component[] components = new Component[] {};
        
        protected override bool Register()
        {
            foreach (var component in components)
            {
                Type t = component.GetType();
                RegisterReference(t, component);
            }


            return true;
        }
    }
}
