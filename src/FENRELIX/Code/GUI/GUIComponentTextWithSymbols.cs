/*
 * Lays out and draws a block of text in which markers such as {A} or {FR} are replaced by icon
 * textures. calculateLines is the one layout pass: it walks m_stringBuilder and wraps lines
 * against MaxWidth at whitespace, CJK break characters, symbols and the literal two-character
 * sequence backslash-n. It can either only count the lines or, when drawing, pass each finished
 * line's index range to drawLine. drawLine walks that range, draws plain runs through doDraw and
 * draws each marker as an icon from getSymbolData, moving the pen to the right as it goes. Draw
 * and countLines work out the start location the same way, and Draw can run the pass twice: once
 * to count lines for vertical centering, then again to draw.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Rendering;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.GUI
{
  /// <summary>
  /// Draws a textblock with the option of drawing symbols (at the given markers) instead of text
  /// </summary>
  public class GUIComponentTextWithSymbols : GUIComponentText
  {
    #region Constructors
    public GUIComponentTextWithSymbols( Vector2 location )
        : base( location )
    {
      // The default wrap width is the width of the title safe area, in native units.
      this.MaxWidth = GUIConstants.NATIVE_TITLE_SAFE_AREA.Width;
    } // end GUIComponentTextWithSymbols()
    #endregion



    #region Properties
    /// <summary>
    /// Native-resolution width; calculateLines multiplies it by the resolution scale before
    /// comparing it with the measured widths.
    /// </summary>
    public float MaxWidth { get; set; }
    #endregion



    #region Methods
    /// <summary>
    /// Compares characters exactly, one by one, and returns false when the marker would run past
    /// the end. For example, index 5, "{LT}" and a length of 8 give 9 &gt; 8, so the result is
    /// false.
    /// </summary>
    public static bool startsWith(int index, StringBuilder str, string delim)
    {
      if (index + delim.Length > str.Length)
        return false;

      for ( int i = index; i < index + delim.Length; i++ )
      {
        if (str[i] != delim[i - index])
          return false;
      }
      return true;
    }

    /// <summary>
    /// Draws the characters in [start, end) on one line. Plain characters collect in workingString
    /// until a marker or the end of the range is reached, and then they are flushed through doDraw
    /// at the current pen position.
    /// </summary>
    private void drawLine( SpriteBatch spriteBatch, int start, int end, Vector2 drawLocation )
    {
      using ( PooledStringBuilder pooledStringBuilder = PooledStringBuilder.create() )
      {
        StringBuilder workingString = pooledStringBuilder.Text;

        for ( int i = start; i < end; i++ )
        {
          bool found = false;
          for ( int j = 0; j < DELIMS.Length; j++ )
          {
            string key = DELIMS[j];
            found = startsWith( i, this.m_stringBuilder, key );
            if ( found )
            {
              // The text before the marker is drawn first, and the pen then moves past its scaled
              // width.
              doDraw( spriteBatch, workingString, drawLocation );

              float fontWidth = this.m_font.MeasureString( workingString ).X * GUIConstants.getResolutionScale();
              drawLocation.X += fontWidth;

              SymbolData symbolData = getSymbolData( key );
              // symbolData is a struct returned by value, so scaling it here changes only this
              // local copy.
              symbolData.Scale *= GUIConstants.getResolutionScale();

              fontWidth = (int)(symbolData.Texture.Width*symbolData.Scale);
              drawLocation.X += fontWidth*0.5f;
              DrawManager.Drawable drawable;
              DrawManager.getDrawable( out drawable );
              drawable.Texture = symbolData.Texture;
              drawable.Location = drawLocation;
              drawable.Scale = symbolData.Scale;
              drawable.Color = Functions.setOpacity( Color.White, FadeOpacity );
              drawable.Origin = Functions.getCenter( symbolData.Texture );

              DrawManager.Draw( spriteBatch, ref drawable );

              // With the mouse in use, a control marker whose binding supplied key text also gets
              // that text drawn in black, centered on the icon.
              if ( ConfigOptions.UseMouse && CONTROL_DELIMS.Contains( key ) && !string.IsNullOrEmpty( symbolData.Text ) )
              {
                string txt = symbolData.Text;
                Vector2 textSize = m_font.MeasureString( txt );

                DrawManager.StringDrawable stringDrawable = DrawManager.getStringDrawable();
                stringDrawable.Text = new StringBuilder(txt);
                stringDrawable.Location = drawLocation;
                stringDrawable.Font = m_font;
                stringDrawable.Color = Functions.setOpacity( Color.Black, FadeOpacity );
                stringDrawable.Origin = textSize / 2;
                stringDrawable.Scale = symbolData.Scale;

                stringDrawable.Outline = DrawOutline;
                stringDrawable.OutlineThickness = OutlineThickness;
                stringDrawable.OutlineColor = Functions.setOpacity( OutlineColor, FadeOpacity );

                // Keeps the label within 70% of the icon's texture width. For example, a 100-pixel
                // texture and 90-pixel text give a limit of 70, so the scale is multiplied by
                // 70/90, about 0.78.
                const float maxTextWidthPerc = 0.7f;
                float textureWidthMax = symbolData.Texture.Width * maxTextWidthPerc;
                if ( textSize.X > textureWidthMax )
                  stringDrawable.Scale *= textureWidthMax / textSize.X;

                DrawManager.DrawString( spriteBatch, stringDrawable );
              }

              drawLocation.X += fontWidth*0.5f;
              workingString.Length = 0;
              // Together with the loop's own i++, this moves past the whole marker so its
              // characters are not added as text.
              i += key.Length - 1;
              break;
            }

          }
          if ( !found )
            workingString.Append( m_stringBuilder[i] );

        } // end for( i )


        // Flushes the text left after the last marker in the range.
        if ( workingString.Length != 0 )
        {
          doDraw( spriteBatch, workingString, drawLocation );
        }
      }
    } // end drawLine()



    public float getLineSpacing()
    {
      // Uses the font's line spacing or 67.200005, whichever is larger, times Scale. For example,
      // a LineSpacing of 40 at Scale 0.5 gives 67.200005 × 0.5 ≈ 33.6.
      return Math.Max( m_font.LineSpacing, 67.200005f ) * Scale;
    }



    /// <summary>
    /// Returns the line count, which starts at 1, so empty text counts as one line. workingString
    /// holds the word still pending, totalWidth holds the width already placed on the current line,
    /// and lastStoppingIndex marks where the current line starts. The lines are drawn only when
    /// draw is true.
    /// </summary>
    private int calculateLines( SpriteBatch spriteBatch, Vector2 drawLocation, Justification justification, bool draw )
    {
      using ( PooledStringBuilder workingStringBuilderRef = PooledStringBuilder.create() )
      {
        StringBuilder workingString = workingStringBuilderRef.Text;
        int lastPrintingIndex = 0;
        int lastStoppingIndex = 0;
        float totalWidth = 0;
        int totalLines = 1;
        float maxWidth = MaxWidth * GUIConstants.getResolutionScale();
        float lineSpacing = getLineSpacing();

        while ( lastPrintingIndex < m_stringBuilder.Length )
        {
          bool found = false;
          foreach ( string symbolGrp in DELIMS )
          {
            found = startsWith( lastPrintingIndex, this.m_stringBuilder, symbolGrp );
            if ( found )
            {
              // The pending word is placed on the line before the icon's width is tested, so a
              // symbol can wrap onto a new line on its own, while the word before it stays on the
              // previous line.
              totalWidth += m_font.MeasureString( workingString ).X * GUIConstants.getResolutionScale();

              float iconMaxSize;
              {
                SymbolData symbolData = getSymbolData( symbolGrp );
                symbolData.Scale *= GUIConstants.getResolutionScale();

                iconMaxSize = (int)(symbolData.Texture.Width * symbolData.Scale);
              }

              if ( totalWidth + iconMaxSize > maxWidth )
              {
                Vector2 drawAdjustedlocation = drawLocation;
                // Centering moves the line left by half its measured width, and drawLocation is
                // treated as the center.
                if ( justification == Justification.CENTER )
                  drawAdjustedlocation.X -= totalWidth / 2;

                if ( draw )
                  drawLine( spriteBatch, lastStoppingIndex, lastPrintingIndex, drawAdjustedlocation );

                totalLines++;
                lastStoppingIndex = lastPrintingIndex;
                totalWidth = 0;
                drawLocation.Y += lineSpacing;
              }
              totalWidth += iconMaxSize;

              workingString.Length = 0;
              lastPrintingIndex += symbolGrp.Length;
              break;
            }
          }
          if ( !found )
          {
            char ch = m_stringBuilder[lastPrintingIndex];

            // handle "\n"
            if ( ch == '\\' && lastPrintingIndex + 1 < m_stringBuilder.Length && m_stringBuilder[lastPrintingIndex + 1] == 'n')
            {
              Vector2 drawAdjustedlocation = drawLocation;
              if ( justification == Justification.CENTER )
              {
                // center by the current line width
                totalWidth += m_font.MeasureString(workingString).X * GUIConstants.getResolutionScale();

                drawAdjustedlocation.X -= totalWidth / 2;
              }

              int endPos = lastPrintingIndex;
              if ( draw )
                drawLine( spriteBatch, lastStoppingIndex, endPos, drawAdjustedlocation );

              totalLines++;
              // The two characters are skipped, so neither the line just ended nor the next one
              // draws the backslash or the n.
              lastStoppingIndex = endPos + 2;  // skip the "\n" two chars
              totalWidth = 0;
              drawLocation.Y += lineSpacing;
              workingString.Length = 0;
              lastPrintingIndex += 2;  // skip the "\n" two chars
            }
            else
            {
              bool isWhiteSpaceChar = char.IsWhiteSpace(ch);
              bool isCJKSpecial = false;
              if (Localization.IsCJKSpecial(ch))  // dont break up multi parts of the special char into multi letters.
              {
                // Appends the character and moves past the following ones while they are listed in
                // Localization.CN_DELIMS_START, so the group is measured together. The character
                // is then used as a break point, like whitespace.
                for (;lastPrintingIndex + 1 < m_stringBuilder.Length && Localization.CN_DELIMS_START.IndexOf(m_stringBuilder[lastPrintingIndex + 1]) >= 0; lastPrintingIndex++)
                  workingString.Append(m_stringBuilder[lastPrintingIndex]);
                
                isCJKSpecial = true;
              }

              if (isWhiteSpaceChar || isCJKSpecial)
              {
                // Each word is measured when the next break character arrives. The pending word
                // starts with the break character that came before it, so its leading space is
                // measured too.
                float whiteSpaceLength = m_font.MeasureString( workingString ).X * GUIConstants.getResolutionScale();
                if ( totalWidth + whiteSpaceLength > maxWidth )
                {
                  Vector2 drawAdjustedlocation = drawLocation;
                  if ( justification == Justification.CENTER )
                    drawAdjustedlocation.X -= totalWidth / 2;

                  // The line ends just before the pending word, including that word's leading
                  // space, so the word starts the next line.
                  int endPos = lastPrintingIndex - workingString.Length;
                  if ( draw )
                    drawLine( spriteBatch, lastStoppingIndex, endPos, drawAdjustedlocation );

                  totalLines++;
                  lastStoppingIndex = endPos;
                  totalWidth = 0;
                  drawLocation.Y += lineSpacing;
                }
                totalWidth += whiteSpaceLength;

                // The break character that triggered this step is appended next and becomes the
                // start of the new pending word.
                workingString.Length = 0;
              }
              workingString.Append( m_stringBuilder[lastPrintingIndex] );
              lastPrintingIndex++;
            }
          }

        }

        if ( lastStoppingIndex < m_stringBuilder.Length )
        {
          // Have to check here so we don't print an empty line
          float limboWidth = m_font.MeasureString( workingString ).X * GUIConstants.getResolutionScale();
          if ( totalWidth + limboWidth > maxWidth )
          {
            Vector2 drawAdjustedlocation = drawLocation;
            if ( justification == Justification.CENTER )
              drawAdjustedlocation.X -= totalWidth / 2;

            int endPos = lastPrintingIndex - workingString.Length;
            if ( draw )
              drawLine( spriteBatch, lastStoppingIndex, endPos, drawAdjustedlocation );

            totalLines++;
            lastStoppingIndex = endPos;
            totalWidth = 0;
            drawLocation.Y += lineSpacing;
          }
          // From here totalWidth holds the full last line, and that is what the centering below
          // uses.
          totalWidth += limboWidth;
          workingString.Length = 0;

          {
            Vector2 drawAdjustedlocation = drawLocation;
            if ( justification == Justification.CENTER )
              drawAdjustedlocation.X -= totalWidth / 2;

            if ( draw )
              drawLine( spriteBatch, lastStoppingIndex, m_stringBuilder.Length, drawAdjustedlocation );
          }
        }

        return totalLines;
      } // end using()
    } // end calculateLines()

    public int countLines()
    {
      // Computes the start location the same way Draw does, but passes draw as false, so
      // calculateLines never calls drawLine, and the null SpriteBatch is never used.
      Vector2 drawLocation = Vector2.Add( m_location, Vector2.Multiply( Offset, GUIConstants.getResolutionScale() ) );
      if ( UseWorldLocation )
        drawLocation = Functions.convertWorldToScreenLocation( ref drawLocation );

      return calculateLines( null, drawLocation, m_justification, false );
    }

    private void drawAllLines( SpriteBatch spriteBatch, Vector2 drawLocation, Justification justification )
    {
      calculateLines( spriteBatch, drawLocation, justification, true );
    }


    public override void Draw( SpriteBatch spriteBatch )
    {
      if ( !shouldDraw() )
        return;

      Vector2 drawLocation = Vector2.Add(m_location, Vector2.Multiply(Offset, GUIConstants.getResolutionScale()));
      if (UseWorldLocation)
        drawLocation = Functions.convertWorldToScreenLocation(ref drawLocation);

      // While the lines are drawn, m_justification reads LEFT. origJust is passed on so
      // calculateLines can center each line itself, and the value is restored afterwards.
      Justification origJust = m_justification;
      if (m_justification == Justification.CENTER)
        m_justification = Justification.LEFT;

      if (m_verticalJustification == VerticalJustification.CENTER)
      {
        int lines = calculateLines(spriteBatch, drawLocation, origJust, false);
        // Moves the block up by half the extra lines. For example, 3 lines at a spacing of 33.6
        // move it up 33.6, which puts the middle line at the original Y.
        drawLocation.Y -= getLineSpacing() * ((lines - 1) / 2f);
      }

      drawAllLines( spriteBatch, drawLocation, origJust );
      m_justification = origJust;
    } // end Draw()
    #endregion


    // these items must be the right length for other code to work: EG function 'startsWith()' and Localization::IsCJKSpecial();
    // this must be uppercase only
    public static readonly string[] DELIMS = 
    {
      "{A}", "{B}", "{X}", "{Y}", "{LT}", "{RT}", "{LB}", "{RB}", "{BK}", "{ST}", "{LS}", "{RS}",
      "{FR}", "{BT}", "{HT}", "{CR}", "{HC}", "{SD}",
      "{UP}", "{DN}", "{LE}", "{RI}", "{S}", "{M}"
    };
    /// <summary>
    /// These are the markers tied to remappable input bindings; only these get a key label drawn
    /// over them when the mouse is in use.
    /// </summary>
    public static readonly string[] CONTROL_DELIMS = new string[] { "{A}", "{B}", "{X}", "{Y}", "{LT}", "{RT}", "{LB}", "{RB}", "{BK}", "{ST}", "{LS}", "{RS}", "{UP}", "{DN}", "{LE}", "{RI}" };
    /// <summary>
    /// Text is set only when the binding's texture is the blank key, and it holds the key name to
    /// print on that key.
    /// </summary>
    public struct SymbolData
    {
      public TextureHandle Texture;
      public float Scale;
      public string Text;
    }

    /// <summary>
    /// The first chain maps control markers to a RemappableButton, except {LS}, which gets a fixed
    /// thumbstick texture. A button supplies its own texture path and scale. The second chain
    /// covers item icons with fixed scales. Any other marker returns a default SymbolData.
    /// </summary>
    public static SymbolData getSymbolData( string marker )
    {
      SymbolData symbolData = new SymbolData();

      Input.Controls.RemappableButton remappableButton = null;

      if ( marker.Equals( "{A}" ) )
        remappableButton = Input.Controls.Dodge;
      else if ( marker.Equals( "{B}" ) )
        remappableButton = Input.Controls.SecondaryAttack;
      else if ( marker.Equals( "{X}" ) )
        remappableButton = Input.Controls.PrimaryAttack;
      else if ( marker.Equals( "{Y}" ) )
        remappableButton = Input.Controls.Heal;
      else if ( marker.Equals( "{LT}" ) )
        remappableButton = Input.Controls.Shield;
      else if ( marker.Equals( "{RT}" ) )
        remappableButton = Input.Controls.SpecialAttack;
      else if ( marker.Equals( "{LB}" ) )
        remappableButton = Input.Controls.CycleLeft;
      else if ( marker.Equals( "{RB}" ) )
        remappableButton = Input.Controls.CycleRight;
      else if ( marker.Equals( "{BK}" ) )
        remappableButton = Input.Controls.Inventory;
      else if ( marker.Equals( "{LS}" ) )
      {
        symbolData.Texture = AssetManager.getTexture( "GUI\\XboxController\\xboxControllerLeftThumbstick" );
        symbolData.Scale = 0.4f;
      }
      else if ( marker.Equals( "{RS}" ) )
        remappableButton = Input.Controls.Reload;
      else if ( marker.Equals( "{ST}" ) )
        remappableButton = Input.Controls.Pause;
      else if ( marker.Equals( "{UP}" ) )
        remappableButton = Input.Controls.Up;
      else if ( marker.Equals( "{DN}" ) )
        remappableButton = Input.Controls.Down;
      else if ( marker.Equals( "{LE}" ) )
        remappableButton = Input.Controls.Left;
      else if ( marker.Equals( "{RI}" ) )
        remappableButton = Input.Controls.Right;
      else if ( marker.Equals( "{S}" ) )
        remappableButton = Input.Controls.Select;
      else if ( marker.Equals( "{M}" ) )
        remappableButton = Input.Controls.Move;

      if ( remappableButton != null )
      {
        string textureStr = remappableButton.getTexturePath( out symbolData.Scale );
        symbolData.Texture = AssetManager.getHotTexture( textureStr );
        // An exact string comparison: only the blank-key path gets a key string to print over the
        // icon.
        if (textureStr == "GUI\\BlankKey")
        {
          symbolData.Text = remappableButton.getKeyString();
        }
      }

      if ( marker.Equals( "{FR}" ) )
      {
        symbolData.Texture = AssetManager.getTexture( "GUI\\Icons\\Icon_Fragment" );
        symbolData.Scale = 1.5f;
      }
      else if ( marker.Equals( "{BT}" ) )
      {
        symbolData.Texture = AssetManager.getTexture( "GUI\\Icons\\Icon_FlaskRed" );
        symbolData.Scale = 0.8f;
      }
      else if ( marker.Equals( "{HT}" ) )
      {
        symbolData.Texture = AssetManager.getTexture( "GUI\\Icons\\Icon_Flask" );
        symbolData.Scale = 0.8f;
      }
      else if (marker.Equals("{CR}"))
      {
        symbolData.Texture = AssetManager.getTexture("GUI\\Icons\\Icon_MonumentPiece01");
        symbolData.Scale = 0.7f;
      }
      else if (marker.Equals("{SD}"))
      {
        symbolData.Texture = AssetManager.getTexture("GUI\\Icons\\Icon_MonumentPiece02");
        symbolData.Scale = 0.7f;
      }
      else if (marker.Equals("{HC}"))
      {
        symbolData.Texture = AssetManager.getTexture("Decals\\Power_Circle_Green\\Power_Circle_Green_04");
        symbolData.Scale = 0.7f;
      }

      return symbolData;
    }

    /// <summary>
    /// For control markers when the mouse is in use, returns the blank key texture at scale 0.75
    /// with needsText set; for everything else, returns TextureHandle.NULL at scale 1.
    /// </summary>
    public static TextureHandle getTexture( string marker, out float scale, out bool needsText )
    {
      if ( ConfigOptions.UseMouse && CONTROL_DELIMS.Contains(marker) )
      {
        scale = 0.75f;
        needsText = true;
        return AssetManager.getTexture("GUI\\BlankKey");
      }
      else
      {
        needsText = false;
        scale = 1;
        return TextureHandle.NULL;
      }
    }
  } // end class
} // end namespace
