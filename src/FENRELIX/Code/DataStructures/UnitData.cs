using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.DataStructures
{
  /// <summary>
  /// Data for slave units.
  /// </summary>
  public class SlaveData : GameData
  {
    /// <summary>
    /// Being a field, its X and Y can be assigned in place.
    /// </summary>
    public Vector2 m_offset;
  }
}
