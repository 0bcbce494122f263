// Stand-in for the game's own classes.
using UnityEngine;

public record struct ZDOID(long UserID, uint ID);

public class ZDO
{
	private readonly Dictionary<string, long> values = new();

	public ZDOID m_uid;
	public Vector3 m_position;

	public void Set(string name, int value) => values[name] = value;

	public void Set(string name, long value) => values[name] = value;

	public int GetInt(string name, int defaultValue = 0) => (int)GetLong(name, defaultValue);

	public long GetLong(string name, long defaultValue = 0) => values.TryGetValue(name, out long value) ? value : defaultValue;
}

public class ZDOMan
{
	private readonly Dictionary<ZDOID, ZDO> objectsByID = new();

	public static ZDOMan instance = new();

	public ZDO CreateNewZDO(Vector3 position, int prefabHash)
	{
		ZDO zdo = new() { m_uid = new ZDOID(0, (uint)objectsByID.Count + 1), m_position = position };
		return objectsByID[zdo.m_uid] = zdo;
	}

	public ZDO GetZDO(ZDOID id) => objectsByID[id];

	/// <summary>
	/// Does nothing here, while the game sends the ZDO to peers.
	/// </summary>
	public void ForceSendZDO(ZDOID id)
	{
	}
}

public class ZoneSystem
{
	public readonly Dictionary<int, ZoneLocation> m_locationsByHash = new();

	public static ZoneSystem instance = new();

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
	private readonly Dictionary<string, Delegate> functions = new();
	private ZDO zdo = null!;

	public static ZDO m_initZDO = null!;

	private void Awake() => ZNetScene.instance.m_instances[zdo = m_initZDO] = this;

	public ZDO GetZDO() => zdo;

	public void Register<T>(string name, Action<long, T> f) => functions[name] = f;

	/// <summary>
	/// Calls the local handler directly with sender 0, while the game routes the RPC over the
	/// network to the object's owner.
	/// </summary>
	public void InvokeRPC(string method, params object[] parameters) => functions[method].DynamicInvoke([0L, .. parameters]);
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
	public static Localization instance = new();

	public string Localize(string text) => text;
}

public class ZNet
{
	public bool m_isServer;

	public static ZNet instance = new();

	public bool IsServer() => m_isServer;

	/// <summary>
	/// Empty here, while the game sets up the new peer.
	/// </summary>
	public void OnNewConnection(ZNetPeer peer)
	{
	}
}

public class ZNetPeer(Stream stream)
{
	public ZRpc m_rpc = new(stream);
}

public class ZRpc(Stream stream)
{
	private readonly Dictionary<string, Delegate> functions = new();

	public void Register<T>(string name, Action<ZRpc, T> f) => functions[name] = f;

	public void Invoke(string method, params object[] parameters)
	{
		BinaryWriter writer = new(stream);
		byte[] data = ((ZPackage)parameters[0]).GetArray();
		writer.Write(method);
		writer.Write(data.Length);
		writer.Write(data);
	}

	public void Update()
	{
		BinaryReader reader = new(stream);
		// Blocks until one whole message arrives, whereas the game's ZRpc polls for queued
		// packages without waiting.
		functions[reader.ReadString()].DynamicInvoke(this, new ZPackage(reader.ReadBytes(reader.ReadInt32())));
	}
}

public class ZPackage
{
	private readonly MemoryStream stream;

	public ZPackage() => stream = new MemoryStream();

	public ZPackage(byte[] data) => stream = new MemoryStream(data);

	public void Write(string data) => new BinaryWriter(stream).Write(data);

	public void Write(int data) => new BinaryWriter(stream).Write(data);

	public string ReadString() => new BinaryReader(stream).ReadString();

	public int ReadInt() => new BinaryReader(stream).ReadInt32();

	public byte[] GetArray() => stream.ToArray();
}
