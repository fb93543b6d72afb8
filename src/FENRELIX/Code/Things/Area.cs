/*
 * Wraps a Polygon with a pivot location. The polygon is built from a rectangle or from a
 * ThingData's point list, and moves, flips, rotations and scales are passed to it with that
 * location as the pivot. The polygon is created lazily by the first addPoint, so while it is null
 * each transform does nothing. Area is a struct holding a reference, so copies share one Polygon
 * while each copy keeps its own m_location.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI;

namespace FENRELIX.Code.Things
{
	// XNA-friendly encapsulation of a polygon's points
	// and methods to manage manipulation operations
	public struct Area : IDisposable
	{
		/// <summary>
		/// Pivot for flips, rotation and scale; setLocation compares the new location against it to
		/// find how far to move the points.
		/// </summary>
		public Vector2 m_location;
		// I'll never again rely on a struct to avoid a memory allocation
		private Polygon m_polygon; 

		public static Area create(Object trace)
		{
			Area a = new Area();
			a.init();
			return a;
		}

		public static Area create(Rectangle rect, Object trace)
		{
			Area a = Area.create(trace);

			a.m_polygon = Functions.getPolygon(rect);
			a.m_location = Functions.getCenter(rect);

			return a;
		}

		/// <summary>
		/// Points are added while the location is still zero, so setLocation then moves them all by
		/// the full location, which makes the ThingData points offsets from it.
		/// </summary>
		public static Area create(Vector2 location, ThingData thingData, Object trace)
		{
			Area a = Area.create(trace);

			if (thingData != null && thingData.m_points.Count > 0)
			{
				foreach (Point thingPoint in thingData.m_points)
				{
					Vector2 thingPointV2 = Functions.getVector2(thingPoint);
					a.addPoint(thingPointV2);
				}
			}

			a.setLocation(location);
			return a;
		}

		/// <summary>
		/// Unlike the overload above, points are shifted by data.Offset and the location is left at
		/// zero.
		/// </summary>
		public static Area create(ThingData data, Object trace)
		{
			Area a = Area.create(trace);

			foreach (Point p in data.m_points)
			{
				Vector2 v = Functions.getVector2(Functions.add(p, data.Offset));
				a.addPoint(v);
			}

			return a;
		}

		public void init()
		{
			m_location = Vector2.Zero;
			m_polygon = null; // no need to instantiate this as addPoint() performs the necessary 'if (null == polygon) { polygon = Polygon.create(); }'
		}

		public void addPoint(Vector2 point)
		{
			if (null == m_polygon)
			{
				m_polygon = Polygon.create();
			}

			m_polygon.Points.Add(point);

			// The polygon is rebuilt after every added point, so building from n points rebuilds
			// it n times.
			m_polygon.rebuild();
		}

		public Rectangle getPolygonBoundBox()
		{
			Rectangle boundBox = Rectangle.Empty;
			if (null == m_polygon || 0 == m_polygon.Points.Count)
			{
				return boundBox;
			}

			Vector2 topLeft = m_polygon.Points[0];
			Vector2 bottomRight = m_polygon.Points[0];
			foreach (Vector2 v in m_polygon.Points)
			{
				topLeft.X = MathHelper.Min(topLeft.X, v.X);
				topLeft.Y = MathHelper.Min(topLeft.Y, v.Y);

				bottomRight.X = MathHelper.Max(bottomRight.X, v.X);
				bottomRight.Y = MathHelper.Max(bottomRight.Y, v.Y);
			}

			// Corners are rounded but sizes are truncated: points (1.6, 2) and (5.2, 7) give X 2,
			// Y 2, Width 3, Height 5.
			boundBox.X = (int)Math.Round(topLeft.X);
			boundBox.Y = (int)Math.Round(topLeft.Y);
			boundBox.Width = (int)Math.Abs(bottomRight.X - topLeft.X);
			boundBox.Height = (int)Math.Abs(bottomRight.Y - topLeft.Y);

			return boundBox;
		}

		private void setupDebugDrawEdges()
		{
		}

		public void shiftLocation(Vector2 shift)
		{
			if (m_polygon != null)
			{
				m_polygon.Offset(shift);
			}
			m_location = Vector2.Add(m_location, shift);
		}

		public void setLocation(Vector2 location)
		{
			if (m_polygon != null)
			{
				// Only the difference is applied; moving from (10, 0) to (15, 5) offsets every
				// point by (5, 5).
				Vector2 shift = Vector2.Subtract(location, m_location);
				m_polygon.Offset(shift);
			}
			m_location = location;
		}

		public void setLocation(Point location)
		{
			setLocation(Functions.getVector2(location));
		}

		public void flipHorizontal()
		{
			if (m_polygon != null)
			{
				m_polygon.flipHorizontal(m_location);
			}
		}

		public void flipVertical()
		{
			if (m_polygon != null)
			{
				m_polygon.flipVertical(m_location);
			}
		}

		public void rotate(double amount)
		{
			if (m_polygon != null)
			{
				m_polygon.rotate(m_location, amount);
			}
		}

		public void scale(float amount)
		{
			if (m_polygon != null)
			{
				m_polygon.scale(m_location, amount);
			}
		}

		public Polygon getPolygon()
		{
			return m_polygon;
		}

		public void drawExtents(SpriteBatch spriteBatch)
		{
		}

		public void Dispose()
		{
			if (null != m_polygon)
			{
				m_polygon.Dispose();
			}
			// Clearing the field lets a later addPoint start a fresh polygon; only this copy of
			// the struct has its field cleared.
			m_polygon = null;
		}
	}
}
