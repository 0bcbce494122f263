using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using JetBrains.Annotations;

namespace ServerSync;

[PublicAPI]
internal class ConfigSync
{
	public readonly string Name;
	public string? DisplayName;
	public string? CurrentVersion;
	public string? MinimumRequiredVersion;

	public bool IsSourceOfTruth { get; private set; } = true;
	public event Action<bool>? SourceOfTruthChanged;

	private readonly Dictionary<ConfigEntryBase, OwnConfigEntryBase> allConfigs = new();
	private readonly List<CustomSyncedValueBase> allCustomValues = new();
	private OwnConfigEntryBase? lockedConfig;

	public ConfigSync(string name)
	{
		Name = name;
	}

	public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
	{
		if (!allConfigs.TryGetValue(configEntry, out OwnConfigEntryBase? syncedEntry))
			allConfigs[configEntry] = syncedEntry = new SyncedConfigEntry<T>(configEntry);
		return (SyncedConfigEntry<T>)syncedEntry;
	}

	/// <summary>
	/// While the server's value of this entry is true, clients take the server's values.
	/// </summary>
	public SyncedConfigEntry<T> AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig)
	{
		SyncedConfigEntry<T> syncedEntry = AddConfigEntry(lockingConfig);
		lockedConfig = syncedEntry;
		return syncedEntry;
	}

	internal void AddCustomValue(CustomSyncedValueBase customValue) => allCustomValues.Add(customValue);
}
