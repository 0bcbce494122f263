/*
 * Runs the plug-in against the stubs from a fresh temporary folder. The static constructor seeds a
 * config file, captures console output and builds the altar once, so every test shares one mod,
 * bowl and altar ZDO. Summon clears the captured output before each summon and returns what was
 * printed. Tests that change a setting, the file or the altar's timestamp either restore it or set
 * it themselves, since state carries over between tests.
 */
using GiveItARest;
using HarmonyLib;
using ServerSync;
using Xunit;
using static GiveItARest.SummonHandling;

namespace Tests;

public class PluginTests
{
	private const string ConfigFile = "BepInEx/config/lorbeto.giveitarest.cfg";
	private static readonly StringWriter output = new();
	private static readonly OfferingBowl bowl;
	private static readonly ZDO altar;

	static PluginTests()
	{
		// Paths.ConfigPath is relative, so the config resolves inside this temporary folder. The
		// file is written before Host.Start so that binding reads these values.
		Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
		Directory.CreateDirectory("BepInEx/config");
		File.WriteAllText(ConfigFile, "[Config]\nBlocked Message = %n: %t\nSummonDelays = Eikthyr,10;gd_king,90;Dragon,1");
		Console.SetOut(output);
		bowl = Host.Start();
		altar = ZNetView.m_initZDO;
	}

	private static string Summon(string name)
	{
		output.GetStringBuilder().Clear();
		Host.Summon(bowl, name);
		return output.ToString().Trim();
	}

	[Fact]
	public void StartBindsTheSettingsAndAppliesThePatches()
	{
		Assert.EndsWith("[General]\nForce Server Config = True\n", File.ReadAllText(ConfigFile));
		Assert.Equal(4, Harmony.GetAllPatchedMethods().Count());
	}

	[Fact]
	public void DelayTableFollowsTheSetting()
	{
		string setting = summonDelayData.Value;
		summonDelayData.Value = "Eikthyr,10;gd_king,5;junk;gd_king,7;";
		// By this expectation, "junk" without a comma and the empty trailing part are dropped, and
		// the later gd_king,7 replaces gd_king,5.
		Assert.Equal("[Eikthyr, 10] [gd_king, 7]", string.Join(" ", summonDelays));
		summonDelayData.Value = setting;
	}

	[Fact]
	public void EditedConfigFileIsReloaded()
	{
		string text = File.ReadAllText(ConfigFile);
		File.WriteAllText(ConfigFile, "[Config]\nBlocked Message = Wait\nSummonDelays = Dragon,1");
		// Nothing here asks for a reload, so the test polls for up to five seconds until the
		// edited file has taken effect.
		Assert.True(SpinWait.SpinUntil(() => summonDelays.Count == 1, 5000));
		Assert.Equal("Wait", blockedMessage.Value);
		File.WriteAllText(ConfigFile, text);
		// This waits for the three-boss table to return, so later tests see the seeded delays.
		SpinWait.SpinUntil(() => summonDelays.Count > 1, 5000);
	}

	[Fact]
	public void ProxyAtTheAltarIsTracked() => Assert.Equal([altar], locationZDOs);

	[Fact]
	public void SummonWithinTheDelayIsBlocked()
	{
		// A zero timestamp lets the first summon through. The second is then blocked with 9:59
		// left of Eikthyr's 10-minute delay.
		altar.Set("SummonTimestamp", 0L);
		Assert.Equal("Eikthyr spawned", Summon("Eikthyr"));
		Assert.Equal("Eikthyr: 9 mins, 59 secs", Summon("Eikthyr"));
	}

	[Fact]
	public void UnlistedBossesAndBowlsAwayFromAltarsSummonFreely()
	{
		altar.Set("SummonTimestamp", DateTime.UtcNow.ToBinary());
		Assert.Equal("Nobody spawned", Summon("Nobody"));
		bowl.transform.position = new(100, 0, 0);
		// At (100, 0, 0), the bowl is away from the altar's proxy at the origin, so a warning is
		// printed and the summon goes ahead.
		Assert.Equal("Warning - couldn't find LocationProxy ZDO\nEikthyr spawned", Summon("Eikthyr"));
		bowl.transform.position = new();
	}

	[Theory]
	[InlineData("Eikthyr", 11, "Eikthyr spawned")]
	[InlineData("gd_king", 0, "gd_king: 1 hours, 29 mins")]
	[InlineData("Dragon", 0.5, "Dragon: 29 seconds")]
	public void CooldownCountsFromTheLastSummon(string boss, double minutesAgo, string expected)
	{
		// For example, gd_king summoned 0 minutes ago against a 90-minute delay has 1 hour 29
		// minutes left, while Eikthyr summoned 11 minutes ago is past its 10-minute delay.
		altar.Set("SummonTimestamp", DateTime.UtcNow.AddMinutes(-minutesAgo).ToBinary());
		Assert.Equal(expected, Summon(boss));
	}

	[Fact]
	public void ClientTakesServerValuesWhenVersionsMeetAndTheLockIsOn()
	{
		ConfigSync sync = ConfigSync.configSyncs.Single();
		string own = blockedMessage.Value;
		void Connect(string serverMinimum, bool locked)
		{
			MemoryStream wire = new();
			(sync.MinimumRequiredVersion, Mod._configLocked.Value, blockedMessage.Value) = (serverMinimum, locked, "Server");
			Host.Connect(true, wire);
			(sync.MinimumRequiredVersion, Mod._configLocked.Value, blockedMessage.Value, wire.Position) = ("0.5.0", true, own, 0);
			Host.Connect(false, wire);
		}

		// A server minimum of 9.0 is rejected and an unlocked server is ignored, so only the third
		// call applies "Server".
		Connect("9.0", true);
		Assert.Equal(own, blockedMessage.Value);
		Connect("0.5.0", false);
		Assert.Equal(own, blockedMessage.Value);
		Connect("0.5.0", true);
		// An edit while the override is active goes to LocalBaseValue and leaves the live value as
		// the server's.
		blockedMessage.SetSerializedValue("Edited");
		Assert.Equal("Server", blockedMessage.Value);
		Assert.Equal("Edited", sync.AddConfigEntry(blockedMessage).LocalBaseValue);
		Assert.True(blockedMessage.Description.Tags.OfType<ConfigurationManagerAttributes>().Single().ReadOnly);

		// Clearing the saved values stops the prefix from diverting later writes in other tests.
		sync.AddConfigEntry(blockedMessage).LocalBaseValue = null;
		sync.AddConfigEntry(summonDelayData).LocalBaseValue = null;
		sync.AddConfigEntry(Mod._configLocked).LocalBaseValue = null;
		blockedMessage.Value = own;
	}
}
