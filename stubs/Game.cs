// Stand-in for the game's own classes: only the members that the plug-in, the example and the tests call.
using UnityEngine;

public record struct ZDOID(long UserID, uint ID);

public class ZDO
{
	private readonly Dictionary<string, object> values = new();

	public ZDOID m_uid;
	public Vector3 m_position;

	public void Set(string name, int value) => values[name] = value;

	public void Set(string name, long value) => values[name] = value;

	public int GetInt(string name, int defaultValue = 0) => values.TryGetValue(name, out object value) ? (int)value : defaultValue;

	public long GetLong(string name, long defaultValue = 0) => values.TryGetValue(name, out object value) ? (long)value : defaultValue;
}

public class ZDOMan
{
	private readonly Dictionary<ZDOID, ZDO> objectsByID = new();

	public static ZDOMan instance { get; } = new();

	public ZDO CreateNewZDO(Vector3 position, int prefabHash)
	{
		ZDO zdo = new() { m_uid = new ZDOID(0, (uint)objectsByID.Count + 1), m_position = position };
		return objectsByID[zdo.m_uid] = zdo;
	}

	public ZDO GetZDO(ZDOID id) => objectsByID[id];

	public void ForceSendZDO(ZDOID id)
	{
	}
}

public class ZoneSystem
{
	public readonly Dictionary<int, ZoneLocation> m_locationsByHash = new();

	public static ZoneSystem instance { get; } = new();

	public ZoneLocation GetLocation(int hash) => m_locationsByHash.TryGetValue(hash, out ZoneLocation location) ? location : null!;

	public class ZoneLocation
	{
		public GameObject m_prefab = null!;
	}
}

public class ZNetScene
{
	public readonly Dictionary<ZDO, ZNetView> m_instances = new();

	public static ZNetScene instance = new();

	public ZNetView FindInstance(ZDO zdo) => m_instances[zdo];
}

public class ZNetView : MonoBehaviour
{
	private readonly Dictionary<string, Action<long, object[]>> functions = new();
	private ZDO zdo = null!;

	public static ZDO m_initZDO = null!;

	private void Awake()
	{
		zdo = m_initZDO;
		ZNetScene.instance.m_instances[zdo] = this;
	}

	public ZDO GetZDO() => zdo;

	public void Register<T>(string name, Action<long, T> f) => functions[name] = (sender, parameters) => f(sender, (T)parameters[0]);

	public void InvokeRPC(string method, params object[] parameters) => functions[method](0, parameters);
}

public class LocationProxy : MonoBehaviour
{
	public ZNetView m_nview = null!;

	public void Awake() => m_nview = GetComponent<ZNetView>();
}

public class OfferingBowl : MonoBehaviour
{
	public GameObject m_bossPrefab = null!;

	public void SpawnBoss() => Debug.Log(m_bossPrefab.name + " spawned");
}

public class Character : MonoBehaviour
{
	public string m_name = "";

	public string GetHoverName() => m_name;
}

public class Player : Character
{
	public static Player m_localPlayer = null!;

	public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine(msg);
}

public class MessageHud
{
	public enum MessageType
	{
		Center
	}
}

public class Localization
{
	public static Localization instance { get; } = new();

	public string Localize(string text) => text;
}
