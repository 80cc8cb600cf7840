/*
 * Hands control of the opponent to the bot's own AI and advances at once.
 */
using RainierClientSDK;

public class FTUEAIAutoplay : RainierStateMachineBehaviour {
	protected override void EnterState()
	{
		OfflineAdapter.GetBot().StartAI();
		NextState();
	}
}
