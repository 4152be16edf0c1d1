// Stand-in for the game's own classes: only the members the plug-in, the example host and the tests call,
// with the behaviour the plug-in relies on. There is no network: every chest is loaded here, and whether
// this game owns it or another player has it open is a field the host sets.
using System;
using System.Collections.Generic;
using UnityEngine;

public struct Vector2i
{
	public int x, y;

	public Vector2i(int x, int y)
	{
		this.x = x;
		this.y = y;
	}
}

public class ItemDrop : MonoBehaviour
{
	public class SharedData
	{
		public string m_name = "";
		public int m_maxStackSize = 1;
	}

	public class ItemData
	{
		public SharedData m_shared = new SharedData();
		public int m_stack = 1;
		public int m_quality = 1;
		public int m_worldLevel;
		public Vector2i m_gridPos;

		/// <summary>A copy that shares m_shared, as the game's does.</summary>
		public ItemData Clone()
		{
			return (ItemData)MemberwiseClone();
		}
	}
}

public class Inventory
{
	private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
	private readonly int m_width;
	private readonly int m_height;

	public Inventory(int width, int height)
	{
		m_width = width;
		m_height = height;
	}

	/// <summary>The live list.</summary>
	public List<ItemDrop.ItemData> GetAllItems()
	{
		return m_inventory;
	}

	public int GetEmptySlots()
	{
		return m_width * m_height - m_inventory.Count;
	}

	public ItemDrop.ItemData GetItemAt(int x, int y)
	{
		return m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
	}

	/// <summary>
	/// Tops up partial stacks of the same item, then fills empty slots. What could not be
	/// taken stays in item.m_stack; returns whether all of it was taken.
	/// </summary>
	public bool AddItem(ItemDrop.ItemData item)
	{
		int max = Math.Max(1, item.m_shared.m_maxStackSize);
		foreach (ItemDrop.ItemData i in m_inventory)
		{
			if (i.m_shared.m_name == item.m_shared.m_name && i.m_quality == item.m_quality && i.m_worldLevel == item.m_worldLevel && i.m_stack < max)
			{
				int n = Math.Min(max - i.m_stack, item.m_stack);
				i.m_stack += n;
				item.m_stack -= n;
			}
		}
		for (int y = 0; y < m_height; y++)
		{
			for (int x = 0; x < m_width && item.m_stack > 0; x++)
			{
				if (GetItemAt(x, y) == null)
				{
					ItemDrop.ItemData part = item.Clone();
					part.m_stack = Math.Min(max, item.m_stack);
					part.m_gridPos = new Vector2i(x, y);
					m_inventory.Add(part);
					item.m_stack -= part.m_stack;
				}
			}
		}
		return item.m_stack <= 0;
	}

	/// <summary>Takes from that very stack, dropping it at zero; false when it is not here.</summary>
	public bool RemoveItem(ItemDrop.ItemData item, int amount)
	{
		if (!m_inventory.Contains(item))
		{
			return false;
		}
		item.m_stack -= Math.Min(amount, item.m_stack);
		if (item.m_stack <= 0)
		{
			m_inventory.Remove(item);
		}
		return true;
	}
}

public class Container : MonoBehaviour
{
	public Inventory m_inventory = new Inventory(4, 2);
	public bool m_autoDestroyEmpty;
	public Vagon m_wagon;
	/// <summary>Set while a player has this chest open.</summary>
	public bool m_inUse;
	/// <summary>Players this chest is locked against.</summary>
	public readonly List<long> m_lockedAgainst = new List<long>();

	public Inventory GetInventory()
	{
		return m_inventory;
	}

	public bool IsInUse()
	{
		return m_inUse;
	}

	private void CheckForChanges()
	{
		// Nothing to reload: no other game changes a chest here.
	}

	private bool CheckAccess(long playerID)
	{
		return !m_lockedAgainst.Contains(playerID);
	}
}

public class Piece : MonoBehaviour
{
	/// <summary>The pieces in the world.</summary>
	public static readonly List<Piece> s_allPieces = new List<Piece>();

	private void Awake()
	{
		s_allPieces.Add(this);
	}

	public static void GetAllPiecesInRadius(Vector3 p, float radius, List<Piece> pieces)
	{
		pieces.AddRange(s_allPieces.FindAll(piece => Vector3.Distance(piece.transform.position, p) <= radius));
	}
}

public class ZDO
{
	private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();

	public int GetInt(int hash, int defaultValue = 0)
	{
		return m_ints.TryGetValue(hash, out int value) ? value : defaultValue;
	}

	public void Set(int hash, int value)
	{
		m_ints[hash] = value;
	}
}

public static class ZDOVars
{
	public static readonly int s_inUse = 1;
}

public class ZNetView : MonoBehaviour
{
	public ZDO m_zdo = new ZDO();
	/// <summary>False for an object another game owns.</summary>
	public bool m_owner = true;

	public bool IsValid()
	{
		return m_zdo != null;
	}

	public bool IsOwner()
	{
		return m_owner;
	}

	public ZDO GetZDO()
	{
		return m_zdo;
	}
}

public class PrivateArea : MonoBehaviour
{
	public static readonly List<PrivateArea> m_allAreas = new List<PrivateArea>();
	public float m_radius = 10f;
	/// <summary>Players this ward admits.</summary>
	public readonly List<long> m_admitted = new List<long>();

	private void Awake()
	{
		m_allAreas.Add(this);
	}

	/// <summary>False inside a ward that does not admit the local player.</summary>
	public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck)
	{
		long id = Player.m_localPlayer == null ? 0 : Player.m_localPlayer.GetPlayerID();
		return !m_allAreas.Exists(a => Vector3.Distance(a.transform.position, point) <= a.m_radius + radius && !a.m_admitted.Contains(id));
	}
}

public class MessageHud : MonoBehaviour
{
	public enum MessageType
	{
		Center = 2
	}
}

public class Player : MonoBehaviour
{
	public static Player m_localPlayer;
	public long m_playerID = 1;
	private readonly Inventory m_inventory = new Inventory(8, 4);

	public long GetPlayerID()
	{
		return m_playerID;
	}

	public Inventory GetInventory()
	{
		return m_inventory;
	}

	/// <summary>Prints the text as the screen would show it.</summary>
	public void Message(MessageHud.MessageType type, string msg)
	{
		Console.WriteLine(msg);
	}
}

public class InventoryGrid
{
	public class Element
	{
		public Vector2i m_pos;
	}

	public Inventory m_inventory;
	private Element m_hovered;

	/// <summary>The host's part: put the pointer on slot (x, y) of this grid.</summary>
	public void PointAt(int x, int y)
	{
		m_hovered = new Element { m_pos = new Vector2i(x, y) };
	}

	/// <summary>Null while the pointer is elsewhere.</summary>
	public Element GetHoveredElement()
	{
		return m_hovered;
	}

	public Inventory GetInventory()
	{
		return m_inventory;
	}
}

public class InventoryGui : MonoBehaviour
{
	public static InventoryGui instance;
	public InventoryGrid m_playerGrid = new InventoryGrid();
	public InventoryGrid m_containerGrid = new InventoryGrid();
	private Container m_currentContainer;
	private bool m_visible;

	private void Awake()
	{
		instance = this;
	}

	public static bool IsVisible()
	{
		return instance != null && instance.m_visible;
	}

	/// <summary>Opens the inventory screen with that chest, or with none.</summary>
	public void Show(Container container)
	{
		m_visible = true;
		m_currentContainer = container;
		m_playerGrid.m_inventory = Player.m_localPlayer.GetInventory();
		m_containerGrid.m_inventory = container == null ? null : container.GetInventory();
	}
}

public class Ship : MonoBehaviour
{
}

public class Vagon : MonoBehaviour
{
}

public class Incinerator : MonoBehaviour
{
}
