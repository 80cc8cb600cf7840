/*
 * Plays the end-of-match result overlay. It shows the banner, activates either the victory or the
 * defeat animation, sets the game-end reason text and plays the matching audio.
 * ShowMatchResultOverlay records the outcome and picks the result animator that HideBanner and
 * SkipToSequenceEnd later act on, so it must be called before either of them. The integer trigger
 * and the end-state names are optional, and where one is empty the result animator's object is
 * deactivated instead.
 */
using LANNOLIX.Audio.API;
using UnityEngine;
using _Rainier.Scripts.Decorators;

public class BattleOutro : MonoBehaviour
{
	[SerializeField]
	[Header("Internal References")]
	private AnimatedSetActive bannerVis;

	[SerializeField]
	private GameObject pVictory;

	[SerializeField]
	private AudioControlHook winClip;
	[SerializeField]
	private AudioControlHook loseClip;

	[SerializeField]
	private CentralMessageBar gameEndReasonDisplay;

	[SerializeField]
	[RequiredDecorator("Victory Animation")]
	private Animator victoryAnimator;
	[SerializeField]
	[RequiredDecorator("Defeat Animation")]
	private Animator defeatAnimator;

	//Below vars only needed if animations aren't triggered automatically on SetActive(true)
	[SerializeField]
	[Header("If the animations are not triggered automatically when enabled, use these flags")]
	private string animationTriggerName;
	[SerializeField]
	private int victoryAnimationTriggerValue;
	[SerializeField]
	private int defeatAnimationTriggerValue;
	[SerializeField]
	private int hideAnimationTriggerValue;

	[SerializeField]
	private string endVictoryAnimationName;
	[SerializeField]
	private string endDefeatAnimationName;

	[SerializeField]
	private float abbreviatedDelay = 2.0f;

	public float AbbreviatedDelay { get { return abbreviatedDelay; } }

	private Animator resultAnimator;

	private bool didLocalWin;

	/// <summary>
	/// Tilts the overlay back 30 degrees around X when the match runs in landscape-left; other
	/// orientations keep the prefab rotation.
	/// </summary>
	private void Awake()
	{
		if (MatchManager.instance.MatchOrientation == ScreenOrientation.LandscapeLeft)
		{
			transform.localRotation = Quaternion.Euler(-30, 0, 0);
		}
	}

	/// <summary>
	/// Only one of the two animator objects is left active. The integer parameter is set only when
	/// animationTriggerName is filled in; otherwise activating the object is the only thing that
	/// starts the animation.
	/// </summary>
	public void ShowMatchResultOverlay(bool didLocalPlayerWin, string gameEndReasonLocID)
	{
		didLocalWin = didLocalPlayerWin;
		bannerVis.Show();

		pVictory.SetActive(didLocalPlayerWin);
		victoryAnimator.gameObject.SetActive(didLocalPlayerWin);
		defeatAnimator.gameObject.SetActive(!didLocalPlayerWin);

		gameEndReasonDisplay.Setup(gameEndReasonLocID, null, null);

		resultAnimator = didLocalWin ? victoryAnimator : defeatAnimator;
		if (!string.IsNullOrEmpty(animationTriggerName))
			resultAnimator.SetInteger(animationTriggerName, didLocalWin ? victoryAnimationTriggerValue : defeatAnimationTriggerValue);

		PlayResultsAudioCue(didLocalPlayerWin);
	}

	private void PlayResultsAudioCue(bool didLocalPlayerWin)
	{
		var MAC = MatchAudioCollection.instance;

		// The energy-based jumbotron sound is stopped before either result cue starts.
		MatchAudioCollection.instance?.StopEnergyBasedJumbotronSFX();

		if (didLocalPlayerWin)
		{
			MAC?.Play(MAC.victoryAudio);
			winClip.Play("");
		}
		else
		{
			MAC?.Play(MAC.defeatAudio);
			loseClip.Play("");
		}
	}

	/// <summary>
	/// With a trigger name, the hide value is sent to the animator and its object stays active;
	/// without one, the object is simply deactivated.
	/// </summary>
	public void HideBanner()
	{
		bannerVis.Hide();
		if (!string.IsNullOrEmpty(animationTriggerName))
			resultAnimator.SetInteger(animationTriggerName, hideAnimationTriggerValue);
		else
			resultAnimator.gameObject.SetActive(false);
	}

	/// <summary>
	/// Speeds the banner transition to 100 and jumps the result animator straight to the end state
	/// for the recorded outcome.
	/// </summary>
	public void SkipToSequenceEnd()
	{
		bannerVis.SetTransitionSpeed(100);
		var animationToPlay = didLocalWin ? endVictoryAnimationName : endDefeatAnimationName;

		if (!string.IsNullOrEmpty(animationToPlay))
			resultAnimator.Play(animationToPlay);
		else
			resultAnimator.gameObject.SetActive(false);
	}
}
