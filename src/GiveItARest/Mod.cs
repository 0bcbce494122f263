/*
 * Plugin entry point that binds the summon settings and a "Force Server Config" toggle as
 * synchronized config entries and registers them with a ConfigSync instance. It then starts a file
 * watcher that reloads the config when files change, and finally applies the Harmony patches found
 * in this assembly. SetupConfig has to run before the patches are applied so that the delay table
 * is already parsed.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using ServerSync;

namespace GiveItARest;

[BepInPlugin(ModGuid, ModName, ModVer)]
public class Mod : BaseUnityPlugin
{
    #region ModInformation
    // ReSharper disable MemberCanBePrivate.Global InconsistentNaming UnusedMember.Local
	private const string AuthorName = "ValviLia";
	private const string ModName = "GiveItARest";
	private const string ModVer = "0.5.0";
	private const string ModGuid = "lorbeto.giveitarest";
    // ReSharper restore MemberCanBePrivate.Global InconsistentNaming UnusedMember.Local
    #endregion

    #region Configuration
    public static ConfigEntry<bool> _configLocked = null!;

	private readonly ConfigSync configSync = new(ModName)
		{ DisplayName = ModName, CurrentVersion = ModVer, MinimumRequiredVersion = ModVer };
    #endregion

    private Harmony? _harmony;

	private void Awake()
	{
		// Binds and parses the summon settings first, so that summonDelays is filled before
		// PatchAll activates the SpawnBoss prefix.
		SummonHandling.SetupConfig(this);

		_configLocked = SyncedConfig("General", "Force Server Config", true, "Force Server Config");
		configSync.AddLockingConfigEntry(_configLocked);
		SetupWatcher();
		_harmony = new Harmony(ModGuid);
		_harmony.PatchAll();
	}

	private void SetupWatcher()
	{
		// Watches the whole BepInEx config directory, including subdirectories, so a change to any
		// file there triggers a reload, not only a change to this plugin's file.
		FileSystemWatcher watcher = new(Paths.ConfigPath);
		watcher.Changed += ReadConfigValues;
		watcher.Created += ReadConfigValues;
		watcher.Renamed += ReadConfigValues;
		watcher.IncludeSubdirectories = true;
		// Routes the watcher events through BepInEx's synchronizing object instead of running them
		// on a watcher thread-pool thread.
		watcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
		watcher.EnableRaisingEvents = true;
	}

	private void ReadConfigValues(object sender, FileSystemEventArgs e)
	{
		// Skips the reload while the plugin's own file does not exist, for example when another
		// file in the folder triggered the event.
		if (!File.Exists(Config.ConfigFilePath)) return;
		Config.Reload();
	}

	/// <summary>
	/// Binds the entry in this plugin's config file and registers it with configSync as
	/// synchronized. It returns the plain BepInEx entry, so callers read it through .Value.
	/// </summary>
	public ConfigEntry<T> SyncedConfig<T>(string group, string name, T defaultVal, string desc)
	{
		ConfigEntry<T> config = Config.Bind(group, name, defaultVal, new ConfigDescription(desc));
		SyncedConfigEntry<T> syncedConfig = configSync.AddConfigEntry(config);
		syncedConfig.SynchronizedConfig = true;
		return config;
	}
}
