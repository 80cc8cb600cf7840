// Stand-in for the match rules library: the context handed to the dynamic string formatter.
using System;
using System.Collections.Generic;

namespace MatchLogic
{
    public interface IContextData
    {
        string actionSourceID { get; }
        string actionName { get; }
        string cardName { get; }
        IList<Tuple<string, string>> locParams { get; }
    }

    public interface IEffectContextData
    {
        string stringVal { get; }
        string effectStringVal { get; }
        int intVal { get; }
        bool isPlayer1 { get; }
        IList<Tuple<string, string>> locParams { get; }
    }

    public class ContextData : IContextData
    {
        public string actionSourceID { get; }
        public string actionName { get; }
        public string cardName { get; }
        public IList<Tuple<string, string>> locParams { get; }

        public ContextData(string actionSourceID, string actionName, string cardName, IList<Tuple<string, string>> locParams)
        {
            this.actionSourceID = actionSourceID;
            this.actionName = actionName;
            this.cardName = cardName;
            this.locParams = locParams;
        }
    }

    public class EffectContextData : IEffectContextData
    {
        public string stringVal { get; }
        public string effectStringVal { get; }
        public int intVal { get; }
        public bool isPlayer1 { get; }
        public IList<Tuple<string, string>> locParams { get; }

        public EffectContextData(string stringVal, string effectStringVal, int intVal, bool isPlayer1, IList<Tuple<string, string>> locParams)
        {
            this.stringVal = stringVal;
            this.effectStringVal = effectStringVal;
            this.intVal = intVal;
            this.isPlayer1 = isPlayer1;
            this.locParams = locParams;
        }
    }
}
