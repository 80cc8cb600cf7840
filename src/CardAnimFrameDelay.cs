/*
 * Card animation step that completes after a fixed number of frames, counted by the shared
 * coroutine helper.
 */
using LANNOLIX.Coroutines;
using LANNOLIX.Commands;

public class CardAnimFrameDelay : CardTransformAnimation
{
    private readonly int framesToWait;

    public CardAnimFrameDelay(int numFrames)
    {
        framesToWait = numFrames;
    }
    
    public override void Play(CardPositioner pos)
    {
        base.Play(pos);
        AnywhereCoroutine.Instance.YieldForFrames(framesToWait).ThenExecute(
            Command.Obtain<CardAnimFrameDelay>(this, (self) => { self.Complete(); }));
    }
}
