// Stand-in for the Unity engine: AssetBundle (a folder of plain asset files read like Resources) and SpriteAtlas.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        string m_Folder;

        AssetBundle() { }

        public static AssetBundle LoadFromFile(string path)
        {
            // Takes a folder where Unity takes a bundle file; a path that is no folder gives null.
            if (!Directory.Exists(path)) return null;
            return new AssetBundle { m_Folder = path, name = Path.GetFileName(path.TrimEnd('/', '\\')) };
        }

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name, Type type) => Resources.LoadFrom(m_Folder, AssetFileName(name), type);

        /// <summary>A bundle's asset names are matched ignoring case, as the engine matches them.</summary>
        string AssetFileName(string name)
        {
            foreach (var file in Directory.GetFiles(m_Folder))
                if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase)) return Path.GetFileNameWithoutExtension(file);
            return name;
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            var list = new List<T>();
            var names = new HashSet<string>();
            foreach (var file in Directory.GetFiles(m_Folder))
                if (names.Add(Path.GetFileNameWithoutExtension(file)) && LoadAsset(Path.GetFileNameWithoutExtension(file), typeof(T)) is T t)
                    list.Add(t);
            return list.ToArray();
        }

        /// <summary>
        /// The argument is ignored; Unity with true also unloads objects loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) => Destroy(this);
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        [SerializeField] Sprite[] m_Sprites = new Sprite[0];

        public Sprite GetSprite(string name)
        {
            foreach (var s in m_Sprites)
                if (s != null && s.name == name) return s;
            return null;
        }
    }
}
