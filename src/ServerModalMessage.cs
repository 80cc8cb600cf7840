/*
 * Plain data for a modal message: a title and a list of entries, each pairing an entry type with
 * string data.
 */
using System.Collections.Generic;

public class ServerModalEntry
{
    public ServerModalEntryType entryType;
    public string entryData = "";
    public ServerModalEntry(ServerModalEntryType eType, string eData)
    {
        entryType = eType;
        entryData = eData;
    }
}

public class ServerModalMessage
{
    public string title = "";
    public List<ServerModalEntry> entries;
    public ServerModalMessage(string Title, List<ServerModalEntry> Entries)
    {
        title = Title;
        entries = Entries;
    }
}
