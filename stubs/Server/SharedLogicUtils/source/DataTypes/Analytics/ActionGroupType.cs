// Stand-in for the shared logic library: what a currency or item grant or spend was for (analytics group).
namespace SharedLogicUtils.source.DataTypes.Analytics
{
    public enum ActionGroupType
    {
        ACQUISITION,
        AUTO_CLAIM_UNOPENED_BOOSTER,
        Avatar,
        CLAIM_MATCH_REWARDS,
        CLAIM_PENDING_DUST,
        DECK_CUSTOMIZATION,
        DECK_EDITING,
        EC_RewardGrants,
        GRANTING_SCREEN,
        INBOX_MESSAGE,
        PLAYER_LEVEL_UP,
        Profile,
        QUEST,
        REDEEM_CODE,
        SEASON,
        SEASON_END,
        SEASON_PRIZE_GET,
        shop,
        Shop,
        StorySplashScreen,
        SYSTEM_OPERATION,
        TUTORIAL
    }
}
