/*
 * Keeps raw text in a StringBuilder, wraps it into coloured lines, and auto-scrolls and draws
 * those lines inside a clipped box. Every method that changes text, font or justification only
 * sets m_dirtyLines, and getLines rebuilds m_lines on the next Update. Draw, getMaxScrollOffset
 * and clear read m_lines directly, so after a text change they see the previous wrap until Update
 * has run. Update moves m_scrollOffset toward m_endScrollOffset one page at a time, and
 * initScrollState returns both offsets and the rest timer to zero.
 */
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Combat;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Rendering;

namespace FENRELIX.Code.GUI
{
  public sealed class GUIComponentTextBox : GUIComponentBox, IComponentText
  {
    public GUIComponentTextBox() : this(Vector2.Zero)
    {
    }
    
    /// <summary>
    /// Lines start clean and scrolling is reset, so nothing is wrapped until text arrives and
    /// Update runs getLines.
    /// </summary>
    public GUIComponentTextBox(Vector2 location) : base(location)
    {
      m_font = AssetManager.getFont(Fonts.SMALL_LETTERS);
      m_stringBuilder = new StringBuilder(128);
      
      initScrollState();
      
      DrawOutline = true;
      OutlineColor = Color.Black;
      ScrollSpeed = DEFAULT_SCROLL_SPEED;
      WaitTime = DEFAULT_WAIT_TIME;
      Loop = true;
      m_lines = new List<Line>();
      m_dirtyLines = false;
      OutlineThickness = 1;
    }
    
    /// <summary>
    /// An offset of zero puts the first line at the top margin. Zeroing m_elapsed makes the box
    /// wait the full WaitTime again before its first page turn.
    /// </summary>
    private void initScrollState()
    {
      m_endScrollOffset = 0f;
      m_scrollOffset = 0f;
      m_elapsed = TimeSpan.Zero;
    }
    
    /// <summary>
    /// clearLines disposes the pooled builders held by the old lines before the list is emptied.
    /// </summary>
    public override void clear()
    {
      base.clear();
      m_title = null;
      m_stringBuilder.Length = 0;
      clearLines();
      initScrollState();
    }
    
    public void setStatSource(Weapon statSource)
    {
      m_weaponStatSource = statSource;
    }
    
    /// <summary>
    /// getUpgradeStat reads this source when it expands the stat tokens. While it is null, every
    /// such token becomes BAD_STAT_REFERENCE.
    /// </summary>
    public void setStatSource(UpgradeData statSource)
    {
      m_upgradeStatSource = statSource;
    }

    public void setFont(string fontName)
    {
      m_font = AssetManager.getFont(fontName);
      m_dirtyLines = true;
    }

    public void setText(string text)
    {
      m_stringBuilder.Length = 0;
      m_stringBuilder.Append(text);
      initScrollState();
      m_dirtyLines = true;
    }
    
    /// <summary>
    /// Scroll state is left as it is, so appended text keeps scrolling from the current position,
    /// unlike setText.
    /// </summary>
    public void addText(string text)
    {
      m_stringBuilder.Append(text);
      m_dirtyLines = true;
    }

    public void setTextColor(Color color)
    {
      m_textColor = color;
    }

    public void setOutlineColor(Color color)
    {
      OutlineColor = color;
    }

    public void setTextJustification(Justification justification)
    {
      m_textJustification = justification;
      m_dirtyLines = true;
    }

    public float getLineSpacing()
    {
      return m_font.LineSpacing * Scale;
    }

    /// <summary>
    /// clear also removes the title and the wrapped lines, so the number replaces everything.
    /// </summary>
    public void setNumber(int number)
    {
      clear();
      m_stringBuilder.Concat(number);
      initScrollState();
      m_dirtyLines = true;
    }

    /// <summary>
    /// Inserts a comma every three digits counting from the right, e.g. 1234567: length 7 puts the
    /// first comma at index 4, giving "1234,567". The next comma goes at index 1, giving
    /// "1,234,567", and the loop stops once the remaining length is 1.
    /// </summary>
    public void addNumber(int number)
    {
      string commaSeperatedNumber = number.ToString();
      int totalLength = commaSeperatedNumber.Length;
      int insertIndex = totalLength - 3;
      while (totalLength > 3)
      {
        commaSeperatedNumber = commaSeperatedNumber.Insert(insertIndex, ",");
        totalLength-=3;
        insertIndex-=3;
      }
      m_stringBuilder.Append(commaSeperatedNumber);
      m_dirtyLines = true;
    }

    public string getText()
    {
      return m_stringBuilder.ToString();
    }

    public void centerVertically()
    {

    }
    
    /// <summary>
    /// Scrolling happens only when the wrapped lines exceed linesFit. After resting for WaitTime,
    /// the target moves up by one page, or by fewer lines if fewer remain, and the offset then
    /// glides toward it at ScrollSpeed pixels per second.
    /// </summary>
    public override void Update(float elapsedSec)
    {
      base.Update(elapsedSec);
      
      var lines = getLines();
      var lineSpacing = getLineSpacing();
      int linesFit = (int)((getHeight()-TopMargin)/lineSpacing);
      if (lines.Count <= linesFit)
      {
        return;
      }
      
      if (ScrollSpeed > 0)
      {
        if (m_elapsed > WaitTime)
        {
          // Counts lines already paged off from the target offset. Example: height 100, TopMargin
          // 8, spacing 20 gives linesFit 4. With 10 lines, the first page sets the target to -80
          // and the next gives |-88|/20 = 4 scrolled, so 2 left and the target becomes -120. After
          // that 6 + 4 covers all 10 lines.
          int scrolledOffLines = (int)(Math.Abs(m_endScrollOffset-TopMargin)/lineSpacing);
          int linesLeft = lines.Count-(scrolledOffLines+linesFit);
          if (linesLeft <= 0)
          {
            // Loop restarts only once the glide has reached the target, so the last page stays on
            // screen for a full WaitTime. Without Loop the box stays on the last page.
            if (Loop && m_endScrollOffset-m_scrollOffset == 0f)
            {
              initScrollState();
            }
          }
          else
          {
            m_endScrollOffset -= Math.Min(linesFit, linesLeft)*lineSpacing;
            // The rest timer restarts here and only advances while the offset is at rest.
            m_elapsed = TimeSpan.Zero;
          }
        }
        
        float remainingScroll = m_endScrollOffset - m_scrollOffset;
        if (remainingScroll == 0)
        {
          m_elapsed += TimeSpan.FromSeconds(elapsedSec);
          return;
        }
        // Both values are negative, so Math.Max picks the smaller step, and the last frame moves
        // exactly the remaining distance instead of overshooting.
        float scrollAmount = Math.Max(-ScrollSpeed*elapsedSec, remainingScroll);
        m_scrollOffset += scrollAmount;      
      }
    }
    
    public float getScrollOffset()
    {
      return m_scrollOffset;
    }
    
    /// <summary>
    /// Example: 10 lines at spacing 20 are 200 pixels tall. In a box 100 high they can scroll by
    /// 100, and text shorter than the box gives 0.
    /// </summary>
    public float getMaxScrollOffset()
    {
      float lineSpacing = getLineSpacing();
      float totalTextHeight = this.m_lines.Count*lineSpacing;
      return Math.Max(totalTextHeight - getHeight(), 0);
    }
    
    /// <summary>
    /// The offset is zero or negative. Adding moves the text back toward its first line, and the
    /// clamp keeps it within [-max, 0].
    /// </summary>
    public void scrollUp(float amount)
    {
      this.m_scrollOffset += amount;
      m_scrollOffset = MathHelper.Clamp(m_scrollOffset, -getMaxScrollOffset(), 0);
    }
    
    public void scrollDown(float amount)
    {
      this.m_scrollOffset -= amount;
      m_scrollOffset = MathHelper.Clamp(m_scrollOffset, -getMaxScrollOffset(), 0);
    }
    
    /// <summary>
    /// Line is a struct, so any copy shares the same pooled builder, and each builder is disposed
    /// exactly once here.
    /// </summary>
    private void clearLines()
    {
      foreach (Line line in m_lines)
      {
        line.Text.Dispose();
      }
      m_lines.Clear();
    }
    
    /// <summary>
    /// Colour belongs to the whole line, so a colour change affects text added to the line earlier.
    /// </summary>
    public struct Line
    {
      public PooledStringBuilder Text {get;set;}
      public Color Color {get;set;}
    }
    
    /// <summary>
    /// Reads one token from m_stringBuilder starting at start, puts it into word, and moves start
    /// past it. It returns false once the text is used up.
    /// </summary>
    private bool getNextWord(PooledStringBuilder word, ref int start, ref int end)
    {
      if (start >= m_stringBuilder.Length)
      {
        return false;
      }
      char startChar = m_stringBuilder[start];
      // A CJK special character is a token on its own, together with any directly following
      // CN_DELIMS_START characters.
      if (Localization.IsCJKSpecial(startChar))
      {
        end = start+1;
        while (end < m_stringBuilder.Length && Localization.CN_DELIMS_START.IndexOf(m_stringBuilder[end]) >= 0)
        {
          end ++;
        }
      }
      else
      {
        end = m_stringBuilder.IndexOf(' ', start);
        if (end < 0)
        {
          end = m_stringBuilder.Length;
        }
        // Other tokens end at the next space, but are cut just after the first CJK special
        // character other than ')'.
        for (int i=start;i<end;++i)
        {
          var c = m_stringBuilder[i];
          if (Localization.IsCJKSpecial(c) && (c!=')'))
          {
            end = i + 1;
            break;
          }
        }
        if (end < 0)
        {
          end = m_stringBuilder.Length;
        }
      }
      word.Text.Length = 0;
      word.Text.Append(m_stringBuilder, start, end-start);
      if (Localization.IsCJKSpecial(startChar))
      {
        start = end;
      }
      else
      {
        // A token that ended at a space skips that space. A token cut at a CJK character resumes
        // right there. Example: "ab cd" yields "ab" and then start is 3.
        start = (end < m_stringBuilder.Length && m_stringBuilder[end] != ' ') ? end : end + 1;
      }
      
      return true;
    }
    
    /// <summary>
    /// Rebuilds the wrapped lines only when they are dirty. Each token is either a control word or
    /// text to measure and append, and the usable width leaves LeftMargin on both sides plus 2
    /// pixels.
    /// </summary>
    private List<Line> getLines()
    {
      if (!m_dirtyLines)
      {
        return m_lines;
      }
      m_dirtyLines = false;
    
      clearLines();
      if (m_stringBuilder.Length == 0)
      {
        return m_lines;
      }

      float lineWidth = m_width - 2 - LeftMargin*2;
      float lineLength = 0;
      int start = 0;
      int end = 0;
      Line line = new Line();
      line.Color = m_textColor;
      line.Text = PooledStringBuilder.create();
      
      using (var word = PooledStringBuilder.create())
      {
        while (getNextWord(word, ref start, ref end))
        {
          // The word after \Color names a colour for the current line. The control words
          // themselves are never appended.
          if (word.Text.EqualsString("\\Color"))
          {
            if (getNextWord(word, ref start, ref end))
            {
              string colorName = word.Text.ToString();
              line.Color = GameDataManager.getColor(colorName);
            }
            continue;
          }
          else if (word.Text.EqualsString("\\UpgradeStatInteger"))
          {
            if (!getNextWord(word, ref start, ref end))
            {
              continue;
            }
            string upgradeStat = getUpgradeStat(word.Text.ToString(), false, true);
            word.Text.Length = 0;
            word.Text.Append(upgradeStat);
          }
          else if (word.Text.EqualsString("\\UpgradeStatPercent"))
          {
            if (!getNextWord(word, ref start, ref end))
            {
              continue;
            }
            string upgradeStat = getUpgradeStat(word.Text.ToString(), true, true);
            word.Text.Length = 0;
            word.Text.Append(upgradeStat);
          }
          else if (word.Text.EqualsString("\\UpgradeStatIntegerNegative"))
          {
            if (!getNextWord(word, ref start, ref end))
            {
              continue;
            }
            string upgradeStat = getUpgradeStat(word.Text.ToString(), false, false);
            word.Text.Length = 0;
            word.Text.Append(upgradeStat);
          }
          else if (word.Text.EqualsString("\\UpgradeStatPercentNegative"))
          {
            if (!getNextWord(word, ref start, ref end))
            {
              continue;
            }
            string upgradeStat = getUpgradeStat(word.Text.ToString(), true, false);
            word.Text.Length = 0;
            word.Text.Append(upgradeStat);
          }
          else if (word.Text.EqualsString("\\n"))
          {
            m_lines.Add(line);
            line = new Line();
            line.Color = m_textColor;
            line.Text = PooledStringBuilder.create();
            lineLength = 0;
            continue;
          }
          // Every word carries a trailing space, except non-empty words when the language is zh,
          // where words are joined without spaces.
          if (Localization.Lang != "zh" || word.Text.Length == 0)
          {
            word.Text.Append(' ');
          }
          float wordWidth = (m_font.MeasureString(word.Text).X + m_font.Spacing)*Scale;
          lineLength += wordWidth;
          // When the word overflows, the current line is closed and the word starts the next line.
          // lineLength then restarts at that word's width.
          if (lineLength > lineWidth)
          {
            m_lines.Add(line);
            var lastColor = line.Color;
            line = new Line();
            line.Color = lastColor;
            line.Text = PooledStringBuilder.create();
            lineLength = wordWidth;
          }
          line.Text.Text.Append(word.Text, 0, word.Text.Length);
        }
      }
      
      // The open line is always added, so any non-empty text yields at least one line.
      m_lines.Add(line);
      return m_lines;
    }

    /// <summary>
    /// Looks up statName among the change types of the first rank only. The sign comes from
    /// positive, not from the stored value.
    /// </summary>
    private string getUpgradeStat(string statName, bool asPercent, bool positive)
    {
      if (m_upgradeStatSource == null)
      {
        return "BAD_STAT_REFERENCE";
      }
      foreach (UpgradeData.Rank.Change change in m_upgradeStatSource.m_ranks[0].m_changes)
      {
        string value;
        if (positive)
        {
          value="+";
        }
        else
        {
          value="-";
        }
        if (change.m_type.ToString() == statName)
        {
          if (asPercent)
          {
            float percent = float.Parse(change.m_newValue, CultureInfo.InvariantCulture);
            percent = Math.Abs(percent);
            // Multipliers above 1 count as their gain, e.g. MULTIPLY "1.25" becomes 0.25, which
            // gives "+25%". A non-multiply "0.1" gives "+10%" instead.
            if (percent > 1f && change.m_valueChangeType == UpgradeData.Rank.Change.ValueChangeType.MULTIPLY )
            {
              percent -= 1f;
            }
            int number = (int)Math.Round(percent * 100);

            value+=number;
            value+="%";
            return value;
          }
          else
          {

            // Integer stats are printed as stored after the sign, e.g. "5" with positive false
            // gives "-5".
            int number = int.Parse(change.m_newValue, CultureInfo.InvariantCulture);
            value+=number;
            return value;
          }
        }
      }
      return "BAD_STAT_REFERENCE";
    }

    private Color m_textColor = Color.White;
    
    /// <summary>
    /// Draws the background, then restarts the SpriteBatch with a scissor rectangle around the text
    /// area. It draws the title and the lines shifted by the scroll offset, then restores the
    /// previous scissor rectangle. The caller's batch must already be begun, and it is left begun
    /// as Deferred with NonPremultiplied blending.
    /// </summary>
    public override void Draw(SpriteBatch spriteBatch)
    {
      if (!m_isVisible)
      {
        return;
      }
      var oldClipRectangle = spriteBatch.GraphicsDevice.ScissorRectangle;
      float lineSpacing = getLineSpacing();
      var drawArea = this.getArea();
      var viewport = spriteBatch.GraphicsDevice.Viewport;      
      if (BackgroundTexture != null)
      {
        Rectangle drawAreaWithMargin = drawArea;
        // Inflate grows each side, and the extra shift moves the background further up and left so
        // it extends beyond the margins.
        drawAreaWithMargin.Inflate(LeftMargin*4, TopMargin*2);
        drawAreaWithMargin.X -= LeftMargin*2;
        drawAreaWithMargin.Y -= TopMargin*2;
        // A single line gets a background one line spacing shorter.
        if (m_lines.Count < 2)
        {
          drawAreaWithMargin.Height = (int)(drawAreaWithMargin.Height - lineSpacing);
        }
        TextureHandle texture = AssetManager.getTexture(this.BackgroundTexture);
        if (!texture.IsNull && !texture.Texture.IsDisposed)
        {
          spriteBatch.Draw(texture, drawAreaWithMargin, new Color(Color.White, FadeOpacity*0.75f));
        }
      }
      drawArea.Y+=TopMargin;
      drawArea.X+=LeftMargin;
      
      // The scissor rectangle is in screen space, so the viewport origin is added to the component
      // area.
      var gameClip = new Rectangle(
        drawArea.X+viewport.X,
        drawArea.Y+viewport.Y,
        drawArea.Width,
        drawArea.Height);
      spriteBatch.End();
      spriteBatch.GraphicsDevice.ScissorRectangle = gameClip;
      spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, RenderingStates.ScissorTest);
      // A negative scroll offset moves every line upward, and the scissor hides what leaves the
      // area.
      Vector2 drawLocation = new Vector2(drawArea.X, drawArea.Y+m_scrollOffset);
      
      if (DrawBorder)
      {
        base.Draw(spriteBatch);
      }
      
      if (m_title != null)
      {
        Color titleColor = Color.Yellow;
        titleColor = Functions.setOpacity(titleColor, titleColor.A/255f*FadeOpacity);
        spriteBatch.DrawString(m_font, m_title, drawLocation, titleColor);
        
        // The title takes the first line slot, pushing the wrapped lines down by one spacing.
        drawLocation.Y+=lineSpacing;
      }
      
      var stringDrawable = DrawManager.getStringDrawable();
      stringDrawable.Font = m_font;
      stringDrawable.Outline = this.DrawOutline;
      stringDrawable.OutlineColor = Functions.setOpacity(OutlineColor, FadeOpacity);
      stringDrawable.Color = Functions.setOpacity(m_textColor, FadeOpacity);
      stringDrawable.Scale = Scale;
      
      foreach (Line line in m_lines)
      {
        var lineDrawLocation = drawLocation;
        if (Localization.IsCJK)
        {
          // CJK lines are raised by 30% of the line spacing.
          lineDrawLocation.Y -= lineSpacing * 0.3f;
        }
        float newOpacity = FadeOpacity;
        
        Vector2 lengths = m_font.MeasureString(line.Text.Text);
        // Left justification keeps the margin position. Right and centre are clamped so a line
        // wider than the area still starts at the left margin.
        switch (m_textJustification)
        {
          case Justification.RIGHT:
            lineDrawLocation.X = drawArea.Right - lengths.X*Scale;
            lineDrawLocation.X = MathHelper.Max(lineDrawLocation.X, drawLocation.X);
          break;
          case Justification.CENTER:
            lineDrawLocation.X = drawArea.Center.X - lengths.X*0.5f*Scale;
            lineDrawLocation.X = MathHelper.Max(lineDrawLocation.X, drawLocation.X);
          break;
        }
        // Lines fully outside the area are skipped, but the position still advances so later lines
        // stay in place.
        if (lineDrawLocation.Y+lengths.Y < drawArea.Top)
        {
          drawLocation.Y+=lineSpacing;
          continue;
        }
        if (lineDrawLocation.Y > drawArea.Bottom)
        {
          drawLocation.Y+=lineSpacing;
          continue;
        }
        // Lines crossing an edge fade by the fraction outside it, e.g. a 20-pixel line starting 5
        // pixels above the top is drawn at 0.75 of FadeOpacity.
        if (lineDrawLocation.Y < drawArea.Top && lineDrawLocation.Y+lengths.Y > drawArea.Top)
        {
          newOpacity = newOpacity * (1 - (drawArea.Top - lineDrawLocation.Y)/lengths.Y);
        }
        else if (lineDrawLocation.Y < drawArea.Bottom && lineDrawLocation.Y+lengths.Y > drawArea.Bottom)
        {
          newOpacity = newOpacity * ((drawArea.Bottom - lineDrawLocation.Y)/lengths.Y);
        }

        stringDrawable.Location = lineDrawLocation;
        stringDrawable.Text = line.Text.Text;
        stringDrawable.Color = Functions.setOpacity(line.Color, newOpacity);
        drawLine(spriteBatch, stringDrawable, m_font, 0, line.Text.Text.Length, lineDrawLocation);
        
        drawLocation.Y+=lineSpacing;
      }
      
      spriteBatch.End();
      spriteBatch.GraphicsDevice.ScissorRectangle = oldClipRectangle;
      spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
    }
    
    /// <summary>
    /// Walks characters from start to end of stringDrawable.Text and collects plain text into
    /// section. At each symbol delimiter it draws the collected text, then draws the symbol's
    /// texture centred in a gap as wide as the texture at its reduced scale.
    /// </summary>
    private static void drawLine(SpriteBatch spriteBatch, DrawManager.StringDrawable stringDrawable, SpriteFont font, int start, int end, Vector2 drawLocation)
    {
      using (var line = PooledStringBuilder.create())
      {
        var section = line.Text;
        // stringDrawable.Text is reassigned to section below, so the original line is kept here
        // for scanning and measuring.
        var lineCpy = stringDrawable.Text;
        int i = start;
        while (i < end)
        {
          bool curSymbol = false;
          foreach (string symbol in GUIComponentTextWithSymbols.DELIMS)
          {
            curSymbol = GUIComponentTextWithSymbols.startsWith(i, lineCpy, symbol);
            if (curSymbol)
            {
              stringDrawable.Text = section;
              stringDrawable.Location = drawLocation;
              DrawManager.DrawString(spriteBatch, stringDrawable);
              // Text widths use the resolution scale here, not the component's Scale.
              float sectionX = font.MeasureString(section).X * GUIConstants.getResolutionScale();
              drawLocation.X += sectionX;
              var currentSymbolData = GUIComponentTextWithSymbols.getSymbolData(symbol);
              
              // Symbols are drawn at 60% of their own scale, further multiplied by the resolution
              // scale.
              currentSymbolData.Scale *= .6f;
              currentSymbolData.Scale *= GUIConstants.getResolutionScale();
              
              sectionX = (int)(currentSymbolData.Texture.Width*currentSymbolData.Scale);
              drawLocation.X+=sectionX*.5f;
               
              DrawManager.Drawable d;
              DrawManager.getDrawable(out d);
              d.Texture = currentSymbolData.Texture;
              d.Location = drawLocation;
              d.Scale = currentSymbolData.Scale;
              d.Color = Functions.setOpacity(Color.White, 1f);
              d.Origin = currentSymbolData.Texture.getCenter();
              // The symbol's centre is placed at half the line's text height, centring it
              // vertically on the text.
              d.Location.Y += font.MeasureString(lineCpy).Y*.5f*GUIConstants.getResolutionScale();
              DrawManager.Draw(spriteBatch, ref d);
              
              // With mouse input, control symbols show their label over the texture in black.
              if (ConfigOptions.UseMouse && GUIComponentTextWithSymbols.CONTROL_DELIMS.Contains(symbol) && !string.IsNullOrEmpty(currentSymbolData.Text))
              {
                string text = currentSymbolData.Text;
                var textLength = font.MeasureString(text);
                DrawManager.StringDrawable s = DrawManager.getStringDrawable();
                s.Text = new StringBuilder(text);
                s.Location = d.Location;
                s.Font = font;
                s.Color = Functions.setOpacity(Color.Black, 1f);
                s.Origin = textLength / 2;
                s.Scale = currentSymbolData.Scale;
                float buttonBgTextureWidth = currentSymbolData.Texture.Width * .7f;
                // The label is shrunk to fit 70% of the texture width, e.g. a 140-pixel label on a
                // 100-pixel texture is drawn at half scale.
                if (textLength.X > buttonBgTextureWidth)
                {
                  s.Scale = s.Scale * (buttonBgTextureWidth / textLength.X);
                }
                DrawManager.DrawString(spriteBatch, s);
              }
              
              drawLocation.X+=sectionX*.5f;
              section.Length = 0;
              i+=symbol.Length;
              break;
            }
          }
          
          // Only a character that starts no delimiter is copied, and a matched delimiter is
          // skipped whole.
          if (!curSymbol)
          {
            section.Append(lineCpy[i]);
            ++i;
          }
        }
        
        // Text after the last symbol, or a line without symbols, is drawn here.
        if (section.Length != 0)
        {
          stringDrawable.Text = section;
          stringDrawable.Location = drawLocation;
          DrawManager.DrawString(spriteBatch, stringDrawable);
        }
        
      }
    }
    

    /// <summary>
    /// Checks the raw text, so text made only of control words still counts.
    /// </summary>
    public bool hasText()
    {
      return m_stringBuilder.Length != 0; 
    }
    
    /// <summary>
    /// Margins are scaled through LeftMargin and TopMargin and truncated, e.g. Scale 1.5 gives 24
    /// and 12.
    /// </summary>
    private const int LEFT_MARGIN = 16;
    private const int TOP_MARGIN = 8;  
    private const float DEFAULT_SCROLL_SPEED = 25f;
    
    public bool DrawBorder { get; set; }
    public bool DrawOutline { get; set; }
    public float OutlineThickness { get; set; }
    public Color OutlineColor { get; set; }
    public float ScrollSpeed { get; set; }
    public TimeSpan WaitTime { get; set; }
    public bool Loop { get; set; }
    public string BackgroundTexture { get; set; }
    public int LeftMargin {
      get {
        return (int)(LEFT_MARGIN*Scale);
      }
    }
    public int TopMargin {
      get {
        return (int)(TOP_MARGIN*Scale);
      }
    }
    public float CharacterFadeTime {get; set;}
    public float CharacterFadeInterval {get; set;}
    
    private static readonly TimeSpan DEFAULT_WAIT_TIME = TimeSpan.FromSeconds(1.5);

    private StringBuilder m_stringBuilder;
    
    private SpriteFont m_font;
    
    private Justification m_textJustification;
    
    private string m_title;

    private UpgradeData m_upgradeStatSource;

    private Weapon m_weaponStatSource;
    
    /// <summary>
    /// Target offset for the current page, zero or negative, stepped by Update one page at a time.
    /// </summary>
    private float m_endScrollOffset;
    
    /// <summary>
    /// Current drawn offset, moved toward m_endScrollOffset by Update or set by scrollUp and
    /// scrollDown.
    /// </summary>
    private float m_scrollOffset;
    
    /// <summary>
    /// Time spent at rest since the last page turn, compared against WaitTime.
    /// </summary>
    private TimeSpan m_elapsed;
    
    private List<Line> m_lines;
    
    /// <summary>
    /// Set by every text, font or justification change and cleared when getLines rebuilds m_lines.
    /// </summary>
    private bool m_dirtyLines;
  }
}
