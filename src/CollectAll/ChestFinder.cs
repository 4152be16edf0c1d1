using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace CollectAll
{
	internal static class ChestFinder
	{
		private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>Container.CheckForChanges reloads a chest whose inventory changed
		/// behind our back (another player took an item). Without it a chest can
		/// look as if it still holds the item one moment and not the next.</summary>
		private static readonly MethodInfo CheckForChanges = typeof(Container).GetMethod("CheckForChanges", AnyInstance, null, Type.EmptyTypes, null);

		/// <summary>Container's own permission test. Clinging to a chest that has
		/// since been locked to someone else is not something we may do.</summary>
		private static readonly MethodInfo CheckAccess = typeof(Container).GetMethod("CheckAccess", AnyInstance, null, new Type[] { typeof(long) }, null);

		/// <summary>
		/// This buffer is shared by every call and cleared first. Only the chosen containers are
		/// kept in Found.
		/// </summary>
		private static readonly List<Piece> PieceBuffer = new List<Piece>();

		public sealed class Found
		{
			/// <summary>
			/// These are chests that hold the item but are owned by another game.
			/// </summary>
			public int NotOwned;
			public List<CollectSource> Sources = new List<CollectSource>();
		}

		public static Found ChestsAround(Container target, Player player, float radius, string itemName)
		{
			Found f = new Found();
			Vector3 origin = target.transform.position;
			long playerId = player.GetPlayerID();
			PieceBuffer.Clear();
			Piece.GetAllPiecesInRadius(origin, radius, PieceBuffer);
			foreach (Piece p in PieceBuffer)
			{
				try
				{
					if (p == null)
					{
						continue;
					}
					Container c = p.GetComponent<Container>();
					if (c == null || c == target)
					{
						continue;
					}
					if (!IsStorageChest(p, c))
					{
						continue;
					}
					ZNetView nview = c.GetComponent<ZNetView>();
					if (nview == null || !nview.IsValid() || c.GetInventory() == null)
					{
						continue;
					}
					// Container's own permission test. Without it we would cling
					// to a chest of someone else's that still has us on its list
					// after being locked to them.
					if (CheckAccess != null && !(bool)CheckAccess.Invoke(c, new object[] { playerId }))
					{
						continue;
					}
					// Stay inside your own base: never reach into someone else's
					// private area.
					if (!PrivateArea.CheckAccess(c.transform.position, 0f, false, false))
					{
						continue;
					}
					// This is a cheap filter by name before the refresh, which costs more.
					if (Collector.CountOf(c.GetInventory(), itemName) == 0)
					{
						continue;
					}
					// Ownership is checked before the refresh and again after it.
					if (!nview.IsOwner())
					{
						// Another game owns this chest: count it and leave it alone.
						f.NotOwned++;
						continue;
					}
					Refresh(c);
					if (!nview.IsValid() || !nview.IsOwner())
					{
						// The refresh may have changed who owns the chest.
						continue;
					}
					// Busy is evaluated when the chest is reached during collection, not now.
					// Distance is measured from the target chest.
					f.Sources.Add(new CollectSource { Inventory = c.GetInventory(), IsBusy = () => IsOpenByAnyone(c, nview), Distance = Vector3.Distance(origin, c.transform.position) });
				}
				catch (Exception ex)
				{
					// All read failures share one key, so only the first is logged.
					WarnOnce("piece", "Skipping a chest that couldn't be read (" + ex.GetType().Name + ": " + ex.Message + "). Further errors like this are not logged.");
				}
			}
			return f;
		}

		private static bool IsStorageChest(Piece piece, Container container)
		{
			// These are removed by the game once they are empty.
			if (container.m_autoDestroyEmpty)
			{
				// These exist only while they hold something.
				return false;
			}
			if (IsObliterator(container))
			{
				// Whatever goes into an incinerator is destroyed; it is no store
				// to collect from.
				return false;
			}
			if (piece.GetComponent<Ship>() != null || piece.GetComponent<Vagon>() != null || container.m_wagon != null)
			{
				// Ships, carts and wagons move about; their cargo is not a base
				// chest.
				return false;
			}
			return true;
		}

		/// <summary>
		/// An Incinerator, or a container that is part of one.
		/// </summary>
		internal static bool IsObliterator(Container container)
		{
			return container.GetComponent<Incinerator>() != null || container.GetComponentInParent<Incinerator>() != null;
		}

		private static bool IsOpenByAnyone(Container container, ZNetView nview)
		{
			if (container == null || nview == null || !nview.IsValid())
			{
				// Unknown: treat it as taken so we don't move things out of it.
				return true;
			}
			if (container.IsInUse())
			{
				return true;
			}
			// The ZDO flag is what another player's game writes while it has the
			// chest open, so check it too.
			ZDO zdo = nview.GetZDO();
			// A missing flag or a missing ZDO counts as not in use.
			return zdo != null && zdo.GetInt(ZDOVars.s_inUse, 0) == 1;
		}

		private static void Refresh(Container container)
		{
			if (CheckForChanges == null)
			{
				WarnOnce("refresh-missing", "Container.CheckForChanges not found (game update?). Chest contents may be up to a second stale.");
				return;
			}
			try
			{
				CheckForChanges.Invoke(container, null);
			}
			catch (Exception ex)
			{
				// Invoke wraps the method's own exception, and the inner one carries the useful
				// message.
				WarnOnce("refresh", "Refreshing a chest failed: " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message));
			}
		}

		internal static void WarnOnce(string key, string message)
		{
			// Each key logs at most once for the life of the process.
			if (LoggedOnce.Add(key))
			{
				Plugin.Log.LogWarning(message);
			}
		}

		private static readonly HashSet<string> LoggedOnce = new HashSet<string>();
	}
}
