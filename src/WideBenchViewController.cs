using _Rainier.Scripts.Decorators;
using UnityEngine;

public class WideBenchViewController : MonoBehaviour
{
    /// <summary>
    ///     The current bench size we're viewing this round, 5, 6, 7, 8, comes from match state from the match server.
    ///     This setting is used for any visual transitions we may want to queue for this round.
    /// </summary>
    public int CurrentDisplayedBenchLimit { get; private set; } = 5;
    private static readonly int BenchSizeAnimHash = Animator.StringToHash("BenchSize");

    [Header("FX Controller")]
    [SerializeField, RequiredDecorator("This animator is the primary controller for all board configurations")]
    private Animator benchSizeChangeController;
    /// <summary>
    ///     Set from the player bench view, intended to set all visual configurations for this round including changing visbilies,
    ///     creating and destroying row views, and playing any necessary fx. For now we'll simply adjust.
    /// </summary>
    public void SetBenchLimit(int benchLimit)
    {
        // Repeating the same limit does not touch the animator, so transitions are not
        // retriggered.
        if (benchLimit == CurrentDisplayedBenchLimit)
            return;

        CurrentDisplayedBenchLimit = benchLimit;
        benchSizeChangeController.SetInteger(BenchSizeAnimHash, benchLimit);
    }
}
