using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things
{
// This thing meerely displays a graphic - perfect for echoing an inactive trigger
	public class InactiveThing : Thing
	{
		private int m_id = -1;

		public InactiveThing(string graphicName, int id, 
							Microsoft.Xna.Framework.Vector2 location, Map map)
			: base(location, map)
		{
			setupAnimation(graphicName);

			m_id = id;
		}

		/// <summary>
		/// Returns the id given at construction; nothing in this class changes it.
		/// </summary>
		public int getId()
		{
			return m_id;
		}
	}
}
