// Stand-in for the match rules library: status effects and special conditions on cards and players.
using System;
using System.Collections.Generic;

namespace MatchLogic
{
    public class StatusEffect
    {
        public StatusEffectKey statusEffectType;
        public StatusEffectApplicationType statusEffectApplicationType;
        public string locID;
        public bool hideVisualsFromClient;
        public int effectEnumValue;

        public int GetEffectEnumValue() => effectEnumValue;
    }

    public static class SpecialConditionEffect
    {
        public enum EffectTag
        {
            Asleep,
            Burn, BURNED = Burn,
            Confused,
            Paralyzed,
            Poison, POISONED = Poison
        }
    }

    public class AppliedStatusEffect
    {
        public StatusEffect statusEffect;
        public string actionSourceID;
        public string appliedByEntityID;
        public string actionName;
        public int intVal;
        public string strVal;
        public List<Tuple<string, string>> locParams = new List<Tuple<string, string>>();

        public string GetLocId() => statusEffect?.locID;

        public List<Tuple<string, string>> GetLocParams() => locParams;
    }
}
