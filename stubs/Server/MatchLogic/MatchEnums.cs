// Stand-in for the match rules library: the small enums of the match model.
namespace MatchLogic
{
    // Aliases sit right after their member, in value order: ToString then gives the member's own name (src lower-cases it as a format).
    public enum GameMode
    {
        Invalid = 0, NULL = Invalid,
        Standard = 1, STANDARD = Standard, STANDARD_CONSTRUCTED = Standard, MODE_COLLECTION = Standard,
        Expanded = 2, EXPANDED = Expanded, EXPANDED_CONSTRUCTED = Expanded, REFORGE = Expanded, MODE_CONDENSED = Expanded, constructed = Expanded,
        Casual,
        StandardAlt,
        Advanced,
        Friendly, GAMEMODE_FRIEND_MATCH = Friendly,
        Unranked,
        LimitedHex,
        SINGLETHREAD
    }

    public enum GameplayType
    {
        Invalid = 0,
        Standard, STANDARD = Standard,
        Ranked, RANKED = Ranked,
        Casual, CASUAL = Casual,
        Direct, DIRECT_MATCH = Direct,
        Private,
        Playground,
        PVE,
        TEST,
        Season,
        LimitlessCup,
        tutorial
    }

    public enum MatchMode
    {
        NORMAL = 0,
        Offline,
        SuddenDeath
    }

    public enum ActionType
    {
        ACTION_TYPE_ATTACK, ATTACK = ACTION_TYPE_ATTACK, Attack = ACTION_TYPE_ATTACK, attack = ACTION_TYPE_ATTACK, ACTION = ACTION_TYPE_ATTACK, AttackAction = ACTION_TYPE_ATTACK,
        ACTION_TYPE_ABILITY, Ability = ACTION_TYPE_ABILITY, ability = ACTION_TYPE_ABILITY,
        ACTION_TYPE_BENCH_ABILITY,
        ACTION_TYPE_ENERGY_ATTACH, ATTACH = ACTION_TYPE_ENERGY_ATTACH,
        ACTION_TYPE_EVOLUTION, EVOLVE = ACTION_TYPE_EVOLUTION,
        PowerOfUnknownFavor
    }

    public enum ActionProperties
    {
        GX_ATTACK, GX = GX_ATTACK,
        VSTAR_ATTACK,
        VSTAR_POWER, VStarPower = VSTAR_POWER,
        OverrideSetSizeDeltaY
    }

    public enum ActionVFX
    {
        NONE = 0,
        PlayFizzle
    }

    public enum AttachType
    {
        None = 0,
        ToolAttachWithoutParentReplace
    }

    public enum MetaDataKey
    {
        TurnPhase,
        TurnPlayer,
        currentTurnPlayerIndex,
        MatchMode,
        GxAttackUsable,
        initialVStarPowerUsable,
        P1Single_Use_DAWithHelpAvailable,
        P2Single_Use_DAWithHelpAvailable,
        flip,
        REVEALED
    }

    public enum ClientTrigger
    {
        MULLIGAN_SHOW_HAND,
        P1_KO_STARTER,
        P2_KO_STARTER,
        SETUP_STATUS,
        COIN_FLIP,
        INFO_O_METER,
        RPS_RESULT,
        COMM_IN,
        KNOCKED_OUT,
        TRAINER_CARD_CONVERSION,
        CAN_ATTEMPT_RETREAT
    }

    public enum SetupStatus
    {
        IN_PROGRESS
    }

    public enum RPSResult
    {
        DRAW = 0,
        WIN,
        LOSS
    }

    public enum RPSPlayerResult
    {
        TIE = 0,
        PLAYER1_WON,
        PLAYER2_WON,
        WIN,
        LOSE
    }

    public enum OperationStatus
    {
        OPERATION_SUCCESS
    }

    public enum StatusEffectKey
    {
        SPECIAL_CONDITION,
        AutodamageNeg,
        TAGHORIZON_CHECK_LIST
    }

    public enum StatusEffectApplicationType
    {
        Passive,
        REMOVE_ALL_NEGATIVE
    }

    // The stats the server keeps for each gameplay type and mode.
    public enum TrackedStatType
    {
        Invalid = 0,
        GamesPlayed,
        Wins,
        Losses
    }
}
