/*
 * Wraps a BepInEx ConfigEntry so that ConfigSync can handle it generically through BaseConfig.
 * Value reads and writes the underlying entry directly.
 */
using BepInEx.Configuration;
using JetBrains.Annotations;

namespace ServerSync;

[PublicAPI]
internal abstract class OwnConfigEntryBase
{
	public object? LocalBaseValue;

	public abstract ConfigEntryBase BaseConfig { get; }
	/// <summary>
	/// Defaults to true. SyncedConfig also sets it explicitly.
	/// </summary>
	public bool SynchronizedConfig = true;
}

[PublicAPI]
internal class SyncedConfigEntry<T> : OwnConfigEntryBase
{
	public readonly ConfigEntry<T> SourceConfig;

	public override ConfigEntryBase BaseConfig => SourceConfig;

	public SyncedConfigEntry(ConfigEntry<T> sourceConfig)
	{
		SourceConfig = sourceConfig;
	}

	public T Value
	{
		get => SourceConfig.Value;
		set => SourceConfig.Value = value;
	}

	public void AssignLocalValue(T value)
	{
		// A null LocalBaseValue means no local value is being held aside, so the assignment goes
		// to the live entry; otherwise only the held local value is replaced.
		if (LocalBaseValue == null)
			Value = value;
		else
			LocalBaseValue = value;
	}
}
