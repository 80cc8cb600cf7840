/*
 * Stores PersistentSaveData objects as binary-serialized files at a given path, loads them back,
 * and deletes them.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public static class FileSaveOperations {
    /// <summary>
    /// A missing file is not an error: a default T is created, written to disk at once and
    /// returned.
    /// </summary>
    public static T Load<T>(string loadPath) where T : PersistentSaveData, new() {
        if (!File.Exists(loadPath)) {
            T newSave = new T();
            Save(newSave, loadPath);
            return newSave;
        }

        BinaryFormatter formatter = new BinaryFormatter();
        using (FileStream fs = new FileStream(loadPath, FileMode.Open)) {
            return (T)formatter.Deserialize(fs);
        }
    }

    public static void Save<T>(T saveObject, string savePath) where T : PersistentSaveData {
        BinaryFormatter formatter = new BinaryFormatter();
        using (FileStream fs = new FileStream(savePath, FileMode.OpenOrCreate)) {
            formatter.Serialize(fs, saveObject);
            // Cleared only after Serialize returns, so a failed write leaves the object marked
            // dirty.
            saveObject.IsDirty = false;
        }
    }

    public static void DeleteSave(string fullpath) {
        if (File.Exists(fullpath)) {
            Debug.Log("Save file found at " + fullpath + ", proceeding to delete file.");
            File.Delete(fullpath);
        } else {
            Debug.Log("Save file at " + fullpath + " not found.");
        }
    }
}
