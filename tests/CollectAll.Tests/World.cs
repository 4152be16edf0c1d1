using CollectAll;
using UnityEngine;
using Xunit;

// The stand-ins keep the world in static lists, as the game does: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CollectAll.Tests
{
	/// <summary>Builds a small world on the stand-ins, as the example host does.</summary>
	internal static class World
	{
		public static readonly ItemDrop.SharedData Wood = new ItemDrop.SharedData { m_name = "wood", m_maxStackSize = 50 };

		public static ItemDrop.ItemData Item(int stack, int quality = 1)
		{
			return new ItemDrop.ItemData { m_shared = Wood, m_stack = stack, m_quality = quality };
		}

		/// <summary>An inventory holding the given stacks of wood (partial ones merge, as in the game).</summary>
		public static Inventory Inv(int width, params int[] stacks)
		{
			Inventory inv = new Inventory(width, 1);
			foreach (int stack in stacks)
			{
				inv.AddItem(Item(stack));
			}
			return inv;
		}

		public static int Units(Inventory inv)
		{
			return Collector.CountOf(inv, Wood.m_name);
		}

		/// <summary>An empty world with the local player in it.</summary>
		public static Player New()
		{
			Piece.s_allPieces.Clear();
			PrivateArea.m_allAreas.Clear();
			Player.m_localPlayer = new GameObject().AddComponent<Player>();
			return Player.m_localPlayer;
		}

		public static Container Chest(float x, int wood)
		{
			GameObject go = new GameObject();
			go.transform.position = new Vector3(x, 0f, 0f);
			go.AddComponent<Piece>();
			go.AddComponent<ZNetView>();
			Container c = go.AddComponent<Container>();
			c.m_inventory = Inv(4, wood);
			return c;
		}

		/// <summary>Loads the plug-in as BepInEx would and opens the chest.</summary>
		public static Plugin Load(Container open, out InventoryGui gui)
		{
			Plugin plugin = new GameObject().AddComponent<Plugin>();
			gui = new GameObject().AddComponent<InventoryGui>();
			gui.Show(open);
			return plugin;
		}

		/// <summary>Holds the key down for one frame.</summary>
		public static void Press(Plugin plugin)
		{
			Input.PressDuring(KeyCode.G, () => plugin.gameObject.SendMessage("Update"));
		}
	}
}
