using GiveItARest;
using HarmonyLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

internal static class Plugin
{
	public const string ConfigFile = "BepInEx/config/lorbeto.giveitarest.cfg";
	private static readonly StringWriter output = new();
	public static readonly OfferingBowl Bowl;
	public static readonly ZDO Altar;

	static Plugin()
	{
		Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
		Console.SetOut(output);
		Bowl = Host.Start();
		Altar = ZNetView.m_initZDO;
	}

	public static string Summon(string name)
	{
		output.GetStringBuilder().Clear();
		Host.Summon(Bowl, name);
		return output.ToString().Trim();
	}

	public static void LastSummon(double minutesAgo) =>
		Altar.Set("SummonTimestamp", minutesAgo < 0 ? 0 : DateTime.UtcNow.AddMinutes(-minutesAgo).ToBinary());

	public static void WaitFor(Func<bool> done)
	{
		for (int i = 0; i < 100 && !done(); i++)
			Thread.Sleep(50);
	}
}

public class PluginTests
{
	public PluginTests() => _ = Plugin.Bowl;

	[Fact]
	public void StartWritesConfigAndAppliesPatches()
	{
		Assert.Equal(["[Config]", "Blocked Message", "SummonDelays", "[General]", "Force Server Config"],
			File.ReadLines(Plugin.ConfigFile).Select(line => line.Split('=')[0].Trim()));
		Assert.Equal(["Awake", "SpawnBoss"], Harmony.GetAllPatchedMethods().Select(m => m.Name).Order());
	}

	[Fact]
	public void DelayTableFollowsTheSetting()
	{
		string setting = SummonHandling.summonDelayData.Value;
		SummonHandling.summonDelayData.Value = "Eikthyr,10;gd_king,5";
		Assert.Equal("[Eikthyr, 10] [gd_king, 5]", string.Join(" ", SummonHandling.summonDelays));
		SummonHandling.summonDelayData.Value = "gd_king,5;junk;gd_king,7;";
		Assert.Equal("[gd_king, 7]", string.Join(" ", SummonHandling.summonDelays));
		SummonHandling.summonDelayData.Value = setting;
	}

	[Fact]
	public void EditedConfigFileIsReloaded()
	{
		string text = File.ReadAllText(Plugin.ConfigFile);
		File.WriteAllText(Plugin.ConfigFile, "[Config]\nBlocked Message = Wait %t for %n\nSummonDelays = Dragon,10\n");
		Plugin.WaitFor(() => !SummonHandling.summonDelays.ContainsKey("Eikthyr"));
		Assert.Equal("Dragon", SummonHandling.summonDelays.Keys.Single());
		Assert.Equal("Wait %t for %n", SummonHandling.blockedMessage.Value);
		File.WriteAllText(Plugin.ConfigFile, text);
		Plugin.WaitFor(() => SummonHandling.summonDelays.Count > 1);
	}

	[Fact]
	public void OnlyProxiesAtAltarsAreTracked()
	{
		ZoneSystem.instance.m_locationsByHash[2] = new ZoneSystem.ZoneLocation { m_prefab = new GameObject("Camp") };
		ZNetView.m_initZDO = ZDOMan.instance.CreateNewZDO(new Vector3(), 0);
		ZNetView.m_initZDO.Set("location", 2);
		GameObject proxy = new("Camp");
		proxy.AddComponent<ZNetView>();
		proxy.AddComponent<LocationProxy>();
		Assert.Equal([Plugin.Altar], SummonHandling.locationZDOs);
	}

	[Fact]
	public void SummonWithinTheDelayIsBlocked()
	{
		Plugin.LastSummon(-1);
		Assert.Equal("Eikthyr spawned", Plugin.Summon("Eikthyr"));
		Assert.Equal("The spirit of Eikthyr has not yet returned to this place", Plugin.Summon("Eikthyr"));
	}

	[Fact]
	public void UnlistedBossesAndBowlsAwayFromAltarsSummonFreely()
	{
		Plugin.LastSummon(0);
		Assert.Equal("Nobody spawned", Plugin.Summon("Nobody"));
		Plugin.Bowl.transform.position = new Vector3(100, 0, 0);
		Assert.Equal("Warning - couldn't find LocationProxy ZDO\nEikthyr spawned", Plugin.Summon("Eikthyr"));
		Plugin.Bowl.transform.position = new Vector3();
	}

	[Theory]
	[InlineData(10, 11, "Eikthyr spawned")]
	[InlineData(10, 3.5, "6 mins, 29 secs")]
	[InlineData(90, 0, "1 hours, 29 mins")]
	[InlineData(3000, 0, "2 days, 1 hours")]
	[InlineData(1, 0.5, "29 seconds")]
	public void CooldownCountsFromTheLastSummon(int delay, double minutesAgo, string expected)
	{
		string message = SummonHandling.blockedMessage.Value, delays = SummonHandling.summonDelayData.Value;
		SummonHandling.blockedMessage.Value = "%t";
		SummonHandling.summonDelayData.Value = $"Eikthyr,{delay}";
		Plugin.LastSummon(minutesAgo);
		Assert.Equal(expected, Plugin.Summon("Eikthyr"));
		SummonHandling.blockedMessage.Value = message;
		SummonHandling.summonDelayData.Value = delays;
	}
}
