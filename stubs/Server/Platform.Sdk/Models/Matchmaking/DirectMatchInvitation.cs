// Stand-in for the platform SDK matchmaking models: a friend's direct match invitation and its cancellation.
namespace Platform.Sdk.Models.Matchmaking
{
    public class DirectMatchInvitation
    {
        public string sourceAccountId;
        public string targetAccountId;
        public string gameMode;
    }

    public class CancellationToken
    {
        public string sourceAccountId;
    }
}
