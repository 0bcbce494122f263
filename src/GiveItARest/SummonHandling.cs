/*
 * Enforces a per-boss cooldown on offering-bowl summons. A LocationProxy patch registers a
 * timestamp RPC and records the ZDOs of locations whose prefab contains an OfferingBowl. A
 * SpawnBoss prefix finds the tracked ZDO nearest to the bowl and compares its stored UTC summon
 * time with the configured delay in minutes. It then either lets the spawn run and refreshes the
 * timestamp, or blocks the spawn and shows a centred message.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace GiveItARest;

public class SummonHandling
{
	/// <summary>
	/// ZDO key for the last summon time, stored as DateTime.ToBinary of a UTC time. A stored value
	/// of 0 is treated as no summon yet.
	/// </summary>
	private const string timestampField = "SummonTimestamp";

	public static ConfigEntry<string> blockedMessage;
	public static ConfigEntry<string> summonDelayData;

	/// <summary>
	/// Maps a boss prefab name to its delay in minutes. ProcessConfig replaces it entirely.
	/// </summary>
	public static Dictionary<string, int> summonDelays = new Dictionary<string, int>();

	/// <summary>
	/// A HashSet, so a proxy that wakes again is not added a second time.
	/// </summary>
	public static ISet<ZDO> locationZDOs = new HashSet<ZDO>();

	public static void SetupConfig(Mod instance)
	{
		// Blocked message configuration change
		blockedMessage = instance.SyncedConfig("Config", "Blocked Message",
			"The spirit of %n has not yet returned to this place",
			"Message sent to players when summoning is blocked. Use %n placeholder for boss name, and %t for time remaining.");

		// Boss delays configuration change
		summonDelayData = instance.SyncedConfig("Config", "SummonDelays",
			"Eikthyr,10;gd_king,10;Bonemass,10;Dragon,10;GoblinKing,10",
			"Summon delays (specified in minutes) for prefabs, structured as Prefab,Delay;Prefab,Delay;...");

		// Any setting change in this plugin's config reparses the delay string.
		instance.Config.SettingChanged += (sender, arg) => { ProcessConfig(); };
		ProcessConfig();
	}

	public static void ProcessConfig()
	{
		string[] prefabDelays = summonDelayData.Value.Split(';');
		summonDelays = new Dictionary<string, int>();
		foreach (string tuple in prefabDelays)
		{
			// For example, "Eikthyr,10;gd_king,10" yields Eikthyr→10 and gd_king→10. A piece
			// without a comma, such as an empty one after a trailing ';', is skipped. A later
			// duplicate name overwrites an earlier one, and a non-numeric delay makes
			// Convert.ToInt32 throw.
			string[] pair = tuple.Split(',');
			if (pair.Length < 2)
				continue;
			summonDelays[pair[0]] = Convert.ToInt32(pair[1]);
		}
	}

	public static void RPC_UpdateTimestamp(long sender, ZDOID zdo)
	{
		ZDO zdoObj = ZDOMan.instance.GetZDO(zdo);
		// Writes the current UTC time, then force-sends the ZDO so other peers get the new
		// timestamp.
		zdoObj.Set(timestampField, DateTime.Now.ToUniversalTime().ToBinary());
		ZDOMan.instance.ForceSendZDO(zdo);
	}

	private static ZDO GetLocationProxyZDO(OfferingBowl bowl)
	{
		ZDO bestMatch = null;
		// Because the search starts at 100, only proxies closer than 100 units to the bowl can
		// match; otherwise the method returns null.
		float bestDist = 100f;

		foreach (ZDO lpZDO in locationZDOs)
			if (lpZDO != null)
			{
				float dist = Vector3.Distance(bowl.transform.position, lpZDO.m_position);
				if (dist < bestDist)
				{
					bestMatch = lpZDO;
					bestDist = dist;
				}
			}

		if (bestMatch != null)
		{
			ZoneSystem.instance.GetLocation(bestMatch.GetInt("location"));
		}

		return bestMatch;
	}
	
	/// <summary>
	/// Shows the two largest units, starting at the first nonzero one. For example, 1h05m20s gives
	/// "1 hours, 5 mins" and 90 seconds gives "1 mins, 30 secs".
	/// </summary>
	private static string TimeString(TimeSpan time)
	{
		if (time.Days > 0)
			return $"{time.Days} days, {time.Hours} hours";
		if (time.Hours > 0)
			return $"{time.Hours} hours, {time.Minutes} mins";
		if (time.Minutes > 0)
			return $"{time.Minutes} mins, {time.Seconds} secs";
		
		return $"{time.Seconds} seconds";
	}

	[HarmonyPatch(typeof(LocationProxy), nameof(LocationProxy.Awake))]
	private static class LocationProxy_Awake_Patch
	{
		public static void Postfix(LocationProxy __instance)
		{
			// The RPC is registered on every proxy, before the bowl check, so the timestamp can be
			// written on any proxy.
			__instance.m_nview.Register<ZDOID>("UpdateTimestamp", RPC_UpdateTimestamp);

			ZDO zdo = __instance.m_nview.GetZDO();

			ZoneSystem.ZoneLocation location = ZoneSystem.instance.GetLocation(zdo.GetInt("location"));

			// Only locations whose prefab contains an OfferingBowl are tracked, which keeps the
			// distance search limited to summoning sites.
			if (location != null && location.m_prefab != null && location.m_prefab.GetComponentsInChildren<OfferingBowl>().Length > 0)
			{
				locationZDOs.Add(zdo);
			}
		}
	}

	[HarmonyPatch(typeof(OfferingBowl), nameof(OfferingBowl.SpawnBoss))]
	private static class OfferingBowl_SpawnBoss_Patch
	{
		/// <summary>
		/// Returning true lets the original SpawnBoss run, and returning false skips it.
		/// </summary>
		public static bool Prefix(OfferingBowl __instance)
		{
			GameObject prefab = __instance.m_bossPrefab;

			// Bosses that are not listed in the config are never delayed.
			if (!summonDelays.ContainsKey(prefab.name))
			{
				return true;
			}

			ZDO thisLocationZDO = GetLocationProxyZDO(__instance);

			if (thisLocationZDO == null)
			{
				Debug.Log("Warning - couldn't find LocationProxy ZDO");
				return true; // In case we're not at a location
			}
			
			int summonDelay = summonDelays[prefab.name];

			DateTime now = DateTime.Now.ToUniversalTime();
			long lpTimestampBinary = thisLocationZDO.GetLong(timestampField);
			DateTime lastSummonTimestamp = DateTime.FromBinary(lpTimestampBinary);

			TimeSpan timeSinceLastSummon = now - lastSummonTimestamp;

			// For example, with a delay of 10, a summon 12 minutes ago passes because 12 > 10,
			// while exactly 10 minutes is still blocked.
			if (lpTimestampBinary == 0 || timeSinceLastSummon.TotalMinutes > summonDelay)
			{
				// The timestamp is sent through the proxy's view before the original spawn runs.
				ZNetScene.instance.FindInstance(thisLocationZDO).InvokeRPC("UpdateTimestamp", thisLocationZDO.m_uid);
				return true; // Ensure the LocationProxy timestamp gets set
			}
			else
			{
				TimeSpan summonDelaySpan = new TimeSpan(0, summonDelay, 0);

				// For example, with a delay of 10 and 3.5 minutes elapsed, this gives 6m30s, shown
				// as "6 mins, 30 secs".
				TimeSpan timeUntilSummonAllowed = summonDelaySpan - timeSinceLastSummon;
				string localisedName = prefab.GetComponent<Character>().GetHoverName(); // get Localisation Key
				string message = blockedMessage.Value.Replace("%n", Localization.instance.Localize(localisedName))
					.Replace("%t", TimeString(timeUntilSummonAllowed)); // Return Localised value of Key
				Player.m_localPlayer.Message(MessageHud.MessageType.Center,
					message);
				return false;
			}
		}
	}
}
