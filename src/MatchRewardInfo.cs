/*
 * Holds the four reward totals shown after a match; the constructor takes coins, player XP, rank
 * XP and challenge XP in that order, matching the call in PlayOutroAnimation.
 */
using _Rainier._Core.Scripts.Utils;
using RainierClientSDK.source.Commerce;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.ExpansionChallenge;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using UnityEngine;
using UnityCurrencyType = SharedLogicUtils.source.DataTypes.CurrencyType;

public class MatchRewardInfo
{
    public int Coins;
    public int PlayerXP;
    public int RankXP;
    public int ChallengeXP;
    
    public MatchRewardInfo(int coinAmt, int playerXP, int rankXP, int challengeXP)
    {
        Coins = coinAmt;
        PlayerXP = playerXP;
        RankXP = rankXP;
        ChallengeXP = challengeXP;
    }
}
