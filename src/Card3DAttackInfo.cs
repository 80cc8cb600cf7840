/// <summary>
/// Bundles a target card, an amount, a hex effect type and an optional attacking card so FX events
/// can carry them as one unit.
/// </summary>
public class Card3DAttackInfo {
    public Card3D _card;
    public Card3D _attackingCard;
    public int _attackAmount;
    public HexFXType _hexType;

    public Card3DAttackInfo(Card3D card, int amount, HexFXType hType = HexFXType.Damage, Card3D attackingCard = null) {
        _card = card;
        _attackingCard = attackingCard;
        _attackAmount = amount;
        _hexType = hType;
    }
}
