// Plays the game's part for the plug-in.
using System.Net;
using System.Net.Sockets;
using GiveItARest;
using UnityEngine;

// Start must run before Connect, so the mod and its config sync exist when a connection is opened.
OfferingBowl bowl = Host.Start();
if (args is ["server", string serverPort])
{
	// A server blocks here until one client connects on loopback. Without a server or client
	// argument, no connection is made at all.
	TcpListener listener = new(IPAddress.Loopback, int.Parse(serverPort));
	listener.Start();
	Host.Connect(true, listener.AcceptTcpClient().GetStream());
}
else if (args is ["client", string port])
	Host.Connect(false, new TcpClient("localhost", int.Parse(port)).GetStream());
// Each line typed is summoned as a boss of that name, until input ends.
while (Console.ReadLine() is string name)
	Host.Summon(bowl, name);

public static class Host
{
	public static OfferingBowl Start()
	{
		new GameObject("GiveItARest").AddComponent<Mod>();
		Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
		GameObject altar = new("Altar");
		OfferingBowl bowl = altar.AddComponent<OfferingBowl>();
		ZoneSystem.instance.m_locationsByHash[1] = new ZoneSystem.ZoneLocation { m_prefab = altar };
		// The ZDO must be set before ZNetView is added, because the view's Awake takes m_initZDO.
		// LocationProxy comes after ZNetView because its Awake looks the view up.
		ZNetView.m_initZDO = ZDOMan.instance.CreateNewZDO(altar.transform.position, 0);
		ZNetView.m_initZDO.Set("location", 1);
		altar.AddComponent<ZNetView>();
		altar.AddComponent<LocationProxy>();
		return bowl;
	}

	public static void Connect(bool server, Stream stream)
	{
		ZNet.instance.m_isServer = server;
		ZNetPeer peer = new(stream);
		ZNet.instance.OnNewConnection(peer);
		// The client reads and dispatches exactly one message, which is the one the server wrote
		// during its own Connect.
		if (!server)
			peer.m_rpc.Update();
	}

	public static void Summon(OfferingBowl bowl, string name)
	{
		GameObject boss = new(name);
		boss.AddComponent<Character>().m_name = name;
		bowl.m_bossPrefab = boss;
		bowl.SpawnBoss();
	}
}
