using System;
using System.Linq;

namespace ChestShared
{
	/// <summary>
	/// Move items between inventories without ever losing any, even when the game
	/// is in the middle of something and an inventory changes underneath us.
	///
	/// The rule that makes this safe: never take a stack out of a container until
	/// we have somewhere to put it. We measure how much of an item there is across
	/// the two inventories before the move and after, and if the game tidied up a
	/// chest mid-move we put back or take away the difference.
	/// </summary>
	internal static class InventoryOps
	{
		/// <summary>
		/// Same identity the game uses when it itself stacks items together: same
		/// item asset, same quality and same world level.
		/// </summary>
		public static bool IsSameStack(ItemDrop.ItemData a, ItemDrop.ItemData b)
		{
			// All three must match before two stacks count as one item. Units and FreeSpaceFor
			// rely on this, so two stacks with the same name but different quality are counted
			// apart.
			return a.m_shared.m_name == b.m_shared.m_name && a.m_quality == b.m_quality && a.m_worldLevel == b.m_worldLevel;
		}

		/// <summary>How many of this item sit in the inventory.</summary>
		public static int Units(Inventory inv, ItemDrop.ItemData kind)
		{
			int t = 0;
			foreach (ItemDrop.ItemData i in inv.GetAllItems())
			{
				if (IsSameStack(i, kind))
				{
					t += i.m_stack;
				}
			}
			return t;
		}

		/// <summary>
		/// How much of this item the inventory could take. Unstackable gear always
		/// needs a free slot; stackables also use partly filled stacks of the same
		/// kind first.
		/// </summary>
		public static int FreeSpaceFor(Inventory inv, ItemDrop.ItemData item)
		{
			// A max stack size of zero or less is treated as 1, so every unit then needs a slot of
			// its own.
			int stackMax = Math.Max(1, item.m_shared.m_maxStackSize);
			// This is multiplied as long and clamped when returned, so a large slot count times a
			// large stack size cannot overflow int. For example, 40 empty slots with a stack size
			// of 100 gives 4000.
			long space = (long)Math.Max(0, inv.GetEmptySlots()) * stackMax;
			// With a stack size of 1 there are no partial stacks to top up.
			if (stackMax > 1)
			{
				foreach (ItemDrop.ItemData i in inv.GetAllItems())
				{
					if (IsSameStack(i, item) && i.m_stack < stackMax)
					{
						space += stackMax - i.m_stack;
					}
				}
			}
			return (int)Math.Min(int.MaxValue, space);
		}

		/// <summary>
		/// Move up to <paramref name="amount"/> units of <paramref name="item"/>
		/// from one inventory to the other. Returns how many were moved.
		/// Never loses an item.
		/// </summary>
		public static int Transfer(Inventory from, Inventory to, ItemDrop.ItemData item, int amount, Action<string, Exception> fail)
		{
			if (from == null || to == null || item == null)
			{
				return 0;
			}
			if (amount <= 0 || item.m_stack <= 0 || !from.ContainsItem(item))
			{
				return 0;
			}
			amount = Math.Min(amount, item.m_stack);
			// Moving within one inventory would change no count, so it is reported as nothing
			// moved.
			if (from == to)
			{
				return 0;
			}
			// This snapshot of the item's identity stays usable after `item` shrinks or leaves the
			// source.
			ItemDrop.ItemData kind = item.Clone();
			// This is the combined total that Reconcile must restore.
			int expected = Units(from, kind) + Units(to, kind);
			int before = Units(to, kind);
			try
			{
				ItemDrop.ItemData part = item.Clone();
				part.m_stack = amount;
				// AddItem may top up an existing partial stack. It can also refuse
				// outright (wrong kind of container, no room); what it could not
				// take stays in `part` and goes back below.
				bool complete = to.AddItem(part);
				// For example, amount 50 with 20 left in `part` means 30 were taken.
				int taken = complete ? amount : amount - part.m_stack;
				// The source loses units only after the destination holds them. If removal fails,
				// the surplus is taken away by Reconcile.
				if (taken > 0 && !from.RemoveItem(item, taken))
				{
					Fail(fail, "Transfer", new InvalidOperationException(string.Format("could not remove {0}x {1} from source", taken, item.m_shared.m_name)));
				}
			}
			catch (Exception ex)
			{
				Fail(fail, "Transfer", ex);
			}
			// Any shortfall goes back into the source first, and any surplus is removed from the
			// destination first.
			Reconcile(from, to, kind, expected, from, fail);
			// This is the net gain measured after repair, so it can be less than was added. It can
			// never be negative.
			return Math.Max(0, Units(to, kind) - before);
		}

		/// <summary>
		/// Something else moved items between these two inventories while we were
		/// working (auto-sort, auto-stack, zone sweeping, another mod). If the
		/// combined amount of the given item is not what we expected, put the
		/// difference back (or take it away if it grew). <paramref name="preferred"/>
		/// is where we would rather leave anything we are short.
		///
		/// Returns true when the batch looks disturbed.
		/// </summary>
		public static bool Reconcile(Inventory a, Inventory b, ItemDrop.ItemData kind, int expected, Inventory preferred, Action<string, Exception> fail)
		{
			bool disturbed = false;
			// Repair is bounded at three passes. Whatever is still off after that is only
			// reported.
			for (int pass = 0; pass < 3; pass++)
			{
				int now = Units(a, kind) + Units(b, kind);
				if (now == expected)
				{
					return disturbed;
				}
				disturbed = true;
				try
				{
					if (now < expected)
					{
						int missing = expected - now;
						foreach (Inventory fix in new[] { preferred, preferred == a ? b : a })
						{
							// If neither side has room, the shortfall stays and is reported below.
							int room = Math.Min(missing, FreeSpaceFor(fix, kind));
							if (room <= 0)
							{
								continue;
							}
							ItemDrop.ItemData part = kind.Clone();
							part.m_stack = room;
							try { fix.AddItem(part); }
							catch (Exception ex) { Fail(fail, "Repair", ex); }
							// This is recounted because AddItem may accept less than it was given.
							missing = expected - (Units(a, kind) + Units(b, kind));
							if (missing <= 0)
							{
								break;
							}
						}
					}
					else
					{
						int extra = now - expected;
						foreach (Inventory fix in new[] { preferred == a ? b : a, preferred })
						{
							int have = Units(fix, kind);
							int drop = Math.Min(extra, have);
							if (drop <= 0)
							{
								continue;
							}
							RemoveUnits(fix, kind, drop);
							// This assumes RemoveUnits took all of `drop`. Any gap shows up in the
							// next pass's recount.
							extra -= drop;
							if (extra <= 0)
							{
								break;
							}
						}
					}
				}
				catch (Exception ex)
				{
					Fail(fail, "Repair", ex);
				}
			}
			int final = Units(a, kind) + Units(b, kind);
			if (final != expected)
			{
				Fail(fail, "Repair", new InvalidOperationException(string.Format("{0}: expected {1}, have {2}", kind.m_shared.m_name, expected, final)));
			}
			return true;
		}

		private static void RemoveUnits(Inventory inv, ItemDrop.ItemData kind, int count)
		{
			// Work on a snapshot: GetAllItems hands back the live list.
			foreach (ItemDrop.ItemData s in inv.GetAllItems().Where(i => IsSameStack(i, kind)).ToList())
			{
				if (count <= 0)
				{
					return;
				}
				int take = Math.Min(count, s.m_stack);
				inv.RemoveItem(s, take);
				count -= take;
			}
		}

		private static void Fail(Action<string, Exception> fail, string what, Exception e)
		{
			// Exceptions from the callback are swallowed so a failing reporter cannot abort a move
			// or a repair.
			try { if (fail != null) { fail(what, e); } } catch { }
		}

		/// <summary>Does this inventory still hold that exact item instance?</summary>
		public static bool ContainsItem(this Inventory inv, ItemDrop.ItemData item)
		{
			if (inv == null || item == null)
			{
				return false;
			}
			foreach (ItemDrop.ItemData i in inv.GetAllItems())
			{
				// This matches by reference, so a stack the game merged or replaced counts as
				// gone.
				if (ReferenceEquals(i, item))
				{
					return true;
				}
			}
			return false;
		}
	}
}
