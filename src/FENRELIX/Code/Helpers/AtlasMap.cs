using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Helpers
{
    /// <summary>
    /// The AtlasMap is the information needed to convert a texture to one within an atlased texture
    /// This means it has the source rectangle in the atlased texture, an origin translation, and a draw ratio
    /// </summary>
    public struct AtlasMap
    {
        #region Variables
        /// <summary>
        /// Source rectangle of the converted texture within the atlased version
        /// </summary>
        public Rectangle m_rect;
        /// <summary>
        /// Location of old origin (top left) within the atlased texture
        /// </summary>
        public Point m_origin;
        /// <summary>
        /// The original size of the texture, needed to draw the atlased texture correctly
        /// </summary>
        public Point m_origSize;
        /// <summary>
        /// The ratio between the new texture size and the old texture size
        /// </summary>
        public Vector2 m_scaleRatio;
        #endregion

        #region Properties
        /// <summary>
        /// Source rectable within the atlased texture
        /// </summary>
        public Rectangle Rect
        {
            get { return m_rect; }
        }

        public Point Origin
        {
            get { return m_origin; }
        }

        public Point OriginalSize
        {
            get
            {
                return m_origSize;
            }
        }

        public Vector2 ScaleRatio
        {
            get { return m_scaleRatio; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// topLeft is stored as the origin, and all four values are kept as passed, with no check
        /// that rect lies inside the atlas.
        /// </summary>
        public AtlasMap( Rectangle rect, Point topLeft, Point originalSize, Vector2 scaleRatio )
        {
            m_rect = rect;
            m_origin = topLeft;
            m_scaleRatio = scaleRatio;
            m_origSize = originalSize;
        }

        /// <summary>
        /// Returns the pre-atlas width so sizing matches the standalone texture; the texture
        /// argument does not change the result.
        /// </summary>
        public int getWidth( Texture2D texture )
        {
            return OriginalSize.X;
        }

        /// <summary>
        /// Height counterpart of getWidth, taken from OriginalSize.Y.
        /// </summary>
        public int getHeight( Texture2D texture )
        {
            return OriginalSize.Y;
        }

        /// <summary>
        /// Always the atlas rectangle, whatever texture is passed.
        /// </summary>
        public Rectangle getSourceRect( Texture2D texture )
        {
            return Rect;
        }
        #endregion
    } /* AtlasMap */
}
