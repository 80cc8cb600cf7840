/*
 * Applies the deltas of a metadata modification to the client presentation, in order, yielding
 * inside the loop so one delta's effects finish before the next starts. A sudden-death match mode
 * switches the music to the faster battle state and plays a stinger. A change of turn player
 * notifies MatchManager, then shows a timed turn banner or, during setup, waits for MatchManager's
 * setup routine. The two single-use action keys update or hide that action's token, and any other
 * key has no effect here.
 */
using System.Collections;
using System.Collections.Generic;
using MatchLogic;
using RainierClientSDK;
using LANNOLIX.Coroutines;
using TutorialSystem;
using UnityEngine;
using BoardPos = MatchLogic.BoardPos;
using MetaDataKey = MatchLogic.MetaDataKey;
using MetaDataValue = System.Object;
using SetMetaDataModification = MatchLogic.SetMetaDataModification;

/// <summary>
/// A MatchOperation for SetMetaData Mods.
/// </summary>
public class SetMetaDataOperation : MatchOperation
{
	private static readonly float messageIntroDuration_s = 1.0f;// Animators don't play until Update() is called. We need them to pause for this amount.
	private static readonly float messageDuration_s = 1.5f;
	private static readonly float messageOutroDuration_s = .4f;
	
	private SetMetaDataModification mod;
	/// <summary>
	/// Only these two keys start single-use action handling in RunOperation.
	/// </summary>
	private static readonly List<MetaDataKey> singleUseActionKeys = new List<MetaDataKey>{MetaDataKey.P1Single_Use_DAWithHelpAvailable, MetaDataKey.P2Single_Use_DAWithHelpAvailable};
	
	private static bool IsSingleUseActionKey(MetaDataKey checkKey)
	{
		return singleUseActionKeys.Contains(checkKey);
	}
	
	public SetMetaDataOperation(MatchLogic.MatchOperationResult operation, SetMetaDataModification mod) : base(operation, mod)
	{
		this.mod = mod;
	}

	protected override IEnumerator RunOperation()
	{
		foreach (SetMetaDataModification.SetMetaDataDelta delta in mod.setMetaDataDeltas)
		{
			if (delta.metaDataKey == MetaDataKey.MatchMode)
			{
				if (delta.value is string matchModeString)
				{
					// Compared against the enum's name, because the value arrives as a string.
					if (matchModeString == MatchMode.SuddenDeath.ToString())
					{
						GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.BattleFaster);
						GlobalAudioCollection.instance.initialMatchMusicState = GlobalAudioCollection.MusicState.BattleFaster;
						MatchAudioCollection.instance.Play(MatchAudioCollection.instance.suddenDeathStinger);
					}
				}
			}
			
			// Handle Turn State MetaData
			if (delta.metaDataKey == MetaDataKey.currentTurnPlayerIndex)
			{
				// Turn Change Start up
				int playerIndex = System.Convert.ToInt32((long)delta.value);
				// delta.value is unboxed as a long, so it must arrive as a boxed long;
				// OnPlayerTurn runs before the turn state is read below.
				MonoSingleton<MatchManager>.instance.OnPlayerTurn(playerIndex);

				// Message 
				MatchManager.MatchState currentState = MonoSingleton<MatchManager>.instance.WhoseTurnIsThis(playerIndex);
				
				
				if (currentState != MatchManager.MatchState.Setup)
				{
					MonoSingleton<MatchManager>.instance.MessageBarOverlay.Setup(GetTurnTextLocID(currentState), null, null, .5f);
					// The banner takes 1.0 s intro plus 1.5 s display before Close, then 0.4 s
					// outro, so each non-setup turn change holds the operation for 2.9 s.
					yield return new WaitForSeconds(messageIntroDuration_s);
					yield return new WaitForSeconds(messageDuration_s);
					MonoSingleton<MatchManager>.instance.MessageBarOverlay.Close();
					yield return new WaitForSeconds(messageOutroDuration_s);
				}
				
				// Setup Handles its own messaging within its operation
				if (currentState == MatchManager.MatchState.Setup)
				{
					// Setup turns skip the banner and wait for InitializeSetup instead.
					yield return MonoSingleton<MatchManager>.instance.InitializeSetup();
				}
			}

			if (IsSingleUseActionKey(delta.metaDataKey))
			{
				// Yielding the nested iterator runs it inside this operation before the next delta
				// is handled.
				yield return HandleUsageOfSingleUseAction(delta.metaDataKey);
			}
		}

		operationCompletedNormally = true;
	}

	private IEnumerator HandleUsageOfSingleUseAction(MetaDataKey singleUseMetaDataKey)
	{
		// The origin entity of the player operation decides whose token changes.
		CardInfo cardInfo = CardInfo.Get(operation.playerOperation.originEntityID);

		string r1_tagModAbilityKey = SidebarConfigHelper.GetSingleUseStringKeyForMetaDataKey(singleUseMetaDataKey);
		
		//if we don't have a player to expend for (ex: stadium), we should hide the token as well
		if (cardInfo == null)
		{
			// Without card info, the initiating player's token is toggled and the operation ends;
			// RunOperation resumes with the next delta.
			MonoSingleton<MatchManager>.instance.board.GetPlayer(GetInitiatingPlayer()).ToggleSingleUseActionToken(r1_tagModAbilityKey, true);
			operationCompletedNormally = true;
			yield break;
		}

		// A card is LOCAL when its side matches this client's: a player-1 card is LOCAL on player
		// 1's client and OPPONENT on player 2's.
		PlayerID playerID = cardInfo.isPlayer1 == NetworkMatchController.isPlayer1 ? PlayerID.LOCAL : PlayerID.OPPONENT;
		
		MonoSingleton<MatchManager>.instance.UpdateSingleUseActionAvailability(playerID, r1_tagModAbilityKey, false);
	}
	
	/// <summary>
	/// Plays the matching turn prompt sound while choosing the key, so the sound starts as the
	/// banner is set up; the null-conditional calls skip it when no audio collection exists.
	/// </summary>
	private string GetTurnTextLocID(MatchManager.MatchState state)
	{
		switch (state)
		{
			// RunOperation calls this only for non-setup states, so this case is not reached from
			// it.
			case MatchManager.MatchState.Setup:
				return "match_turn_setup_phase";
			case MatchManager.MatchState.LocalTurn:
				MatchAudioCollection.instance?.Play(MatchAudioCollection.instance?.yourTurnPrompt);
				return "match_turn_player_turn";
			case MatchManager.MatchState.OpponentTurn:
				MatchAudioCollection.instance?.Play(MatchAudioCollection.instance?.opponentTurnPrompt);
				return "match_turn_opponent_turn";
			default:
				return "I AM ERROR";
		}
	}
}
