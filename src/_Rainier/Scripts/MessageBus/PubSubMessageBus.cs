using System;
using System.Collections.Generic;

namespace _Rainier.Scripts.MessageBus
{
    /// <summary>
    /// Message bus mapping a key to subscriber ids and each id to its callback.
    /// </summary>
    public class PubSubMessageBus<TKey, TContext>
    {
        private readonly Dictionary<TKey, List<int>> messageMap;
        /// <summary>
        /// Ids are handed out sequentially from zero and never reused within one bus.
        /// </summary>
        private int methodIndexCounter;
        private readonly Dictionary<int, Action<TContext>> delegateMap;

        public PubSubMessageBus()
        {
            messageMap = new Dictionary<TKey, List<int>>();
            delegateMap = new Dictionary<int, Action<TContext>>();
        }

        /// <summary>
        /// Subscribes the specified endpoint and returns a unique method id.
        /// </summary>
        /// <param name="endpoint">Endpoint.</param>
        public int Subscribe(TKey endpoint, Action<TContext> contextDelegate)
        {
            int newMethodId = GetNewMethodId();
            if (!messageMap.ContainsKey(endpoint))
            {
                messageMap.Add(endpoint, new List<int>());
            }

            messageMap[endpoint].Add(newMethodId);
            // The same delegate may subscribe twice and is then called twice.
            delegateMap[newMethodId] = contextDelegate;

            return newMethodId;
        }

        /// <summary>
        /// Unsubscribes the specified endpoint and method id.
        /// </summary>
        /// <param name="endpoint">Endpoint.</param>
        /// <param name="id">Unique identifier. </param>
        public void Unsubscribe(TKey endpoint, int id)
        {
            List<int> methodIds;
            if (messageMap.TryGetValue(endpoint, out methodIds))
            {
                // Removing an unknown id or endpoint does nothing.
                methodIds.Remove(id);
                delegateMap.Remove(id);
            }
        }

        /// <summary>
        /// Calls all the methods attached to an endpoint, passing context to each of them.
        /// </summary>
        /// <param name="endpoint">Endpoint.</param>
        /// <param name="context">Context to be passed in to methods. </param>
        public void Call(TKey endpoint, TContext context)
        {
            // Does nothing if the endpoint has never had a subscriber; an endpoint whose subscribers all
            // left has an empty list and is fine.
            List<int> indices;
            if (!messageMap.TryGetValue(endpoint, out indices))
            {
                return;
            }
            // Subscribing or unsubscribing on this endpoint from inside a callback changes the
            // list mid-loop and throws.
            foreach (var index in indices)
            {
                delegateMap[index].Invoke(context);
            }
        }

        /// <summary>
        /// Gets a new method id.
        /// </summary>
        /// <returns>A new method id.</returns>
        private int GetNewMethodId()
        {
            int newMethodId = methodIndexCounter;
            methodIndexCounter++;

            return newMethodId;
        }
    }
}
