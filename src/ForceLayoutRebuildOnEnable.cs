/*
 * Marks its RectTransform's layout for rebuild whenever the object is enabled, either at once or
 * after a set number of frames.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class ForceLayoutRebuildOnEnable : MonoBehaviour
{
	[SerializeField]
	private int framesToWait;

	void OnEnable()
	{
		// Zero or negative values mark the layout immediately; a value of 2 yields two frames
		// first.
		if (framesToWait > 0)
		{
			StartCoroutine(RebuildAfterNumFrames(framesToWait));
			return;
		}

		LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
	}

	IEnumerator RebuildAfterNumFrames(int numFrames)
	{
		for (int i = 0; i < numFrames; i++)
		{
			yield return null;
		}
		
		LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
	}
}
