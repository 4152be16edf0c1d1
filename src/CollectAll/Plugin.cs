/*
 * On a key press while the inventory screen is showing, reads the open chest through reflection
 * and the item under the pointer, asks ChestFinder for chests within the set radius of that chest,
 * and hands them to Collector to move the item into the player's inventory. Settings are bound
 * once in Awake but read through their entries on every press, so a changed value applies to the
 * next press. The outcome is shown as one centre message listing only the nonzero counts.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace CollectAll
{
	/// <summary>
	/// With a chest open and the pointer on an item, one key moves every unit of that item
	/// from the chests around the open chest into the player's carried inventory.
	/// </summary>
	[BepInPlugin("CollectAll", "CollectAll", "1.0.0")]
	public class Plugin : BaseUnityPlugin
	{
		/// <summary>
		/// Assigned in Awake and null before then; the warning callback passed to Collector writes
		/// through it.
		/// </summary>
		internal static ManualLogSource Log;

		/// <summary>The chest the inventory screen has open.</summary>
		private static readonly FieldInfo CurrentContainer = typeof(InventoryGui).GetField("m_currentContainer", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

		/// <summary>
		/// Bound in Awake; Update reads each Value at the moment of the press rather than keeping a
		/// copy.
		/// </summary>
		private ConfigEntry<KeyCode> collectKey;
		private ConfigEntry<float> radius;
		private ConfigEntry<bool> skipBiggerPiles;
		private ConfigEntry<bool> skipFullChests;

		private void Awake()
		{
			Log = Logger;
			collectKey = Config.Bind("General", "CollectKey", KeyCode.G, "With a chest open, collects the item under the pointer from the chests around it.");
			radius = Config.Bind("General", "Radius", 20f, "Metres around the open chest to collect from.");
			skipBiggerPiles = Config.Bind("General", "SkipBiggerPiles", false, "Leave a chest that holds more of the item than the player carries.");
			skipFullChests = Config.Bind("General", "SkipFullChests", false, "Leave a chest full of only this item.");
		}

		private void Update()
		{
			// GetKeyDown is true only on the frame the key goes down, so holding the key collects
			// once.
			if (!Input.GetKeyDown(collectKey.Value) || !InventoryGui.IsVisible() || Player.m_localPlayer == null)
			{
				return;
			}
			InventoryGui gui = InventoryGui.instance;
			// If the reflected field was not found, CurrentContainer is null and so is chest, and
			// the press does nothing; `as` also gives null for any value that is not a Container.
			Container chest = CurrentContainer == null ? null : CurrentContainer.GetValue(gui) as Container;
			// The player grid is asked first, so if both grids report a hovered item, the carried
			// one is used.
			ItemDrop.ItemData item = HoveredItem(gui.m_playerGrid) ?? HoveredItem(gui.m_containerGrid);
			if (chest == null || item == null)
			{
				return;
			}
			Player player = Player.m_localPlayer;
			// Chests are matched by the item's shared name, not by the hovered ItemData instance.
			ChestFinder.Found found = ChestFinder.ChestsAround(chest, player, radius.Value, item.m_shared.m_name);
			CollectResult r = Collector.Collect(player.GetInventory(), item, found.Sources, (what, e) => Log.LogWarning(what + ": " + e.Message), skipBiggerPiles.Value, skipFullChests.Value);
			// For example, 23 moved from 2 chests with one bigger pile skipped reads "Collected
			// 23x … from 2 chest(s), 1 bigger pile(s) skipped".
			player.Message(MessageHud.MessageType.Center, string.Format("Collected {0}x {1} from {2} chest(s)", r.Moved, r.ItemName, r.ChestsTakenFrom)
				+ Count(r.LeftBehind, "left behind for want of room") + Count(r.BusySkipped, "chest(s) in use")
				+ Count(r.FullSkipped, "full store(s) skipped") + Count(r.BiggerSkipped, "bigger pile(s) skipped")
				+ Count(found.NotOwned, "chest(s) owned by another game") + Count(r.Errors, "error(s)"));
		}

		private static ItemDrop.ItemData HoveredItem(InventoryGrid grid)
		{
			// Null comes back when nothing is hovered or the grid has no inventory; otherwise the
			// result is whatever sits at the hovered cell.
			InventoryGrid.Element hovered = grid.GetHoveredElement();
			return hovered == null || grid.GetInventory() == null ? null : grid.GetInventory().GetItemAt(hovered.m_pos.x, hovered.m_pos.y);
		}

		private static string Count(int count, string what)
		{
			// Count(3, "error(s)") gives ", 3 error(s)"; a zero gives an empty string, so that
			// part drops out of the message.
			return count == 0 ? "" : ", " + count + " " + what;
		}
	}
}
