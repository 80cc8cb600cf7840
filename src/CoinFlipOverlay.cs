/*
 * Shows the coin-flip overlay. It loads the chosen player's coin art, plays flip animations and
 * sounds, and counts heads and tails for results supplied by the match logic. Open(mode, data)
 * must come before FlipAllCoins, which runs as a coroutine, reads its results from data and waits
 * on the coin animator's isComplete flag between flips. Close hides the parts and deactivates the
 * object two seconds later, unless Open runs first. BlockCoinFlip makes the next Open do nothing.
 */
using LANNOLIX.Audio.API;
using LANNOLIX.Localization;
using UnityEngine;
using MatchLogic;
using System.Collections;

/*
 * This class is responsible for displaying the little UI card flip results (heads/tails, vitality calc, etc).
 *  
 */
public class CoinFlipOverlay : MonoBehaviour
{
	/// <summary>
	/// Seconds per flip by position: 2 for the first, 1 for the next two, and 0.5 for the fifth
	/// flip and every flip after it.
	/// </summary>
	private static readonly float[] flipCountDurations = new float[5] { 2, 1, 1, 0.5f, 0.5f };


	private MatchLogic.CoinFlipModification data;
	public enum CoinFlipMode
	{
		Standard,   //simple coin flippage
		Selection   //first to call flip is goes first
	}
	public enum CoinOverlayState
	{
		Closed,
		Opened
	}


	[Header("Internal References")]
	[SerializeField] private Animator coinAnim;
	[SerializeField] private Animator textAnim;

	[SerializeField] private Animator tailsCountAnim;
	[SerializeField] private Animator headsCountAnim;

	[SerializeField] private Animator landingRing;

	[SerializeField] private LocText resultText;

	[SerializeField] private LocText tailsCountTxt;
	[SerializeField] private LocText headsCountTxt;
	[SerializeField] private string headsLocTextID;
	[SerializeField] private string tailsLocTextID;

	[SerializeField]
	private AssetBundleGraphicLoader flipCoinLoader;

	private Animator mAnim;

	private AnimatedSetActive tailsSA;
	private AnimatedSetActive headsSA;
	private AnimatedSetActive textSA;

	private CoinFlipMode currentMode;
	public CoinOverlayState currentState;

	private int currentNumberOfFlips = 0;
	private int headsCount = 0;
	private int tailsCount = 0;

	/// <summary>
	/// Counts down from data.flipResults.Length; GetFlipResult turns it into the next index to
	/// read.
	/// </summary>
	private int remainingFlips = 0;

	private bool blockFlip = false;

	private void Awake()
	{
		mAnim = GetComponent<Animator>();
		tailsSA = tailsCountAnim.GetComponent<AnimatedSetActive>();
		headsSA = headsCountAnim.GetComponent<AnimatedSetActive>();
		textSA = textAnim.GetComponent<AnimatedSetActive>();
	}




	string myCoinName;
	/// <summary>
	/// Takes the coin from player slot 0 or 1 of the current match and loads its graphic by
	/// lower-cased name. Cancelling a pending HideGO stops a Close from the last two seconds from
	/// hiding the reopened overlay.
	/// </summary>
	public void Open(CoinFlipMode mode, bool usePlayer1Coin)
	{
		if (blockFlip)
		{
			blockFlip = false;
			return;
		}
		myCoinName = NetworkMatchController.currentMatch.players[usePlayer1Coin ? 0 : 1].deckInfo.coin;

		currentMode = mode;
		currentState = CoinOverlayState.Opened;
		Reset();
		gameObject.SetActive(true);

		flipCoinLoader.StartLoad(myCoinName.ToLower());

		mAnim.SetBool("IsOpen", true);
		CancelInvoke("HideGO");

	}

	/// <summary>
	/// The base Open resets the counters first. data and remainingFlips are assigned afterwards,
	/// even when a block made that Open return early.
	/// </summary>
	public void Open(CoinFlipMode mode, MatchLogic.CoinFlipModification data)
	{
		Open(mode, data.useP1Coin);
		this.data = data;
		this.remainingFlips = data.flipResults.Length;
	}

	/// <summary>
	/// Does nothing while textSA is null, that is, before Awake runs or when textAnim has no
	/// AnimatedSetActive.
	/// </summary>
	public void Close()
	{
		if (!CheckNotNull())
		{
			return;
		}
		CloseText();
		CloseCounters();
		mAnim.SetBool("IsOpen", false);
		Invoke("HideGO", 2.0f);
		currentState = CoinOverlayState.Closed;
	}

	public bool CheckNotNull()
	{
		return textSA != null;
	}

	private void HideGO()
	{
		gameObject.SetActive(false);
	}

	public void Reset()
	{
		StopAllCoroutines();

		currentNumberOfFlips = 0;
		headsCount = 0;
		tailsCount = 0;

		headsCountTxt.SetTextDirect(headsCount.ToString());
		tailsCountTxt.SetTextDirect(tailsCount.ToString());
	}


	public IEnumerator FlipAllCoins()
	{
		// Counters appear for more than one result, and for flip-until runs even when there is a
		// single result.
		var multiFlip = data.flipResults.Length > 1 || data.flipUntil;
		ShowCounters(multiFlip);
		for (int seq = 0; seq < data.flipResults.Length; seq++)
		{
			var isHeads = FlipCoin();
			yield return new WaitUntil(isCoinFlipAnimComplete);

			if (currentNumberOfFlips == 0)
			{
				ShowText(isHeads ? LocalizationManager.Instance.GetString(headsLocTextID) : LocalizationManager.Instance.GetString(tailsLocTextID));
			}
			else
			{
				UpdateText(isHeads ? LocalizationManager.Instance.GetString(headsLocTextID) : LocalizationManager.Instance.GetString(tailsLocTextID));
			}

			if (isHeads)
			{
				MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.coinFlipWin);
			}
			else
			{
				MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.coinFlipLoss);
			}

			currentNumberOfFlips++;
			CoinLandedEffect();
			if (multiFlip)
			{
				if (isHeads)
				{
					headsCount++;
					headsCountTxt.SetTextDirect(headsCount.ToString());
					headsCountAnim.SetTrigger("IncreaseCount");
				}
				else
				{
					tailsCount++;
					tailsCountTxt.SetTextDirect(tailsCount.ToString());
					tailsCountAnim.SetTrigger("IncreaseCount");
				}
				// Clearing isComplete makes the next WaitUntil wait for the new flip instead of
				// passing at once. The counts only change in multi-flip runs, so HasFlipped stays
				// false after a single flip.
				coinAnim.SetBool("isComplete", false);
			}
		}
	}

	/// <summary>
	/// Example: 7 flips give 2 + 1 + 1 + 0.5 + 0.5 + 0.5 + 0.5 = 6 seconds; a count of zero or less
	/// gives 0.
	/// </summary>
	public static float GetEstimatedRuntimeForFlip(int numFlips)
	{
		float sum = 0;
		int maxIndex = flipCountDurations.Length - 1;

		for (int i = 0; i < numFlips; ++i)
		{
			sum += flipCountDurations[Mathf.Min(i, maxIndex)];
		}

		return sum;
	}

	private bool FlipCoin()
	{
		var result = GetFlipResult();
		if (myCoinName.ToLower().Substring(myCoinName.Length - 4) == "_mtl")
		{
			MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.coinFlipMetal);
		}
		else
		{
			MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.coinFlipPlastic);
		}
		// NumFlips receives the count from before this flip, so the first flip sends 0.
		coinAnim.SetInteger("NumFlips", currentNumberOfFlips);
		coinAnim.SetBool("isHeads", result);
		coinAnim.SetTrigger("FlipCoin");
		return result;
	}

	/// <summary>
	/// Reads the results in order. For "101" with 3 remaining, index 0 gives '1' (heads), then
	/// index 1 gives '0' (tails). Any character other than '1' counts as tails, and once the
	/// results run out every call returns false.
	/// </summary>
	private bool GetFlipResult()
	{
		if (remainingFlips > 0)
		{
			var indexToGrabFromFlipResults = data.flipResults.Length - remainingFlips;
			remainingFlips--;
			return data.flipResults[indexToGrabFromFlipResults] == '1';
		}
		return false;
	}

	public void ShowCounters(bool show)
	{
		if (!show)
			return;

		tailsSA.Show();
		headsSA.Show();
	}

	public void CloseCounters()
	{
		tailsSA.Hide();
		headsSA.Hide();
	}

	public void ShowText(string newText)
	{
		textSA.Show();
		resultText.SetTextDirect(newText);
	}

	public void CloseText()
	{
		textSA.Hide();
	}

	public void UpdateText(string newText)
	{
		textAnim.SetTrigger("UpdateText");
		resultText.SetTextDirect(newText);
	}

	public void CoinLandedEffect()
	{
		landingRing.SetTrigger("Activate");
	}

	private bool isCoinFlipAnimComplete()
	{
		return coinAnim.GetBool("isComplete");
	}

	public bool HasFlipped()
	{
		return headsCount > 0 || tailsCount > 0;
	}

	public void BlockCoinFlip()
	{
		blockFlip = true;
	}
}
