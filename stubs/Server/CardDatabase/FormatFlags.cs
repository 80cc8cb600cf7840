// Stand-in for the card database library: the format/stage/trait flags of a card row.
using System;

namespace CardDatabase.DataAccess
{
    [Flags]
    public enum FormatFlags : long
    {
        BASIC = 1L << 0, Basic = BASIC,
        STAGE1 = 1L << 1, Stage1 = STAGE1,
        STAGE2 = 1L << 2,
        Stage1_EX = 1L << 3,
        V = 1L << 4,
        V_MAX = 1L << 5,
        VMAX = 1L << 6, VMax = VMAX,
        VSTAR = 1L << 7,
        V_STAR = 1L << 8,
        V_UNION = 1L << 9,
        V_BATTLE = 1L << 10,
        EX = 1L << 11,
        BREAK = 1L << 12,
        PRISM_STAR = 1L << 13, PrismStar = PRISM_STAR,
        TAG_TEAM = 1L << 14,
        TAG_LEGEND = 1L << 15,
        TAG_RESTRICTED = 1L << 16,
        TAG_TERA = 1L << 17,
        ACE_SPEC = 1L << 18,
        ITEM = 1L << 19,
        STADIUM = 1L << 20,
        Trainer = 1L << 21,
        Energy = 1L << 22,
        Accelerating = 1L << 23,
        Dragon = 1L << 24,
        UltraBeast = 1L << 25,
        STARTER = 1L << 26,
        STD = 1L << 27,
        AlternateCostume = 1L << 28,
        IgnoreAlternateFilter = 1L << 29,
        SplitTTrainerItem = 1L << 30,
        SplitTTrainerSupporter = 1L << 31,
        SplitTTrainerStadium = 1L << 32,
        SplitTTrainerTool = 1L << 33,
        TrainerItemAceSpec = 1L << 34,
        EnergySpecialHasFormat = 1L << 35,
        DaldedorIsRadiant = 1L << 36,
        DaldedorIsVUnion = 1L << 37,
        DaldedorNameRuleBoxPrismStar = 1L << 38
    }

    public enum GeneralCardType
    {
        Daldedor,
        Trainer,
        Energy
    }

    public enum CardVariant
    {
        Named,
        Variant,
        ParallelHoloTempLength,
        ParallelHoloPerpetualLength
    }
}
