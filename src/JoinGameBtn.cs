/*
 * A click sets a pending-join flag once, and no shown code clears it.
 */
using UnityEngine;

public class JoinGameBtn : InteractableButton
    {
        bool pendingJoin;
        
        public override void OnClick()
        {
        if (!pendingJoin)
        {
            pendingJoin = true;
        }
        }
}
