/// <summary>
/// Resource load sources with explicit values 0 to 3.
/// </summary>
public enum ResourceLoadType
{
    Streaming = 0,
    AssetBundle = 1,
    Resources = 2,
    External = 3
}
