// Stand-in for the match rules library: the actions a match offers (attacks, abilities, passives, triggers).
using System.Collections.Generic;

namespace MatchLogic
{
    public class MatchAction
    {
        public string actionGuid;
        public string actionName;
        public ActionType actionType;
        public string actionSourceID;
        public string parentEntityID;
        public List<ActionProperties> actionProperties = new List<ActionProperties>();

        public string actionGUID => actionGuid;
    }

    public class CardAction : MatchAction
    {
        public string overrideNameLocID;
        public string overrideBodyLocID;
        public bool asOftenAsYouLike;
        public bool worksOutOfPlay;
    }

    public class PassiveAction : MatchAction
    {
        public string overrideBodyLocID;
    }

    public class TriggeredAction : MatchAction
    {
    }
}
