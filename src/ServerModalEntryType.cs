/// <summary>
/// Server modal entries: none, short text, long text and banner image.
/// </summary>
public enum ServerModalEntryType
{
    NONE,
    SHORT_TEXT,
    LONG_TEXT,
    BANNER_IMAGE
}
