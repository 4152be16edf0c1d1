/*
 * Calls Collector.Collect directly with CollectSource objects wrapping helper inventories,
 * checking each skip rule, the counts in CollectResult and the units left in source and target.
 */
using System.Collections.Generic;
using Xunit;
using static CollectAll.Tests.World;

namespace CollectAll.Tests
{
	public class CollectorTests
	{
		private static CollectResult Collect(Inventory target, bool skipBigger, bool skipFull, params CollectSource[] sources)
		{
			// Every case collects Item(1) and passes null as the error callback.
			return Collector.Collect(target, Item(1), sources, null, skipBigger, skipFull);
		}

		[Fact]
		public void BusyChestIsLeftAlone()
		{
			// IsBusy is a delegate, so a source's busy state is asked for when collecting rather
			// than fixed up front.
			CollectSource busy = new CollectSource { Inventory = Inv(2, 10), IsBusy = () => true };
			CollectResult r = Collect(Inv(4), false, false, busy);
			Assert.Equal(1, r.BusySkipped);
			Assert.Equal(10, Units(busy.Inventory));
		}

		[Fact]
		public void ChestFullOfOnlyThisItemIsSkippedWhenAsked()
		{
			// A single slot holding a full stack of 50 is a chest full of only this item.
			CollectSource store = new CollectSource { Inventory = Inv(1, 50) };
			CollectResult r = Collect(Inv(4), false, true, store);
			Assert.Equal(1, r.FullSkipped);
			Assert.Equal(50, Units(store.Inventory));
		}

		[Fact]
		public void BiggerPileIsSkippedUntilEarlierChestsRaiseTheCarriedCount()
		{
			Inventory target = Inv(4, 10);
			// The player starts with 10; the asserted totals work out only if the 8-unit chest is
			// taken first (18), then 15 ≤ 18 (33), while 40 > 33 stays put.
			CollectResult r = Collect(target, true, false, new CollectSource { Inventory = Inv(2, 40) }, new CollectSource { Inventory = Inv(2, 15) }, new CollectSource { Inventory = Inv(2, 8) });
			Assert.Equal(1, r.BiggerSkipped);
			Assert.Equal(23, r.Moved);
			Assert.Equal(2, r.ChestsTakenFrom);
			Assert.Equal(33, Units(target));
		}

		[Fact]
		public void UnitsLeftBehindWhenThePlayerIsFullAreCounted()
		{
			Inventory target = Inv(1, 45);
			// The target's one slot holds 45 of a 50 stack, so only 5 fit; the source's 50 + 20 =
			// 70 loses 5 and the other 65 count as left behind.
			CollectSource source = new CollectSource { Inventory = Inv(2, 50, 20) };
			CollectResult r = Collect(target, false, false, source);
			Assert.Equal(5, r.Moved);
			Assert.Equal(65, r.LeftBehind);
			Assert.Equal(65, Units(source.Inventory));
		}

		[Fact]
		public void NullItemGivesAnEmptyResult()
		{
			// A null item yields a null ItemName and moves nothing, even with a source holding
			// units.
			CollectResult r = Collector.Collect(Inv(4), null, new List<CollectSource> { new CollectSource { Inventory = Inv(2, 10) } }, null, false, false);
			Assert.Null(r.ItemName);
			Assert.Equal(0, r.Moved);
		}
	}
}
