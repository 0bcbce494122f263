// Stand-in for BepInEx.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
	public class BepInPlugin(string GUID, string Name, string Version) : Attribute
	{
		public string GUID { get; } = GUID;
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		protected BaseUnityPlugin() => Config = new(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));

		public ConfigFile Config { get; }
	}

	public static class Paths
	{
		public static string ConfigPath => Path.GetFullPath("BepInEx/config");
	}

	public sealed class ThreadingHelper : ISynchronizeInvoke
	{
		public static ISynchronizeInvoke SynchronizingObject { get; } = new ThreadingHelper();
		public bool InvokeRequired => false;

		/// <summary>
		/// Runs the delegate at once on the calling thread, whereas BepInEx's ThreadingHelper
		/// queues calls from other threads to Unity's main thread.
		/// </summary>
		public IAsyncResult BeginInvoke(Delegate method, object?[]? args) => Task.FromResult(Invoke(method, args));

		public object? EndInvoke(IAsyncResult result) => ((Task<object?>)result).Result;

		public object? Invoke(Delegate method, object?[]? args) => method.DynamicInvoke(args);
	}
}

namespace BepInEx.Configuration
{
	public class ConfigFile(string configPath)
	{
		private readonly List<ConfigEntryBase> entries = new();

		public string ConfigFilePath { get; } = configPath;

		public event EventHandler? SettingChanged;

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
		{
			ConfigEntry<T> entry = new(this, new(section, key), defaultValue, configDescription);
			entries.Add(entry);
			Reload();
			Dictionary<ConfigDefinition, string> values = Read();
			values[entry.Definition] = entry.GetSerializedValue();
			Directory.CreateDirectory(Paths.ConfigPath);
			File.WriteAllLines(ConfigFilePath, values.Select(v => $"[{v.Key.Section}]\n{v.Key.Key} = {v.Value}"));
			return entry;
		}

		public void Reload()
		{
			Dictionary<ConfigDefinition, string> values = Read();
			foreach (ConfigEntryBase entry in entries)
				if (values.TryGetValue(entry.Definition, out string value))
					entry.SetSerializedValue(value);
		}

		private Dictionary<ConfigDefinition, string> Read()
		{
			Dictionary<ConfigDefinition, string> values = new();
			string section = "";
			foreach (string line in File.Exists(ConfigFilePath) ? File.ReadAllLines(ConfigFilePath) : [])
			{
				string[] pair = line.Split(['='], 2);
				if (line.StartsWith("["))
					section = line.Trim('[', ']');
				else if (pair.Length == 2)
					values[new(section, pair[0].Trim())] = pair[1].Trim();
			}
			return values;
		}

		internal void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);
	}

	public record struct ConfigDefinition(string Section, string Key);

	public class ConfigDescription(string description)
	{
		/// <summary>
		/// Ignores the description and starts with no tags, unlike BepInEx, which keeps the
		/// description and the tags passed to it.
		/// </summary>
		public object[] Tags { get; } = [];
	}

	public abstract class ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, ConfigDescription description, object boxedValue)
	{
		public ConfigFile ConfigFile { get; } = configFile;
		public ConfigDefinition Definition { get; } = definition;
		public Type SettingType { get; } = settingType;
		public ConfigDescription Description { get; } = description;

		public object BoxedValue
		{
			get => boxedValue;
			set
			{
				if (Equals(boxedValue, value))
					return;
				boxedValue = value;
				ConfigFile.OnSettingChanged();
			}
		}

		public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);

		public void SetSerializedValue(string value) => BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType);
	}

	public sealed class ConfigEntry<T>(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
		: ConfigEntryBase(configFile, definition, typeof(T), description, defaultValue!)
	{
		public T Value
		{
			get => (T)BoxedValue;
			set => BoxedValue = value!;
		}
	}

	public static class TomlTypeConverter
	{
		/// <summary>
		/// Ignores valueType, so a bool is written as "True", whereas BepInEx's converter writes
		/// "true".
		/// </summary>
		public static string ConvertToString(object value, Type valueType) => Convert.ToString(value, CultureInfo.InvariantCulture);

		public static object ConvertToValue(string value, Type valueType) => Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
	}
}
