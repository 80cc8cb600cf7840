/// <summary>
/// Four texture references for one avatar texture set, stored as strings.
/// </summary>
public class AvatarTextureSet
{
	public string Diffuse;
	public string Normal;
	public string Metallic;
	public string Emission;
}
