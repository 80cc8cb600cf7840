/*
 * Marks an avatar as the opponent's: it uses the OpponentAvatar layer and reports that it is not
 * the player.
 */
using UnityEngine;

public class OpponentAvatarController : AvatarBaseController
{
    protected override string _avatarLayer 
    { 
        get
        {
            return "OpponentAvatar";
        }
    }

    protected override bool _isPlayer
    { 
        get
        {
            return false;
        }
    }
}
