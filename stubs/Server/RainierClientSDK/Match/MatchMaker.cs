// Stand-in for the game server's client SDK: matchmaking and direct (friend) matches; the StandInServer pairs the player with a local bot.
using System;
using System.Collections.Generic;
using Platform.Sdk.Models.Matchmaking;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.Services.Query.Contexts;
using StandInServer;

namespace RainierClientSDK.source.Matchmaking
{
    public class MatchMakerTimerSettings
    {
        public int directMatchTimeoutMs;
        public int matchmakingRetryMs;
        public int matchCreatedTimeoutMs;
        public int pollIntervalMs;

        public MatchMakerTimerSettings(int directMatchTimeoutMs, int matchmakingRetryMs, int matchCreatedTimeoutMs, int pollIntervalMs)
        {
            this.directMatchTimeoutMs = directMatchTimeoutMs;
            this.matchmakingRetryMs = matchmakingRetryMs;
            this.matchCreatedTimeoutMs = matchCreatedTimeoutMs;
            this.pollIntervalMs = pollIntervalMs;
        }
    }

    public static class MatchMaker
    {
        public static bool InMatchmaking { get; private set; }
        public static Dictionary<string, DirectMatchInvitation> pendingDirectMatchInvitations { get; } = new Dictionary<string, DirectMatchInvitation>();

        public static event Action<DirectMatchInvitation> onDirectMatchInvitation;
        public static event Action<CancellationToken> onDirectMatchCancellation;
        // (matchID, match) once matchmaking has created the player's match.
        public static event Action<string, MatchCreated> onMatchCreated;

        // How long a queued player waits for an opponent; a bot match (PVE, TEST, tutorial) is paired at once.
        public const float OpponentWaitSeconds = 3f;
        // The queue entry waiting (each entry is numbered, so a cancelled one is never paired) and its error answer.
        private static int entry;
        private static Action<ErrorResponse> onQueuedError;

        // Enters the queue; the StandInServer pairs the player with a bot once the wait is over and answers onJoined
        // as the game is joined, or onError when the entry is cancelled.
        public static void EnterMatchmaking(MatchmakingContext context, Action<string> onJoined, Action<ErrorResponse> onError)
        {
            var server = LocalServer.Instance;
            // An offline match (tutorial, test) may come without a server deck: its sides are the offline setup's.
            if (context == null || !server.Matches.CanCreate(context.deckID, context.gameplayType.ToString()))
            {
                onError?.Invoke(new ErrorResponse(42060, "no active deck"));
                return;
            }
            InMatchmaking = true;
            onQueuedError = onError;
            int queued = ++entry;
            bool bot = context.gameplayType == MatchLogic.GameplayType.PVE || context.gameplayType == MatchLogic.GameplayType.TEST || context.gameplayType == MatchLogic.GameplayType.tutorial;
            float due = UnityEngine.Time.unscaledTime + (bot ? 0f : OpponentWaitSeconds);
            void Pair()
            {
                if (!InMatchmaking || queued != entry)
                {
                    return;
                }
                if (UnityEngine.Time.unscaledTime < due)
                {
                    server.Later(Pair);
                    return;
                }
                InMatchmaking = false;
                onQueuedError = null;
                onJoined?.Invoke("joined");
                var created = server.Matches.Create(context.deckID, context.gameplayType.ToString(), context.gameMode.ToString());
                server.Later(() => MatchService.RaiseReadyUp(created.matchId));
                onMatchCreated?.Invoke(created.matchId, created);
            }
            server.Later(Pair);
        }

        // Leaves the queue: the waiting entry is answered with a cancellation error.
        public static void RequestCancelMatchmaking()
        {
            if (!InMatchmaking)
            {
                return;
            }
            InMatchmaking = false;
            var onError = onQueuedError;
            onQueuedError = null;
            LocalServer.Instance.Later(() => onError?.Invoke(new ErrorResponse(42063, "matchmaking cancelled")));
        }

        // No other player is online on this machine: the invitation is never answered.
        public static void SendDirectMatch(FriendDirectMatchContext context, SignedAccountId friend, Action<string> onSent, Action<ErrorResponse> onError)
        {
            if (friend == null || !LocalServer.Instance.Friends.Friends.ContainsKey(friend.accountId))
            {
                onError?.Invoke(new ErrorResponse(42061, "not a friend"));
                return;
            }
            onSent?.Invoke("sent");
        }

        public static void AcceptDirectMatchInvitation(FriendDirectMatchContext context, SignedAccountId friend, Action<string> onAccepted, Action<ErrorResponse> onRejected, Action<ErrorResponse> onError)
        {
            if (friend == null || !pendingDirectMatchInvitations.Remove(friend.accountId))
            {
                onRejected?.Invoke(new ErrorResponse(42062, "no invitation from this player"));
                return;
            }
            onAccepted?.Invoke("accepted");
        }

        public static void CancelDirectMatch(SignedAccountId friend)
        {
            if (friend != null && pendingDirectMatchInvitations.Remove(friend.accountId))
            {
                onDirectMatchCancellation?.Invoke(new CancellationToken { sourceAccountId = friend.accountId });
            }
        }
    }
}
