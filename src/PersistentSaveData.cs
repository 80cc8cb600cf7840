/*
 * Save data contract that exposes only a read-write dirty flag.
 */
using Newtonsoft.Json;

public interface PersistentSaveData
{
    bool IsDirty { get; set; }
}
