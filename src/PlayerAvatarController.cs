/*
 * Gives the player's avatar the PlayerAvatar layer and keeps the base class's other behaviour.
 */
using UnityEngine;

public class PlayerAvatarController : AvatarBaseController 
{
    protected override string _avatarLayer 
	{ 
		get
		{
			return "PlayerAvatar";
		}
	}
}
