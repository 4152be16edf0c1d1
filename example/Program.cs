// The host's part, on the stand-ins in stubs/: builds a small world, loads the plug-in as BepInEx
// would, opens a chest, points at the wood the player carries and holds the key for one frame.
using System;
using System.Linq;
using CollectAll;
using UnityEngine;

ItemDrop.SharedData wood = new ItemDrop.SharedData { m_name = "$item_wood", m_maxStackSize = 50 };

Player player = new GameObject().AddComponent<Player>();
Player.m_localPlayer = player;
player.GetInventory().AddItem(new ItemDrop.ItemData { m_shared = wood, m_stack = 5 });

Container Chest(float x, int units)
{
	GameObject go = new GameObject();
	go.transform.position = new Vector3(x, 0f, 0f);
	go.AddComponent<Piece>();
	go.AddComponent<ZNetView>();
	Container c = go.AddComponent<Container>();
	c.GetInventory().AddItem(new ItemDrop.ItemData { m_shared = wood, m_stack = units });
	return c;
}

Container open = Chest(0f, 0);
Chest(2f, 20);
Chest(4f, 60);
Chest(6f, 12).m_inUse = true; // another player has this one open
Chest(500f, 40); // far outside the radius

GameObject loader = new GameObject();
loader.AddComponent<Plugin>();
InventoryGui gui = new GameObject().AddComponent<InventoryGui>();
gui.Show(open);
gui.m_playerGrid.PointAt(0, 0);

Console.WriteLine("Wood carried before: " + player.GetInventory().GetAllItems().Sum(i => i.m_stack));
Input.PressDuring(KeyCode.G, () => loader.SendMessage("Update"));
Console.WriteLine("Wood carried after: " + player.GetInventory().GetAllItems().Sum(i => i.m_stack));
