// Stand-in for the game's own classes that the plugin calls: the world's objects (ZDO, ZDOMan),
// its prefabs (ZNetScene, Piece), the minimap and its pins. Not the game: no network, no saving.
#nullable disable // the game's assemblies carry no nullable annotations
using UnityEngine;

public record struct ZDOID(long id);

public class ZDO
{
    public ZDOID m_uid;
    internal int m_prefab;
    internal Vector3 m_position;
    internal bool m_destroyed;

    public bool IsValid() => !m_destroyed;
    public Vector3 GetPosition() => m_position;
    public void SetPosition(Vector3 position) => m_position = position;
    public int GetPrefab() => m_prefab;
}

public class ZDOMan
{
    public static ZDOMan instance;
    // A scan looks at a handful of objects per call, so a world takes several calls.
    private const int ChunkSize = 4;
    // Ids stay unique across worlds, as the game's do.
    private static long _lastId;
    private readonly List<ZDO> _objects = new();

    public ZDO CreateNewZDO(Vector3 position, string prefab)
    {
        var zdo = new ZDO { m_uid = new ZDOID(++_lastId), m_prefab = prefab.GetStableHashCode(), m_position = position };
        _objects.Add(zdo);
        return zdo;
    }

    public void DestroyZDO(ZDO zdo)
    {
        zdo.m_destroyed = true;
        _objects.Remove(zdo);
    }

    public ZDO GetZDO(ZDOID id) => _objects.Find(zdo => zdo.m_uid == id);

    public bool GetAllZDOsWithPrefabIterative(string prefab, List<ZDO> zdos, ref int index)
    {
        int hash = prefab.GetStableHashCode();
        int end = Math.Min(index + ChunkSize, _objects.Count);
        for (; index < end; index++)
        {
            if (_objects[index].m_prefab == hash) zdos.Add(_objects[index]);
        }
        return index >= _objects.Count;
    }
}

public class ZNetScene
{
    public static ZNetScene instance;
    private readonly GameObject[] _prefabs;

    public ZNetScene(params GameObject[] prefabs) => _prefabs = prefabs;

    public GameObject GetPrefab(string name) => Array.Find(_prefabs, prefab => prefab.name == name);
}

public class Piece : MonoBehaviour
{
    public Sprite m_icon;
}

public class Minimap
{
    public static Minimap instance;

    public enum PinType { Icon0, Icon1, Icon2, Icon3, Icon4 }

    public class PinData
    {
        public string m_name = "";
        public PinType m_type;
        public Vector3 m_pos;
        public bool m_save;
        public bool m_checked;
        public bool m_doubleSize;
    }

    public class SpriteData
    {
        public PinType m_name;
        public Sprite m_icon;
    }

    // The index of a sprite here is its pin type.
    public List<SpriteData> m_icons = Enum.GetValues<PinType>()
        .Select(type => new SpriteData { m_name = type, m_icon = new Sprite { name = type.ToString() } }).ToList();
    public List<PinData> m_pins = new();

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID, Splatform.PlatformUserID author)
    {
        var pin = new PinData { m_name = name, m_type = type, m_pos = pos, m_save = save, m_checked = isChecked };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin) => m_pins.Remove(pin);
}

public static class StringExtensions
{
    // FNV-1a: the same on every run, unlike string.GetHashCode.
    public static int GetStableHashCode(this string text)
    {
        uint hash = 2166136261;
        foreach (char c in text) hash = (hash ^ c) * 16777619;
        return (int)hash;
    }
}

namespace Splatform
{
    public struct PlatformUserID { }
}
