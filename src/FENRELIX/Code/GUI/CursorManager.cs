/*
 * Keeps a static list of cursors and sends each show, reset, flash, location and draw call to all
 * of them. The static Visible flag is shared state: show sets it and has each cursor re-check its
 * type, hide clears it, and Draw and some of the hit tests check it before doing anything. Cursors
 * are looked up by PlayerIndex, and the first match wins.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Rendering;

namespace FENRELIX.Code.GUI
{
  /// <summary>
  /// This is a singleton utility class for managing cursors in the world
  /// </summary>
  public class CursorManager
  {
    /// <summary>
    /// When false, Draw draws nothing and isAnyCursorTouchingWorldArea always returns false.
    /// </summary>
    public static bool Visible = false;

    private static List<Cursor> m_cursors = new List<Cursor>();

    /// <summary>
    /// Should not instantiate this class.  Class is strictly static functions
    /// </summary>
    public CursorManager()
    {
    } // end CursorManager()


    #region Primary Methods
    public static void show()
    {
      Visible = true;
      // Each cursor re-checks its type every time the cursors are shown, not only when it is first
      // added.
      foreach ( Cursor cursor in m_cursors )
        cursor.checkType();
    } // end show()

    public static void hide()
    {
      Visible = false;
    }// end hide()

    public static void onWorldReset()
    {
      foreach ( Cursor cursor in m_cursors )
        cursor.reset();
    } // end onWorldReset()

    /// <summary>
    /// Only the first cursor with this index is removed, because getCursor stops at the first
    /// match.
    /// </summary>
    public static void removeCursor( PlayerIndex index )
    {
      Cursor cursor = CursorManager.getCursor( index );
      m_cursors.Remove( cursor );
    } // end removeCursor()

    public static void addCursor( Cursor cursor )
    {
      // There is no duplicate check, so a cursor added twice stays in the list twice and is
      // flashed and drawn twice.
      m_cursors.Add( cursor );
    } // end addCursor()

    public static void Draw( SpriteBatch spriteBatch )
    {
      if ( !Visible ) return;

      spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
      // All decals are submitted before any cursor, and Deferred mode draws in submission order,
      // so every cursor sprite ends up above every decal, including another player's.
      foreach ( Cursor cursor in m_cursors )
        cursor.DrawDecal( spriteBatch );
      foreach ( Cursor cursor in m_cursors )
        cursor.Draw( spriteBatch );
      spriteBatch.End();
    } // end Draw()
    #endregion


    #region Utility Methods
    public static void flashForDuration( Color color, float cyclesPerSecond, float seconds )
    {
      foreach ( Cursor cursor in m_cursors )
        cursor.flashForDuration( color, cyclesPerSecond, seconds );
    }// end flashForDuration()

    public static Cursor getCursor( PlayerIndex index )
    {
      foreach ( Cursor cursor in m_cursors )
      {
        if ( cursor.getPlayerIndex() == index )
          return cursor;
      }
      return null;
    } // end getCursor()

    /// <summary>
    /// Unlike the area tests below, this test ignores Visible and checks hidden cursors too.
    /// </summary>
    public static bool isAnyCursorOver( Vector2 location )
    {
      foreach ( Cursor cursor in m_cursors )
      {
        if ( cursor.isOver( location ) )
          return true;
      }
      return false;
    } // end isAnyCursorOver()
    public static bool isAnyCursorTouchingWorldArea( Rectangle area )
    {
      if ( !Visible )
        return false;

      foreach ( Cursor cursor in m_cursors )
      {
        if ( cursor.isTouchingWorldArea( area ) )
          return true;
      }
      return false;
    } // end isAnyCursorTouchingWorldArea()
    public static bool isAnyCursorTouchingScreenArea( Rectangle area )
    {
      // Returns early only when the cursors are hidden and the mouse is in use; with the mouse
      // off, hidden cursors can still touch screen areas.
      if (!Visible && ConfigOptions.UseMouse)
        return false;

      foreach (Cursor cursor in m_cursors)
      {
        if (cursor.isTouchingScreenArea(area))
          return true;
      }
      return false;
    } // end isAnyCursorTouchingScreenArea()

    public static void setLocations( Vector2 location )
    {
      foreach ( Cursor cursor in m_cursors )
        cursor.setLocation( location );
    } // end setLocations()
    #endregion

  } // end class
} // end namespace
