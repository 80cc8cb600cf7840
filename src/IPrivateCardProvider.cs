public interface IPrivateCardProvider
{
    /// <summary>
    /// Retrieves the Private Card at the given index. Does not check "isPrivate" status. Returns null if no cards are found
    /// </summary>
    /// <param name="privateCardIndex">index to access uiCard_private</param>
    public Card3D GetPrivateCardAtIndex(int privateCardIndex);

    /// <summary>
    /// Returns only private cards! Does not pass the data container its card is on! 
    /// </summary>
    public Card3D GetFirstPrivateCard();
}
