/*
 * Holds a list of animations and a colour, starting with an empty list and black.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.GameWorld {
	public class Background {
		protected List<Animation> m_animations;
		private Color m_color;

		public Background() {
			m_animations = new List<Animation>();
			m_color = Color.Black;
		}
	}


}
