/*
 * Scroll view that shows text as one instantiated prefab per line, destroying or appending to the
 * previous lines as requested.
 */
using System;
using System.Collections.Generic;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class TMPScrollViewBlob : MonoBehaviour
{
	[SerializeField] private GameObject _tmpPrefab;
	[SerializeField] private Transform _contentTransform;

	private List<GameObject> _textObject = new List<GameObject>();
	private string _displayedText;

	public void PopulateScrollViewWithText(string text, bool overwrite = true)
	{
		// Repeating the last text does nothing, even when overwrite is true.
		if (text == _displayedText)
		{
			return;
		}

		_displayedText = text;

		// Empty lines are kept, so "a\n\nb" creates three objects, the middle one empty.
		String[] lines = text.Split(new string[] { "\r\n", "\r", "\n"},
											StringSplitOptions.None);
		// With overwrite false, the new lines are appended after the existing ones.
		if (overwrite)
		{
			foreach (GameObject textObj in _textObject)
			{
				Destroy(textObj);
			}

			_textObject.Clear();
		}

		foreach (String line in lines)
        {
			GameObject localTextBlob = Instantiate(_tmpPrefab, _contentTransform);
			localTextBlob.GetComponent<LocText>().SetTextDirect(line);
			_textObject.Add(localTextBlob);
		}
	}

	public void Clear()
	{
		foreach (GameObject textObj in _textObject)
		{
			Destroy(textObj);
		}

		_textObject.Clear();
	}

	public void Display()
	{
		this.gameObject.SetActive(true);
	}

	public void Hide()
	{
		this.gameObject.SetActive(false);
	}
}
