/*
 * Reads menu colours from the global theme settings once, at construction, and applies them to
 * each tool strip whenever its background is rendered. A "menus" entry in the theme overrides wins
 * over the global font and background colours, key by key, and a colour found in neither stays
 * Color.Empty. Values are parsed as HTML colour strings, such as "#336699" or a named colour.
 */
using System;
using System.Linq;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

class CustomProfessionalRenderer : ToolStripSystemRenderer
{
    /// <summary>
    /// Both are set only in the constructor and read on every background render.
    /// </summary>
    Color cForeColor;
    Color cBackColor;
    /// <summary>
    /// Adds the same share of full brightness to each channel and caps the result at 255, keeping
    /// alpha; e.g. R=200 with inAmount 0.2 gives 200+51=251, while R=230 caps at 255.
    /// </summary>
    private Color Lighten(Color inColor, double inAmount)
    {
        return Color.FromArgb(inColor.A,
          (int)Math.Min(255, inColor.R + 255 * inAmount),
          (int)Math.Min(255, inColor.G + 255 * inAmount),
          (int)Math.Min(255, inColor.B + 255 * inAmount));
    }

    public CustomProfessionalRenderer() : base()
    {
        if ((!(cglobal.Theme_Settings.overrides == null)) && cglobal.Theme_Settings.overrides.ContainsKey("menus"))
        {
            // Each colour is picked separately, so a menus override may supply the font colour
            // while the background still falls back to the global value.
            if ((((Hashtable)(cglobal.Theme_Settings.overrides["menus"])).ContainsKey("font_color")))
            {
                cForeColor = ColorTranslator.FromHtml(((Hashtable)(cglobal.Theme_Settings.overrides["menus"]))["font_color"].ToString());
            }
            else if (cglobal.Theme_Settings.global != null && cglobal.Theme_Settings.global.ContainsKey("font_color"))
            {
                cForeColor = ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
            }

            if ((((Hashtable)(cglobal.Theme_Settings.overrides["menus"])).ContainsKey("background_color")))
            {
                cBackColor = ColorTranslator.FromHtml(((Hashtable)(cglobal.Theme_Settings.overrides["menus"]))["background_color"].ToString());
            }
            else if (cglobal.Theme_Settings.global != null && cglobal.Theme_Settings.global.ContainsKey("background_color"))
            {
                cBackColor = ColorTranslator.FromHtml(cglobal.Theme_Settings.global["background_color"].ToString());
            }
        }
        else
        {
            // Reached when overrides exist but have no "menus" entry, so both colours come from
            // the global theme, each one it has.
            if ((!(cglobal.Theme_Settings.overrides == null)) && cglobal.Theme_Settings.global != null)
            {
                if (cglobal.Theme_Settings.global.ContainsKey("font_color"))
                    cForeColor = ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                if (cglobal.Theme_Settings.global.ContainsKey("background_color"))
                    cBackColor = ColorTranslator.FromHtml(cglobal.Theme_Settings.global["background_color"].ToString());
            }
        }
    }
    Brush backgroundBrush = null;
    /// <summary>
    /// Copies the constructor's colours onto the strip on each background paint, so a colour set on
    /// the strip elsewhere is replaced the next time it is drawn.
    /// </summary>
    protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
    {
        e.ToolStrip.ForeColor = cForeColor;
        e.ToolStrip.BackColor = cBackColor;
        if ((backgroundBrush == null))
        {
            backgroundBrush = new SolidBrush(Color.PowderBlue);

        }
    }
}
