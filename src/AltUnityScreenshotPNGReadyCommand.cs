/*
 * Holds the screenshot bytes given at construction and returns them, read as ASCII text, as the
 * command's reply.
 */
using UnityEngine.SceneManagement;
using System.Text;

class AltUnityScreenshotPNGReadyCommand : AltUnityCommand
{
	byte [] screenshotData;

	public AltUnityScreenshotPNGReadyCommand(byte [] screenshotData)
	{
		this.screenshotData = screenshotData;
	}

	public override string Execute()
	{
		
			return Encoding.ASCII.GetString (screenshotData);

		
	}
}
