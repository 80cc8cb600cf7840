/*
 * Asset base for card lists: subclasses prepare data in InitializeList and return card id strings
 * from ListOfCards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LANNOLIX.Tests.Perf
{
    public abstract class CardListBase : ScriptableObject
    {
        public int _count = 120;
  
        public abstract IEnumerator InitializeList();

        public abstract List<string> ListOfCards();
    }
}
