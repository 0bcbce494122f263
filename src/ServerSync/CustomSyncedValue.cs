/*
 * Holds a named value that is registered with a ConfigSync but not backed by a config entry. The
 * value is stored boxed, and each assignment raises ValueChanged. The constructor records whether
 * this side is the source of truth and keeps that flag up to date, and AssignLocalValue uses it to
 * choose where a local value goes.
 */
using System;
using JetBrains.Annotations;

namespace ServerSync;

internal abstract class CustomSyncedValueBase
{
	public object? LocalBaseValue;

	public readonly string Identifier;
	public readonly Type Type;

	private object? boxedValue;
	public object? BoxedValue
	{
		get => boxedValue;
		set
		{
			boxedValue = value;
			ValueChanged?.Invoke();
		}
	}
	public event Action? ValueChanged;
	
	protected bool localIsOwner;

	protected CustomSyncedValueBase(ConfigSync configSync, string identifier, Type type)
	{
		Identifier = identifier;
		Type = type;
		configSync.AddCustomValue(this);
		localIsOwner = configSync.IsSourceOfTruth;
		// Keeps the ownership flag current when the source of truth changes after construction.
		configSync.SourceOfTruthChanged += truth => localIsOwner = truth;
	}
}

[PublicAPI]
internal sealed class CustomSyncedValue<T> : CustomSyncedValueBase
{
	public T Value
	{
		get => (T)BoxedValue!;
		set => BoxedValue = value;
	}

	public CustomSyncedValue(ConfigSync configSync, string identifier, T value = default!) : base(configSync, identifier, typeof(T))
	{
		Value = value;
	}

	public void AssignLocalValue(T value)
	{
		// The owner changes the live value, while a non-owner only records its local value and
		// leaves the synced value in place.
		if (localIsOwner)
			Value = value;
		else
			LocalBaseValue = value;
	}
}
