// Stand-in for the shared logic library: currencies; the several names of one currency share its value (GOLD the hard one, SPHERES the soft one, as the client shows them).
namespace SharedLogicUtils.source.DataTypes
{
    public enum CurrencyType
    {
        NONE = 0,
        Invalid = NONE,
        ANY = NONE,
        Soft = 1,
        SOFT = Soft,
        softCurrency = Soft,
        SoftCurrency = Soft,
        Coins = Soft,
        COINS = Soft,
        SPHERES = Soft,
        Hard = 2,
        HARD = Hard,
        hardCurrency = Hard,
        HardCurrency = Hard,
        Crystals = Hard,
        CRYSTALS = Hard,
        GOLD = Hard,
        Trader = 3,
        TRADER = Trader,
        tradeCurrency = Trader,
        TradeCurrency = Trader,
        Credits = Trader,
        CREDITS = Trader,
        DUST = Trader,
        RAINER_CURRENCY = Trader,
        UNIVERSAL = Trader,
        VECTOR = Trader,
        TICKET = 4,
        Iap = 5,
        IAP_CURRENCY = Iap,
        premium = Iap,
        real_money = Iap,
        CASH = Iap
    }
}
