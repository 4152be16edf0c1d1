using System;
using System.Collections.Generic;
using System.Linq;
using ChestShared;

namespace CollectAll
{
	/// <summary>One chest or other container we may take from.</summary>
	internal sealed class CollectSource
	{
		public Inventory Inventory;
		/// <summary>True while another player is using it. A chest someone is
		/// standing in front of keeps what it has.</summary>
		public Func<bool> IsBusy;
		public float Distance;
		public bool Busy
		{
			get
			{
				// A busy check that throws counts as busy.
				try { return IsBusy != null && IsBusy(); }
				catch { return true; }
			}
		}
	}

	internal sealed class CollectResult
	{
		public string ItemName;
		public int Moved;
		public int ChestsTakenFrom;
		public int LeftBehind;
		public int BusySkipped;
		public int FullSkipped;
		/// <summary>A chest was skipped because it already holds more of this same
		/// item than the player's carried inventory - i.e. it is a dedicated storage
		/// chest rather than a general-purpose one worth raiding.</summary>
		public int BiggerSkipped;
		public int Errors;
		/// <summary>Something was left where it was.</summary>
		public bool TargetFull
		{
			// This also counts remainders of stacks that moved only in part.
			get { return LeftBehind > 0; }
		}
	}

	/// <summary>
	/// Moves everything of one item out of a set of containers into the player's
	/// carried inventory, without losing a single item.
	///
	/// The rule that makes this safe: never take a stack out of a container until
	/// we have somewhere to put it. We measure how much of the item there is across
	/// the player and the chest before and after the move, so if anything moved
	/// items between the two while we were working we put back or take away the
	/// difference. Everything we could not place goes back where it came from.
	/// </summary>
	internal static class Collector
	{
		public static CollectResult Collect(Inventory target, ItemDrop.ItemData example, IEnumerable<CollectSource> sources, Action<string, Exception> warn, bool skipBiggerPiles, bool skipFullChests)
		{
			// A null item or a null shared data gives an empty result.
			CollectResult result = new CollectResult { ItemName = (example == null ? null : example.m_shared?.m_name) };
			if (target == null || result.ItemName == null)
			{
				return result;
			}
			// A failed move or repair is counted, reported and then we move on.
			Action<string, Exception> fail = delegate (string what, Exception e)
			{
				result.Errors++;
				try
				{
					if (warn != null) { warn(what, e); }
				}
				catch { }
			};
			// Gather every matching stack up front, so the plan does not change
			// while we are moving items.
			List<KeyValuePair<CollectSource, List<ItemDrop.ItemData>>> plan = new List<KeyValuePair<CollectSource, List<ItemDrop.ItemData>>>();
			// The target itself is never a source.
			foreach (CollectSource source in sources.Where(s => s != null && s.Inventory != null && s.Inventory != target))
			{
				try
				{
					// Matching here is by name only. Each stack then moves under its own quality
					// and world level.
					List<ItemDrop.ItemData> matching = source.Inventory.GetAllItems().Where(i => i.m_shared.m_name == result.ItemName).ToList();
					if (matching.Count > 0)
					{
						plan.Add(new KeyValuePair<CollectSource, List<ItemDrop.ItemData>>(source, matching));
					}
				}
				catch (Exception ex)
				{
					fail("Reading a chest", ex);
				}
			}
			// Smallest piles first. Among equals, the nearest one.
			foreach (KeyValuePair<CollectSource, List<ItemDrop.ItemData>> pair in plan.OrderBy(p => p.Value.Sum(i => i.m_stack)).ThenBy(p => p.Key.Distance))
			{
				CollectSource source = pair.Key;
				List<ItemDrop.ItemData> items = pair.Value;
				if (source.Busy)
				{
					// Someone else is looking in here. Leave it as it is.
					result.BusySkipped++;
					continue;
				}
				if (skipFullChests && IsFullOfOnly(source.Inventory, result.ItemName))
				{
					// A box that already holds full stacks of this and nothing else
					// is a store, not a supply to pull from piecemeal.
					result.FullSkipped++;
					continue;
				}
				// The target count grows as earlier chests are drained. For example, carrying 10
				// and taking 30 from a first chest makes 40, so a later chest with 35 is no longer
				// skipped.
				if (skipBiggerPiles && CountOf(source.Inventory, result.ItemName) > CountOf(target, result.ItemName))
				{
					// This chest holds more than we carry: it is a store of its
					// own. Leave the stock where it is.
					result.BiggerSkipped++;
					continue;
				}
				bool took = false;
				// Biggest stacks first, so a single move does the most.
				foreach (ItemDrop.ItemData stack in items.OrderByDescending(i => i.m_stack))
				{
					try
					{
						// The stack may have been merged or taken since the plan was made.
						if (!source.Inventory.ContainsItem(stack) || stack.m_stack <= 0)
						{
							continue;
						}
						// Room is recomputed for every stack because the target fills as the loop
						// goes on.
						int room = InventoryOps.FreeSpaceFor(target, stack);
						if (room <= 0)
						{
							// The loop keeps going so that every stack that does not fit is
							// counted.
							result.LeftBehind += stack.m_stack;
							continue;
						}
						int moved = InventoryOps.Transfer(source.Inventory, target, stack, Math.Min(room, stack.m_stack), fail);
						if (moved > 0)
						{
							result.Moved += moved;
							took = true;
						}
						// The item objects are still alive after a move, so anything
						// that came back shows up here rather than needing the old
						// count to be subtracted afterwards.
						if (source.Inventory.ContainsItem(stack) && stack.m_stack > 0)
						{
							result.LeftBehind += stack.m_stack;
						}
					}
					catch (Exception ex)
					{
						fail("Collecting " + result.ItemName, ex);
					}
				}
				if (took)
				{
					// Only chests that gave up at least one unit are counted.
					result.ChestsTakenFrom++;
				}
			}
			return result;
		}

		internal static bool IsFullOfOnly(Inventory inv, string itemName)
		{
			if (inv == null || inv.GetEmptySlots() > 0)
			{
				return false;
			}
			List<ItemDrop.ItemData> all = inv.GetAllItems();
			// An inventory with no slots is not a full store.
			if (all.Count == 0)
			{
				return false;
			}
			foreach (ItemDrop.ItemData i in all)
			{
				if (i.m_shared.m_name != itemName)
				{
					return false;
				}
				if (i.m_stack < Math.Max(1, i.m_shared.m_maxStackSize))
				{
					return false;
				}
			}
			return true;
		}

		internal static int CountOf(Inventory inv, string itemName)
		{
			// The inventory must not be null.
			return inv.GetAllItems().Where(i => i.m_shared.m_name == itemName).Sum(i => i.m_stack);
		}
	}
}
