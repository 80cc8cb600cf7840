public class HandCameraController
{
	private CameraRig cam;

	public HandCameraController()
	{
		// Reads the camera from the match manager at construction time, so the MatchManager
		// singleton must exist before this controller is created.
		cam = MonoSingleton<MatchManager>.instance.cam;
	}
	
	public void UpdateState(HandFanController.HandState newState)
	{
		// Hand states other than EXPANDED and HIDDEN leave the camera where it is.
		switch(newState)
		{
			case HandFanController.HandState.EXPANDED:
				cam.SetCameraState(CameraRig.CameraState.OPEN_HAND, CameraRig.CameraTransition.MOVE);
				break;
			case HandFanController.HandState.HIDDEN:
				cam.SetCameraState(CameraRig.CameraState.STANDARD, CameraRig.CameraTransition.MOVE);
				break;
		}
	}

	public void PickupCard(Card3D card)
	{
		var targetCameraState = CameraRig.CameraState.OPEN_HAND;
		
		// Daldedor and energy checks come first, so they take priority over the card format checks
		// below.
		if(card.isDaldedor || card.isEnergy)
		{
			//All daldedor and attachable cards move toward the center of the board when picked up
			targetCameraState = CameraRig.CameraState.BENCH;
		}
		else if (card.cardInfo.cardFormat == CardFormat.SUPPORTER)
		{
			targetCameraState = CameraRig.CameraState.OPPONENT;
		}
		else if (card.cardInfo.cardFormat == CardFormat.STADIUM)
		{
			//Stadium that you pick up pans the camera to stadium center like Daldedor pan to Bench cneter
			targetCameraState = CameraRig.CameraState.STADIUM;
		}
		
		cam.SetCameraState(targetCameraState, CameraRig.CameraTransition.MOVE);
	}

	public void ResetCamera()
	{
		cam.SetCameraState(CameraRig.CameraState.OPEN_HAND, CameraRig.CameraTransition.MOVE);
	}
}
