// The game's own card data: the match card info of a card the local player holds face up.
public class PlayerCardInfo : RainierClientSDK.CardInfo
{
}
