/*
 * Keeps BepInEx config entries and custom values in step with a server. On each new connection,
 * every instance registers an RPC named after itself, and on the server it sends its versions,
 * lock flag and serialized values. A client whose versions meet the server's bounds always takes
 * the custom values it receives, and takes config entries only when the lock is on. Before
 * overwriting, it saves its own value in LocalBaseValue. While that saved value is set, a prefix
 * on SetSerializedValue sends reread file values into it instead of into the live entry.
 */
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace ServerSync;

[HarmonyPatch]
internal class ConfigSync
{
	public readonly string Name;
	public string? DisplayName;
	public string? CurrentVersion;
	public string? MinimumRequiredVersion;

	public bool IsSourceOfTruth { get; private set; } = true;
	public event Action<bool>? SourceOfTruthChanged;

	internal static readonly List<ConfigSync> configSyncs = new();
	/// <summary>
	/// Keyed by the BepInEx entry itself, so adding the same entry again finds its existing
	/// wrapper.
	/// </summary>
	private readonly Dictionary<ConfigEntryBase, OwnConfigEntryBase> allConfigs = new();
	private readonly List<CustomSyncedValueBase> allCustomValues = new();
	private OwnConfigEntryBase? lockedConfig;

	public ConfigSync(string name)
	{
		Name = name;
		configSyncs.Add(this);
	}

	public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
	{
		if (!allConfigs.TryGetValue(configEntry, out OwnConfigEntryBase? syncedEntry))
		{
			// The ConfigurationManagerAttributes tag is appended only on the first add, and
			// RPC_FromServer later relies on finding it.
			allConfigs[configEntry] = syncedEntry = new SyncedConfigEntry<T>(configEntry);
			// ConfigDescription.Tags has no setter.
			AccessTools.Field(typeof(ConfigDescription), "<Tags>k__BackingField").SetValue(configEntry.Description,
				configEntry.Description.Tags.Append(new ConfigurationManagerAttributes()).ToArray());
		}
		return (SyncedConfigEntry<T>)syncedEntry;
	}

	/// <summary>
	/// The lock entry is synced like any other, but ServerValues also sends its value through
	/// Convert.ToInt32, so true goes out as 1 and a missing lock entry as 0.
	/// </summary>
	public SyncedConfigEntry<T> AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) =>
		(SyncedConfigEntry<T>)(lockedConfig = AddConfigEntry(lockingConfig));

	internal void AddCustomValue(CustomSyncedValueBase customValue) => allCustomValues.Add(customValue);

	private ZPackage ServerValues()
	{
		// Only entries flagged SynchronizedConfig are sent, while every custom value is. The count
		// written below is the number of name/value pairs that follow it.
		OwnConfigEntryBase[] entries = allConfigs.Values.Where(entry => entry.SynchronizedConfig).ToArray();
		ZPackage package = new();
		package.Write(CurrentVersion!);
		package.Write(MinimumRequiredVersion!);
		package.Write(Convert.ToInt32(lockedConfig?.BaseConfig.BoxedValue));
		package.Write(entries.Length + allCustomValues.Count);
		foreach (OwnConfigEntryBase entry in entries)
		{
			package.Write(entry.BaseConfig.Definition.ToString());
			package.Write(entry.BaseConfig.GetSerializedValue());
		}
		foreach (CustomSyncedValueBase customValue in allCustomValues)
		{
			package.Write(customValue.Identifier);
			package.Write(TomlTypeConverter.ConvertToString(customValue.BoxedValue!, customValue.Type));
		}
		return package;
	}

	private void RPC_FromServer(ZRpc rpc, ZPackage package)
	{
		string serverVersion = package.ReadString(), serverMinimum = package.ReadString();
		// The check runs both ways. For example, a server minimum of 9.0 against a lower client
		// version logs a message and returns before any value is read or changed.
		if (new Version(serverVersion) < new Version(MinimumRequiredVersion) || new Version(CurrentVersion) < new Version(serverMinimum))
		{
			Debug.Log($"{DisplayName}: server version {serverVersion} and client version {CurrentVersion} don't meet");
			return;
		}
		// The read order mirrors the write order in ServerValues: versions, lock, count, then
		// pairs.
		bool locked = package.ReadInt() != 0;
		Dictionary<string, string> values = new();
		for (int i = package.ReadInt(); i > 0; i--)
			values[package.ReadString()] = package.ReadString();

		// This is raised before any value is applied, even if the package holds none that match.
		SourceOfTruthChanged?.Invoke(IsSourceOfTruth = false);
		foreach (CustomSyncedValueBase customValue in allCustomValues)
			if (values.TryGetValue(customValue.Identifier, out string value))
			{
				// The ??= keeps the client's first own value across repeated syncs, so a second
				// sync cannot save a server value as the local one.
				customValue.LocalBaseValue ??= customValue.BoxedValue;
				customValue.BoxedValue = TomlTypeConverter.ConvertToValue(value, customValue.Type);
			}
		foreach (OwnConfigEntryBase entry in allConfigs.Values)
			if (locked && entry.SynchronizedConfig && values.TryGetValue(entry.BaseConfig.Definition.ToString(), out string value))
			{
				entry.LocalBaseValue ??= entry.BaseConfig.BoxedValue;
				entry.BaseConfig.BoxedValue = TomlTypeConverter.ConvertToValue(value, entry.BaseConfig.SettingType);
				// Marks the entry read-only for the configuration manager, using the tag added in
				// AddConfigEntry.
				entry.BaseConfig.Description.Tags.OfType<ConfigurationManagerAttributes>().First().ReadOnly = true;
			}
	}

	[HarmonyPostfix, HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
	private static void RegisterRPC(ZNetPeer peer)
	{
		foreach (ConfigSync configSync in configSyncs)
		{
			// Both sides register the handler on every new peer, but only the server sends. The
			// client dispatches the message when its ZRpc reads it.
			peer.m_rpc.Register<ZPackage>(configSync.Name + " ConfigSync", configSync.RPC_FromServer);
			if (ZNet.instance.IsServer())
				peer.m_rpc.Invoke(configSync.Name + " ConfigSync", configSync.ServerValues());
		}
	}

	// While the server's value is in force, a reread config file changes only the client's own.
	[HarmonyPrefix, HarmonyPatch(typeof(ConfigEntryBase), nameof(ConfigEntryBase.SetSerializedValue))]
	private static bool KeepServerValue(ConfigEntryBase __instance, string value)
	{
		// Returning false skips the original setter, so the server's value stays live while the
		// file's value is kept as the local one. Entries with no saved local value pass through
		// unchanged.
		foreach (ConfigSync configSync in configSyncs)
			if (configSync.allConfigs.TryGetValue(__instance, out OwnConfigEntryBase entry) && entry.LocalBaseValue != null)
			{
				entry.LocalBaseValue = TomlTypeConverter.ConvertToValue(value, __instance.SettingType);
				return false;
			}
		return true;
	}
}
