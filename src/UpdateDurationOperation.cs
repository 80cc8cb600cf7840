using System.Collections;

/// <summary>
/// Applies a duration update modification, which needs no changes on the client.
/// </summary>
public class UpdateDurationOperation : MatchOperation
{
    private MatchLogic.UpdateDurationModification updateMod;

    public UpdateDurationOperation(MatchLogic.MatchOperationResult operation, MatchLogic.UpdateDurationModification mod) : base(operation, mod)
    {
        updateMod = mod;
    }

    protected override IEnumerator RunOperation()
    {
        // No client-side state to update based on durations updating, so operation is guaranteed to successfully complete.
        operationCompletedNormally = true;
        yield break;
    }
}
