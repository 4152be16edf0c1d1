/*
 * Unit checks for ChestShared.InventoryOps: free space for an item, stack matching, a single
 * transfer and Reconcile.
 */
using ChestShared;
using Xunit;
using static CollectAll.Tests.World;

namespace CollectAll.Tests
{
	public class InventoryOpsTests
	{
		[Fact]
		public void FreeSpaceCountsEmptySlotsAndPartialStacks()
		{
			Inventory inv = Inv(3, 30);
			// Three slots with one holding 30: the two empty slots give 2 × 50 and the partial
			// stack 20, so 120.
			Assert.Equal(2 * 50 + 20, InventoryOps.FreeSpaceFor(inv, Item(1)));
			ItemDrop.ItemData axe = new ItemDrop.ItemData { m_shared = new ItemDrop.SharedData { m_name = "axe", m_maxStackSize = 0 } };
			// With m_maxStackSize 0 the axe gets nothing from the partial stack, only one per
			// empty slot: 2.
			Assert.Equal(2, InventoryOps.FreeSpaceFor(inv, axe));
		}

		[Fact]
		public void SameStackTellsQualitiesApart()
		{
			// Item's first argument does not affect matching, while a different second argument,
			// the quality here, does.
			Assert.True(InventoryOps.IsSameStack(Item(1), Item(9)));
			Assert.False(InventoryOps.IsSameStack(Item(1, 1), Item(1, 2)));
		}

		[Fact]
		public void TransferMovesWhatFitsAndLeavesTheRest()
		{
			Inventory from = Inv(2, 40), to = Inv(1, 30);
			// The target's stack of 30 has room for 20 of the 40 asked, so 20 move and the rest
			// stay.
			Assert.Equal(20, InventoryOps.Transfer(from, to, from.GetAllItems()[0], 40, null));
			Assert.Equal(20, Units(from));
			Assert.Equal(50, Units(to));
		}

		[Fact]
		public void TransferMovesNothingForAStrangerOrToItself()
		{
			Inventory from = Inv(2, 40);
			// Item(5) is not in `from`, and moving within one inventory is refused, so both return
			// 0.
			Assert.Equal(0, InventoryOps.Transfer(from, Inv(2), Item(5), 5, null));
			Assert.Equal(0, InventoryOps.Transfer(from, from, from.GetAllItems()[0], 5, null));
			Assert.Equal(40, Units(from));
		}

		[Fact]
		public void ReconcilePutsBackAShortfallAndTakesAwayASurplus()
		{
			Inventory a = Inv(2, 10), b = Inv(2, 10);
			// a and b already total 20, so no change and false; 25 adds the missing 5 to b; going
			// back to 20 removes the surplus 5, here from a.
			Assert.False(InventoryOps.Reconcile(a, b, Item(1), 20, b, null));
			Assert.True(InventoryOps.Reconcile(a, b, Item(1), 25, b, null));
			Assert.Equal(10, Units(a));
			Assert.Equal(15, Units(b));
			Assert.True(InventoryOps.Reconcile(a, b, Item(1), 20, b, null));
			Assert.Equal(5, Units(a));
			Assert.Equal(15, Units(b));
		}
	}
}
