/*
 * Checks ChestFinder.ChestsAround on chests built by the World helpers at chosen x positions: the
 * radius cut-off, leaving out the open chest, passing over chests of excluded kinds, the busy flag
 * from either the local or the shared in-use value, and the count of chests another game owns. The
 * last test checks that WarnOnce writes a given key only once.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;
using Xunit;
using static CollectAll.Tests.World;

namespace CollectAll.Tests
{
	public class ChestFinderTests
	{
		[Fact]
		public void OnlyChestsWithinTheRadiusCountNeverTheOpenChest()
		{
			Player player = New();
			// The open chest at 0 and near at 5 lie inside radius 10 and the chest at 15 lies
			// outside; Single shows the open chest is never a source even when in range.
			Container open = Chest(0f, 10), near = Chest(5f, 10);
			Chest(15f, 10);
			ChestFinder.Found found = ChestFinder.ChestsAround(open, player, 10f, Wood.m_name);
			Assert.Same(near.GetInventory(), found.Sources.Single().Inventory);
		}

		[Fact]
		public void ChestsItMayNotTakeFromArePassedOver()
		{
			Player player = New();
			Container open = Chest(0f, 0), allowed = Chest(2f, 10);
			// Every chest from here down lies within radius 30 and is given exactly one
			// disqualifier: an Incinerator on it or on its parent, a Ship, a Vagon component or
			// m_wagon, auto-destroy when empty, a lock against this player, or a PrivateArea of
			// radius 1 around it.
			Chest(4f, 10).gameObject.AddComponent<Incinerator>();
			GameObject incinerator = new GameObject();
			incinerator.AddComponent<Incinerator>();
			Chest(6f, 10).transform.parent = incinerator.transform;
			Chest(8f, 10).gameObject.AddComponent<Ship>();
			Chest(10f, 10).gameObject.AddComponent<Vagon>();
			Chest(12f, 10).m_wagon = new GameObject().AddComponent<Vagon>();
			Chest(14f, 10).m_autoDestroyEmpty = true;
			Chest(16f, 10).m_lockedAgainst.Add(player.GetPlayerID());
			GameObject ward = new GameObject();
			ward.transform.position = Chest(18f, 10).transform.position;
			ward.AddComponent<PrivateArea>().m_radius = 1f;
			ChestFinder.Found found = ChestFinder.ChestsAround(open, player, 30f, Wood.m_name);
			Assert.Same(allowed.GetInventory(), found.Sources.Single().Inventory);
		}

		[Fact]
		public void ChestOpenHereOrInAnotherGameIsBusy()
		{
			Player player = New();
			Chest(2f, 10).m_inUse = true;
			// The in-use value is set on the ZDO rather than m_inUse, as when another game has the
			// chest open.
			Chest(4f, 10).GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_inUse, 1);
			Chest(6f, 10);
			ChestFinder.Found found = ChestFinder.ChestsAround(Chest(0f, 0), player, 10f, Wood.m_name);
			// The assertion expects Sources in the order of the chests at 2, 4 and 6.
			Assert.Equal(new[] { true, true, false }, found.Sources.Select(s => s.Busy));
		}

		[Fact]
		public void AnotherGamesChestIsCountedAndLeftAlone()
		{
			Player player = New();
			// With m_owner false this game does not own the chest's ZNetView, so the chest is
			// counted in NotOwned and left out of Sources.
			Chest(2f, 10).GetComponent<ZNetView>().m_owner = false;
			ChestFinder.Found found = ChestFinder.ChestsAround(Chest(0f, 0), player, 10f, Wood.m_name);
			Assert.Equal(1, found.NotOwned);
			Assert.Empty(found.Sources);
		}

		[Fact]
		public void WarnOnceLogsAKeyOnce()
		{
			// The test gives Plugin.Log a source and captures Console.Out, relying on what that
			// source writes reaching the console.
			Plugin.Log = new ManualLogSource("test");
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(output);
			try
			{
				ChestFinder.WarnOnce("test-key", "first");
				ChestFinder.WarnOnce("test-key", "second");
			}
			finally
			{
				// Restored in finally so a failing call cannot leave later tests writing into the
				// StringWriter.
				Console.SetOut(console);
			}
			Assert.Contains("first", output.ToString());
			Assert.DoesNotContain("second", output.ToString());
		}
	}
}
