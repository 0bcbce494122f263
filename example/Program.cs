// Plays the host's part: starts the plug-in as the game does, then summons a boss for each line of standard input.
using GiveItARest;
using UnityEngine;

OfferingBowl bowl = Host.Start();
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
		ZNetView.m_initZDO = ZDOMan.instance.CreateNewZDO(altar.transform.position, 0);
		ZNetView.m_initZDO.Set("location", 1);
		GameObject proxy = new("LocationProxy");
		proxy.AddComponent<ZNetView>();
		proxy.AddComponent<LocationProxy>();
		return bowl;
	}

	public static void Summon(OfferingBowl bowl, string name)
	{
		GameObject boss = new(name);
		boss.AddComponent<Character>().m_name = name;
		bowl.m_bossPrefab = boss;
		bowl.SpawnBoss();
	}
}
