/*
 * Fills a card's 3D health badge with the HP value and energy type icons, then resizes the badge
 * frame to fit the laid-out content. The resize runs as a coroutine that waits until the object is
 * active in the hierarchy. A second entry point aims the tutorial arrow at either the health text
 * or the type icons.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.UI;

public class Card3DHealthView : MonoBehaviour
{
	/// <summary>
	/// Input for SetHealth; energyTypes is enumerated and each element is cast to EnergyType.
	/// </summary>
	public class HealthData
	{
		public bool isCondensed;

		public IEnumerable energyTypes;

		public int health = 10;

		public bool isNormalHealth = true;
	}

	[Header("Variables")]
	[SerializeField]
	private Color normalColor = Color.white;

	[SerializeField]
	private Color buffedColor = Color.green;

	[SerializeField]
	private float leftPadding = 0.7f;

	[Header("References")]
	[SerializeField]
	private TextMeshPro healthText;

	[SerializeField]
	private GameObject plusIcon;

	[SerializeField]
	private SpriteRenderer[] typeIcons;

	[SerializeField]
	private SpriteRenderer healthFrame;

	[SerializeField]
	private HorizontalLayoutGroup healthEnergyLayout;

	/// <summary>
	/// Text turns buffedColor whenever isNormalHealth is false.
	/// </summary>
	public void SetHealth(HealthData data)
	{
		healthText.text = data.health.ToString();
		healthText.color = (data.isNormalHealth ? normalColor : buffedColor);
		int energyCount = 0;
		// Only the first typeIcons.Length types get an icon, but every type is counted. Example: 3
		// icons and 5 types fill all 3 icons, the count reaches 5, and the plus icon shows.
		foreach (EnergyType energyType in data.energyTypes)
		{
			if (energyCount < typeIcons.Length)
			{
				typeIcons[energyCount].gameObject.SetActive(value: true);
				typeIcons[energyCount].CreateSprite(ManagerSingleton<ResourceManager>.instance.GetEnergyIconLowRes(energyType), 100);
			}
			energyCount++;
		}
		plusIcon.SetActive(energyCount > typeIcons.Length);
		// Hides the icons left over after the last type. Example: 2 types with 3 icons hides icon
		// 2, and the plus icon stays off.
		for (; energyCount < typeIcons.Length; energyCount++)
		{
			typeIcons[energyCount].gameObject.SetActive(value: false);
		}
		// Runs on the shared AnywhereCoroutine runner rather than on this component, so the
		// coroutine can start even while this object is inactive.
		AnywhereCoroutine.Instance.unmanaged.StartCoroutine(UpdateLayoutWidth());
	}

	/// <summary>
	/// -1 does nothing; 0 targets the health text; 1 targets all type icons; any other value passes
	/// an empty list.
	/// </summary>
	public void PointArrowAtElement(int element)
	{
		if (element == -1)
		{
			return;
		}
		List<Transform> arrowTargets = new List<Transform>();
		switch (element)
		{
		case 0:
			arrowTargets.Add(healthText.transform);
			break;
		case 1:
			foreach (SpriteRenderer spriteRenderer in typeIcons)
			{
				arrowTargets.Add(spriteRenderer.transform);
			}
			break;
		}
		PointArrowAtFirstElement(arrowTargets);
	}

	private void PointArrowAtFirstElement(List<Transform> elements)
	{
		FTUEMatchManager.Instance.SetArrowPosToFirstActiveTargetInList(elements);
	}

	/// <summary>
	/// Waits while the object exists but is inactive, and stops if it is destroyed. It rebuilds
	/// both layouts so preferredWidth is current, then widens the frame to that width plus
	/// leftPadding.
	/// </summary>
	private IEnumerator UpdateLayoutWidth()
	{
		while (this && !base.gameObject.activeInHierarchy)
		{
			yield return null;
		}
		if (!this)
		{
			yield break;
		}
		LayoutRebuilder.ForceRebuildLayoutImmediate(healthEnergyLayout.transform as RectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate(healthText.rectTransform);
		healthFrame.size = new Vector3(healthEnergyLayout.preferredWidth + leftPadding, healthFrame.size.y);
	}
}
