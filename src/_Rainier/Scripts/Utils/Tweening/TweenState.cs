/*
 * Tween lifecycle states with explicit values from None 0 to Complete 4.
 */
namespace _Rainier.Scripts.Utils.Tweening
{
    public enum TweenState
    {
        None = 0,
        Start = 1,
        Playing = 2,
        End = 3,
        Complete = 4
    }
}
