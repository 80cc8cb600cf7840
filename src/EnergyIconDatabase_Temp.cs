/*
 * Maps energy types to icon textures held in two inspector arrays, one for filled icons and one
 * for empty icons, indexed by the enum's integer value.
 */
using SharedSDKUtils;

using UnityEngine;
using UnityEngine.UI;

using MatchLogic;

public class EnergyIconDatabase_Temp : MonoSingleton<EnergyIconDatabase_Temp>
{
#pragma warning disable 0649
	[SerializeField] private Texture2D[] EnergyIcons = new Texture2D[12];

	[SerializeField] private Texture2D[] EmptyEnergyIcons = new Texture2D[12];
#pragma warning restore 0649

	protected override void Awake()
	{
		base.Awake();
	}

	public void AssignEnergyIcon(Graphic graphic, EnergyType type, bool isFilled = true)
	{
		// Graphics other than RawImage are left unchanged.
		RawImage rawImage = graphic as RawImage;
		if (rawImage != null)
		{
			rawImage.texture = isFilled ? EnergyIcons[(int)type] : EmptyEnergyIcons[(int)type];
		}
	}

	public Texture2D GetEnergyIcon(EnergyType eType)
	{
		// Darkpsychic and INVALID get no icon; every other type indexes EnergyIcons directly, so
		// the array must cover those enum values.
		switch (eType)
		{
			case EnergyType.Darkpsychic:
			case EnergyType.INVALID:
				return null;
		}

		return EnergyIcons[ (int)eType ];
	}
}
