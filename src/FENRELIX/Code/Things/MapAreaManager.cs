using System.Collections.Generic;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.Things {

	/// <summary>Handles the maintenance and runtime updates of MapArea objects.</summary>
	public class MapAreaManager : ThingManager {
		#region Member Variables

		private static List<MapArea> m_mapAreas = new List<MapArea>();
		private static List<MapArea> m_toAdd = new List<MapArea>();
		private static List<MapArea> m_toDelete = new List<MapArea>();

		#endregion

		public MapAreaManager() {
		}

		/// <summary>Adds any new, and removes any old, MapArea objects.</summary>
		/// <param name="ticksPerSecond">Not Used.</param>
		public override void update(float ticksPerSecond) {
			// Update any added MapArea objects.
			foreach (MapArea mapArea in m_toAdd) {
				// Update the Scripts assigned to this object.
				ScriptManager.assignScripts(mapArea);

				// Add it to the list of current map areas.
				m_mapAreas.Add(mapArea);
			}
			m_toAdd.Clear();

			// Remove any MapAreas marked for destruction.
			for (int i = 0; i < m_toDelete.Count; ++i) {
				MapArea mapArea = m_toDelete[i];
				m_mapAreas.Remove(mapArea);
				mapArea.Dispose();
			}
			m_toDelete.Clear();
		}

		public static void add(MapArea mapArea) {
			// Takes effect on the next update, which also assigns scripts.
			m_toAdd.Add(mapArea);
		}

		public static void remove(MapArea mapArea) {
			m_toDelete.Add(mapArea);
		}

		public override void reset() {
			foreach (MapArea mapArea in m_mapAreas)
				mapArea.Dispose();

			m_mapAreas.Clear();

			foreach (MapArea mapArea in m_toAdd)
				mapArea.Dispose();

			m_toAdd.Clear();
		}

		public static bool checkAreas(Thing thing) {
			bool hasEntered = false;
			// With more than 4 areas, only the grid's candidates near the thing are tested.
			// Otherwise a plain scan is used.
			if (m_mapAreas.Count > 4) {
				using (PooledList<MapArea> mapAreas = GridManager.getMapAreas(thing.getArea())) {
					foreach (MapArea mapArea in mapAreas) {
						if (mapArea.checkArea(thing))
							hasEntered = true;
					}
				}
			} else {
				foreach (MapArea mapArea in m_mapAreas) {
					if (mapArea.checkArea(thing))
						hasEntered = true;
				}
			}
			return hasEntered;
		}

		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public static List<MapArea> getAll() {
			return m_mapAreas;
		}
	}
}
