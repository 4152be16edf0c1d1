// Stand-in for BepInEx 5, the plug-in loader: the plug-in base class with its log and settings.
// Settings live in memory only; log lines go to the console.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public string Name { get; }

		public BepInPlugin(string GUID, string Name, string Version)
		{
			this.Name = Name;
		}
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		protected ManualLogSource Logger { get; }
		public ConfigFile Config { get; } = new ConfigFile();

		protected BaseUnityPlugin()
		{
			Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
		}
	}
}

namespace BepInEx.Configuration
{
	public class ConfigEntry<T>
	{
		public T Value { get; set; }
	}

	public class ConfigFile
	{
		private readonly Dictionary<string, object> m_entries = new Dictionary<string, object>();

		/// <summary>Binding the same section and key again gives the same entry.</summary>
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
		{
			string id = section + "." + key;
			if (!m_entries.TryGetValue(id, out object entry))
			{
				entry = new ConfigEntry<T> { Value = defaultValue };
				m_entries[id] = entry;
			}
			return (ConfigEntry<T>)entry;
		}
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		private readonly string m_source;

		public ManualLogSource(string sourceName)
		{
			m_source = sourceName;
		}

		public void LogWarning(object data)
		{
			Console.WriteLine("[Warning:" + m_source + "] " + data);
		}
	}
}
