/*
 * Draws a small text overlay of hazard readouts. Tick reads the toggle key on each call and, at
 * most every 0.1 s, rebuilds the line list through HazardReadout.Build. Draw, run from the GUI
 * pass, only paints the list Tick left. Clearing the list is how Tick hides the overlay, since
 * Draw returns when the list is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FairHazards.Logic;

namespace FairHazards {
  internal sealed class HazardHud {
    // How often the text is rebuilt.
    private const float RefreshSeconds = 0.1f;

    private readonly List<HudLine> lines = new List<HudLine>();
    private float nextRefresh;
    private bool visible = true;

    private Font font;
    private GUIStyle style;
    private int styleSize;

    internal void Tick() {
      try {
        // Read before the refresh throttle, so a key press on a call between refreshes is not
        // missed.
        if (Input.GetKeyDown(HazardConfig.HudToggleKey.Value)) visible = !visible;

        if (Time.unscaledTime < nextRefresh) return;
        nextRefresh = Time.unscaledTime + RefreshSeconds;

        lines.Clear();
        // The list is cleared first, so a hidden overlay or a failed ShouldShow leaves Draw
        // nothing to paint.
        if (!visible || !ShouldShow()) return;

        bool japanese = LocalizedText.CURRENT_LANGUAGE == LocalizedText.Language.Japanese;
        HazardReadout.Build(lines, HudText.Pick(japanese));
      } catch (Exception e) {
        // Leaving stale text up would contradict the game, so nothing is shown instead.
        lines.Clear();
        Plugin.ReportOnce("overlay", e);
      }
    }

    internal void Draw() {
      if (!visible || lines.Count == 0 || !Plugin.Active) return;
      try {
        DrawLines();
      } catch (Exception e) {
        Plugin.ReportOnce("overlay drawing", e);
      }
    }

    // Hidden without a local character, while a window blocks input, and in the pause menu.
    private static bool ShouldShow() {
      if (!Plugin.Active || Character.localCharacter == null) return false;
      GUIManager gui = GUIManager.instance;
      if (gui == null || gui.windowBlockingInput) return false;
      return !GUIManager.InPauseMenu;
    }

    private void DrawLines() {
      float scale = HazardConfig.HudScale();
      // Example: HudScale 1.5 gives a 24-point font, 9 units of padding and an 18-unit screen
      // margin.
      EnsureStyle(Mathf.RoundToInt(16f * scale));

      float pad = 6f * scale;
      // The height of a sample with both a tall and a descending letter serves as the line step.
      // The box width is that of the widest line.
      float lineHeight = style.CalcSize(new GUIContent("Ag")).y;
      float width = 0f;
      foreach (HudLine line in lines) width = Mathf.Max(width, style.CalcSize(new GUIContent(line.Text)).x);

      Rect rect = Place(HazardConfig.HudAnchor.Value,
        width + pad * 2f, lineHeight * lines.Count + pad * 2f, 12f * scale);

      // GUI.color is global state, so it is restored in finally even if a label throws.
      Color beforeColor = GUI.color;
      try {
        GUI.color = new Color(0f, 0f, 0f, 0.45f);
        GUI.DrawTexture(rect, Texture2D.whiteTexture);
        for (int i = 0; i < lines.Count; i++) {
          Rect line = new Rect(rect.x + pad, rect.y + pad + i * lineHeight, width + 2f, lineHeight);
          GUI.color = Color.black;
          // A black copy drawn one unit down and right acts as a shadow under the coloured text.
          GUI.Label(new Rect(line.x + 1f, line.y + 1f, line.width, line.height), lines[i].Text, style);
          GUI.color = ColorOf(lines[i].Level);
          GUI.Label(line, lines[i].Text, style);
        }
      } finally {
        GUI.color = beforeColor;
      }
    }

    // OS fonts tried in order.
    private static readonly string[] FontNames = { "Yu Gothic UI", "Meiryo", "MS Gothic", "Arial" };

    // Built lazily: GUI.skin can only be read while the GUI is drawing.
    private void EnsureStyle(int size) {
      // Rebuilt only when the scaled size changes. The font object is created once and reused,
      // with the size set on the style.
      if (style != null && styleSize == size) return;
      if (font == null) font = Font.CreateDynamicFontFromOSFont(FontNames, size);
      style = new GUIStyle(GUI.skin.label) {
        font = font,
        fontSize = size,
        wordWrap = false,
        richText = false,
      };
      // The line colour comes from GUI.color alone.
      style.normal.textColor = Color.white;
      styleSize = size;
    }

    private static Rect Place(HudCorner corner, float width, float height, float margin) {
      bool left = corner == HudCorner.TopLeft || corner == HudCorner.BottomLeft;
      bool top = corner == HudCorner.TopLeft || corner == HudCorner.TopRight;
      // Right or bottom corners subtract the box size. For example, a 200-wide box with margin 12
      // on a 1920-wide screen starts at x 1708.
      float x = left ? margin : Screen.width - width - margin;
      float y = top ? margin : Screen.height - height - margin;
      return new Rect(x, y, width, height);
    }

    private static Color ColorOf(HudLevel level) {
      if (level == HudLevel.Danger) return new Color(1f, 0.3f, 0.25f);
      if (level == HudLevel.Warn) return new Color(1f, 0.65f, 0.2f);
      return Color.white;
    }
  }

  /// <summary>
  /// Immutable pair of text and level that Tick fills and Draw reads.
  /// </summary>
  internal readonly struct HudLine {
    internal HudLine(string text, HudLevel level) { Text = text; Level = level; }
    internal string Text { get; }
    internal HudLevel Level { get; }
  }
}
