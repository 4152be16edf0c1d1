/*
 * Runs Plugin end to end: Load opens a chest and returns the plugin and its screen, PointAt sets
 * the hovered cell, and Press sends the key.
 */
using UnityEngine;
using Xunit;
using static CollectAll.Tests.World;

namespace CollectAll.Tests
{
	public class PluginTests
	{
		[Fact]
		public void KeyCollectsTheHoveredItemFromChestsInReach()
		{
			Player player = New();
			player.GetInventory().AddItem(Item(5));
			Container open = Chest(0f, 7), near = Chest(3f, 20), far = Chest(100f, 40);
			Plugin plugin = Load(open, out InventoryGui gui);

			// Cell (1,0) is empty, so the press collects nothing and the count stays 5.
			gui.m_playerGrid.PointAt(1, 0);
			Press(plugin);
			Assert.Equal(5, Units(player.GetInventory()));

			gui.m_playerGrid.PointAt(0, 0);
			Press(plugin);
			// 5 carried plus near's 20 gives 25; the open chest keeps its 7 and the chest at 100
			// lies beyond the default radius of 20.
			Assert.Equal(25, Units(player.GetInventory()));
			Assert.Equal(0, Units(near.GetInventory()));
			Assert.Equal(7, Units(open.GetInventory()));
			Assert.Equal(40, Units(far.GetInventory()));
		}

		[Fact]
		public void RadiusSettingChangesWhatTheNextPressCollects()
		{
			Player player = New();
			player.GetInventory().AddItem(Item(5));
			Chest(30f, 20);
			Plugin plugin = Load(Chest(0f, 0), out InventoryGui gui);
			gui.m_playerGrid.PointAt(0, 0);

			Press(plugin);
			Assert.Equal(5, Units(player.GetInventory()));
			// Binding an existing key returns the plugin's own entry, so setting its Value moves
			// the chest at 30 into reach for the next press.
			plugin.Config.Bind("General", "Radius", 0f, "").Value = 40f;
			Press(plugin);
			Assert.Equal(25, Units(player.GetInventory()));
		}
	}
}
