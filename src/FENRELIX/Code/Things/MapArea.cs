/*
 * Turns a map thing into a rectangular trigger zone that runs its attached scripts whenever
 * another thing's area overlaps it. The constructor builds the rectangle from the map thing's two
 * corner points, and `checkArea` tests overlap and fires the scripts. `destroy` queues the area
 * with `MapAreaManager` for removal. `Dispose` unhooks it from every grid square it was recorded
 * in.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.Things {
	public class MapArea : Thing {
		private Rectangle m_area = Rectangle.Empty;
		private List<Script> m_onEnterScripts;

		/// <summary>
		/// The corners may come in any order: loc (30,40) and end (10,20) give X=10, Y=20,
		/// Width=20, Height=20.
		/// </summary>
		public MapArea(MapThing thing, Map map) : base(Vector2.Zero, null, thing, map) {
			Point loc = m_mapThing.getLocation();
			Point end = m_mapThing.getEndLocation();
			m_area.Width  = Math.Abs(loc.X - end.X);
			m_area.Height = Math.Abs(loc.Y - end.Y);
			m_area.X = Math.Min(loc.X, end.X);
			m_area.Y = Math.Min(loc.Y, end.Y);
			// Set location of parent to center of area.
			m_location = m_area.getCenter();
			m_onEnterScripts = new List<Script>();
		}

		public override LifeStatus updateSelf(float ticksPerSecond) {
			return LifeStatus.ALIVE;
		}

		public override void destroy() {
			base.destroy();
			MapAreaManager.remove(this);
		}

		/// <summary>
		/// Scripts fire on every call that finds an overlap, not just the first, so a thing that
		/// stays inside triggers them again on each check.
		/// </summary>
		public bool checkArea(Thing thing) {
			if (intersects(thing.getArea())) {
				foreach (Script script in m_onEnterScripts) {
					script.onAreaEntered(thing);
				}
				return true;
			} else
				return false;
		}

		public override Rectangle getArea() {
			return m_area;
		}

		public bool intersects(Rectangle area) {
			return m_area.Intersects(area);
		}

		protected override bool isOverPit() {
			return false;
		}

		/// <summary>
		/// Squares that `GridManager` no longer returns are skipped, and the list is emptied so a
		/// second call does nothing.
		/// </summary>
		protected override void clearGridRecord() {
			foreach (Point gridSquare in m_gridSquares) {
				GridSquare square = GridManager.getGridSquare(gridSquare);
				if (square != null)
					square.removeMapArea(this);
			}
			m_gridSquares.Clear();
		}

		public void addScript(Script script)
		{
			m_onEnterScripts.Add(script);
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			clearGridRecord();
		}
	}
}
