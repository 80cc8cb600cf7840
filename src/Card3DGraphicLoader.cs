/// <summary>
/// Card loader that keeps its bundles alive and, on Awake, applies default material properties with
/// the shadow darkness limit set to zero.
/// </summary>
public class Card3DGraphicLoader : CardBasicGraphicLoader
{
	private static Card.CardMaterialProperties defaultMaterialProperties = new Card.CardMaterialProperties
	{
		shadowDarknessLimit = 0f
	};

	public override bool KeepAlive => true;

	private void Awake()
	{
		SetMaterialProperties(defaultMaterialProperties);
	}
}
