// The game's own card movers: marks a mover that plays its own animation sequence on the card slot.
public interface ISequenceProvider
{
}
