/*
 * Makes a player-called coin flip land on the configured result. When the match overlay drawer
 * opens, the coroutine attaches a heads handler to the first button it finds and a tails handler
 * to the second. It counts buttons across both button grids and single buttons, and ignores any
 * further buttons. Each handler sets the coin state before the flip resolves, and the coroutine
 * advances once the drawer closes.
 */
using System.Collections;
using RainierClientSDK;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.UI;

public class FTUESmartCoinFlip : RainierStateMachineBehaviour
{
    public enum Result
    {
        Success,
        Failure
    }

    [SerializeField]
    private Result result;
    protected override void EnterState()
    {
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(Delay());
    }

    private IEnumerator Delay()
    {
        ModalElementContainer drawer = MonoSingleton<MatchManager>.instance.MatchOverlayContainer.Drawer;
        while (drawer.IsClosed)
        {
            yield return null;
        }
        
        // One counter spans all options, so a grid holding one button followed by a single button
        // gives heads to the grid button and tails to the single one.
        int curr = 0;
        foreach (ModalDrawerOption option in drawer.CurrentOptions)
        {
            if (option is ButtonGridModalOption buttonGrid)
            {
                foreach (SimpleButtonModalOption button in buttonGrid.GetSpawnedButtons())
                {
                    if (curr == 0)
                    {
                        button.AddClickListener(ChooseHeads);
                    }
                    else if (curr == 1)
                    {
                        button.AddClickListener(ChooseTails);
                    }

                    curr++;
                }
            }
            else if (option is SimpleButtonModalOption simpleButton)
            {
                if (curr == 0)
                {
                    simpleButton.AddClickListener(ChooseHeads);
                }
                else if (curr == 1)
                {
                    simpleButton.AddClickListener(ChooseTails);
                }
                curr++;
            }
        }

        while (!drawer.IsClosed)
        {
            yield return null;
        }
        NextState();
    }

    
    private void ChooseHeads()
    {
        // With Success, picking heads sets state 0 and picking tails sets 1; with Failure the two
        // are swapped, giving 1 for heads and 0 for tails.
        OfflineMessageHandler.SetCoinState(result == Result.Success ? 0 : 1);
    }
    
    private void ChooseTails()
    {
        OfflineMessageHandler.SetCoinState(result == Result.Success ? 1 : 0);
    }
}
