/// <summary>
/// A BasicMover subtype that adds no members of its own.
/// </summary>
public class MulliganDisplayMover : BasicMover  {

}
