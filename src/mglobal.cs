/*
 * Holds shared helpers for a Windows Forms program that edits MARC records: dialog filter strings,
 * MARC tag lists for list controls, message boxes whose texts come through cglobal.cxmlini, open
 * and save dialogs, path checks, per-user data paths and form styling. The path helpers all build
 * on UserDataPath, which switches to a folder beside the executable when the per-user folder is
 * missing. The two SizeLabels overloads read font and theme settings from the file XMLPath names
 * and pick a font through IsFontInstalled and IsLocalInstalledFont. They then walk the control
 * tree, with the form overload handing each container to the control overload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.IO;

/// <summary>
/// Instance members need an object, and each object gets its own tempFiles. The static fields are
/// shared by every instance.
/// </summary>
public class mglobal
{
    /// <summary>
    /// Unlike the other constants, this is a bare extension with its leading dot, not a
    /// description|pattern filter.
    /// </summary>
    public const string B_FILTER = ".mrc";
    /// <summary>
    /// Dialog filters are description and pattern pairs joined by '|'. OpenFile and SaveFile set
    /// FilterIndex to 1, so the first pair of whichever filter is passed becomes the preselected
    /// type.
    /// </summary>
    public const string D_FILTER = "MARC Files (*.mrc)|*.mrc|MARC Text Files (*.mrk)|*.mrk|All Files (*.*)|*.*";
    public const string T_FILTER = "Text File (*.txt)|*.txt|Excel File (*.xls)|*.xls|Excel XML File (*.xlsx)|*.xlsx|All Files (*.*)|*.*";
    public const string M_FILTER = "MARC Text File (*.mrk)|*.mrk|MARC UTF-8 Text File (*.mrk8)|*.mrk8|Text Files (*.txt)|*.txt|MARC21XML (*.xml)|*.xml|All Files (*.*)|*.*";
    /// <summary>
    /// Offers the same text choices as M_FILTER without XML, but puts the UTF-8 text type first so
    /// that it becomes the dialog's default.
    /// </summary>
    public const string M8_FILTER = "MARC UTF-8 Text File (*.mrk8)|*.mrk8|MARC Text File (*.mrk)|*.mrk|Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
    public const string X_FILTER = "XML File (*.xml)|*.xml|Text File (*.txt)|*.txt|All Files (*.*)|*.*";
    /// <summary>
    /// The broadest MARC-related filter: binary, both text forms, XML and plain text, with binary
    /// MARC preselected.
    /// </summary>
    public const string A_FILTER = "MARC Files (*.mrc)|*.mrc|MARC Text Files (*.mrk)|*.mrk|MARC UTF-8 Text File (*.mrk8)|*.mrk8|XML File (*.xml)|*.xml|Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
    public const int BUFFER_SIZE = 8256;

    /// <summary>
    /// Static and shared by every instance; it holds null until something assigns it.
    /// </summary>
    public static System.Text.Encoding gEncoding;

    /// <summary>
    /// Holds the platform directory separator as a string, so path helpers can join folder names
    /// without a char-to-string conversion at each use.
    /// </summary>
    public static string gslash;

    /// <summary>
    /// none is the first member, so it is the value an XMLTYPES field or default() takes.
    /// </summary>
    public enum XMLTYPES
    {
        none,
        mods3,
        dc,
        marc21xml
    }
    /// <summary>
    /// XMLPath and ConfigDataPath share this folder name, so the settings file and the private
    /// fonts folder sit under the same folder.
    /// </summary>
    public const string CONFIG_FOLDER_NAME = "configs";

    /// <summary>
    /// Filled by the instance constructor. GenerateTempFile below does not add its file to this
    /// collection.
    /// </summary>
    public System.CodeDom.Compiler.TempFileCollection tempFiles;

    /// <summary>
    /// Runs before any static member is first used, so gslash is set by the time an instance's path
    /// helpers join with it.
    /// </summary>
    static mglobal()
    {
        gEncoding = null;
        gslash = Path.DirectorySeparatorChar.ToString();
    }

    public mglobal()
    {
        tempFiles = new System.CodeDom.Compiler.TempFileCollection();
    }
    /// <summary>
    /// Clears the list, then adds 1000 entries: LDR followed by the three-digit tags 001 to 999.
    /// </summary>
    public void LoadList(ListBox l)
    {
        l.Items.Clear();
        l.Items.Add("LDR");
        for (int a = 1; a <= 999; a++)
        {
            // Pads to three digits: 7 becomes "007", 42 becomes "042" and 512 stays "512".
            if (a < 10)
            {
                l.Items.Add("00" + System.Convert.ToString(a));
            }
            else if (a < 100)
            {
                l.Items.Add("0" + System.Convert.ToString(a));
            }
            else
            {
                l.Items.Add(System.Convert.ToString(a));
            }
            // Pumping messages after every tenth item lets the window repaint and respond while
            // the 999 tags are added.
            if (a % 10 == 0)
            {
                System.Windows.Forms.Application.DoEvents();
            }
        }
    }
    /// <summary>
    /// Builds the same list as the ListBox overload. It also clears the typed text and pumps
    /// messages once more after the loop.
    /// </summary>
    public void LoadList(ComboBox l)
    {
        l.Text = "";
        l.Items.Clear();
        l.Items.Add("LDR");
        for (int a = 1; a <= 999; a++)
        {
            if (a < 10)
            {
                l.Items.Add("00" + System.Convert.ToString(a));
            }
            else if (a < 100)
            {
                l.Items.Add("0" + System.Convert.ToString(a));
            }
            else
            {
                l.Items.Add(System.Convert.ToString(a));
            }
            if (a % 10 == 0)
            {
                System.Windows.Forms.Application.DoEvents();
            }
        }
        System.Windows.Forms.Application.DoEvents();
    }
    /// <summary>
    /// Asks cglobal.cxmlini for the general_exception_error text, passing a built-in message as the
    /// last argument. It then fills the {exception_message}, {newline} and {exception_source}
    /// placeholders. The built-in text has no placeholders, so the Replace calls leave it
    /// unchanged.
    /// </summary>
    public void RaiseError(Exception e)
    {
        MessageBox.Show(cglobal.cxmlini.LoadDictionary(cglobal.objDoc, "messages", "general/general_exception_error", "Exception Message: " + e.Message + System.Environment.NewLine + "Exception Source: " + e.Source).Replace("{exception_message}", e.Message).Replace("{newline}", System.Environment.NewLine).Replace("{exception_source}", e.Source), cglobal.cxmlini.LoadDictionary(cglobal.objDoc, "messages", "general/header", "MarcEdit.NET"), MessageBoxButtons.OK);
    }
    /// <summary>
    /// Follows the same pattern with the general_error text and the {error_number}, {error_message}
    /// and {line_number} slots. The number slot gets the whole CompilerError.ToString() text.
    /// </summary>
    public void RaiseError(System.CodeDom.Compiler.CompilerError e)
    {
        MessageBox.Show(cglobal.cxmlini.LoadDictionary(cglobal.objDoc, "messages", "general/general_error", "Error Number: " + e.ToString() + System.Environment.NewLine + "Error Message: " + e.ErrorText + System.Environment.NewLine + "Line Number: " + e.Line.ToString()).Replace("{error_number}", e.ToString()).Replace("{newline}", System.Environment.NewLine).Replace("{error_message}", e.ErrorText).Replace("{line_number}", e.Line.ToString()), cglobal.cxmlini.LoadDictionary(cglobal.objDoc, "messages", "general/header", "MarcEdit.NET"), MessageBoxButtons.OK);
    }
    /// <summary>
    /// Lets the caller choose the buttons, but returns 1 in every case; the button the user clicks
    /// is not passed back.
    /// </summary>
    public int RaiseError(System.CodeDom.Compiler.CompilerError e, MessageBoxButtons s)
    {
        MessageBox.Show(cglobal.cxmlini.LoadDictionary(cglobal.objDoc, "messages", "general/general_error", "Error Number: " + e.ToString() + System.Environment.NewLine + "Error Message: " + e.ErrorText + System.Environment.NewLine + "Line Number: " + e.Line.ToString()).Replace("{error_number}", e.ToString()).Replace("{newline}", System.Environment.NewLine).Replace("{error_message}", e.ErrorText).Replace("{line_number}", e.Line.ToString()), cglobal.cxmlini.LoadDictionary(cglobal.objDoc, "messages", "general/header", "MarcEdit.NET"), s);
        return 1;
    }
    /// <summary>
    /// Shows the caller's text unchanged. Only the caption comes from the general/header entry, and
    /// the result is 1 whatever button is pressed.
    /// </summary>
    public int RaiseError(string s, MessageBoxButtons style)
    {
        MessageBox.Show(s, cglobal.cxmlini.LoadDictionary(cglobal.objDoc, "messages", "general/header", "MarcEdit.NET"), style);
        return 1;
    }
    /// <summary>
    /// Uses the same OK-only box as RaiseMessage; the two differ only in name.
    /// </summary>
    public void RaiseError(string s)
    {
        MessageBox.Show(s, cglobal.cxmlini.LoadDictionary(cglobal.objDoc, "messages", "general/header", "MarcEdit.NET"), MessageBoxButtons.OK);
    }
    public void RaiseMessage(string s)
    {
        MessageBox.Show(s, cglobal.cxmlini.LoadDictionary(cglobal.objDoc, "messages", "general/header", "MarcEdit.NET"), MessageBoxButtons.OK);
    }
    /// <summary>
    /// Shorthand for single selection, with the chosen file required to exist.
    /// </summary>
    public string OpenFile(string intDir, string sfilter, string sext, string sTitle)
    {
        return OpenFile(intDir, sfilter, sext, sTitle, false);
    }
    /// <summary>
    /// Keeps CheckFileExists on and passes the selection mode through.
    /// </summary>
    public string OpenFile(string intDir, string sfilter, string sext, string sTitle, bool bMultiSelect)
    {
        return OpenFile(intDir, sfilter, sext, sTitle, bMultiSelect, true);
    }
    /// <summary>
    /// An empty or whitespace-only start folder becomes the executable's folder. A null folder
    /// throws at the Trim call.
    /// </summary>
    public string OpenFile(string intDir, string sfilter, string sext, string sTitle, bool bMultiSelect, bool bCheckFileExists)
    {
        if (intDir.Trim().Length == 0)
            intDir = Application.StartupPath;
        {
            var dialog = new OpenFileDialog();
            dialog.CheckFileExists = bCheckFileExists;
            dialog.DefaultExt = sext;
            dialog.FilterIndex = 1;
            dialog.Filter = sfilter;
            dialog.InitialDirectory = intDir;
            dialog.Title = sTitle;
            dialog.Multiselect = bMultiSelect;
            // The result of ShowDialog is discarded, so a cancel shows up only through FileName or
            // FileNames having nothing chosen.
            dialog.ShowDialog();
            if (!bMultiSelect)
                return dialog.FileName;
            // Multi-select joins the chosen paths with '|' and drops the last separator, so files
            // a and b give "a|b". With no names, the result is an empty string.
            string ret = "";
            foreach (string s in dialog.FileNames)
            {
                ret = ret + s + "|";
            }
            if (ret.Length > 0)
                ret = ret.Substring(0, ret.Length - 1);
            return ret;
        }
    }
    /// <summary>
    /// Sets up the dialog like OpenFile, without CheckFileExists or multi-select, and returns the
    /// single chosen path.
    /// </summary>
    public string SaveFile(string intDir, string sfilter, string sext, string sTitle)
    {
        if (intDir.Trim().Length == 0)
            intDir = Application.StartupPath;
        {
            var dialog = new SaveFileDialog();
            dialog.DefaultExt = sext;
            dialog.FilterIndex = 1;
            dialog.Filter = sfilter;
            dialog.InitialDirectory = intDir;
            dialog.Title = sTitle;
            dialog.ShowDialog();
            return dialog.FileName;
        }
    }
    /// <summary>
    /// Returns the chosen path as a one-item array. It is empty when the dialog is cancelled.
    /// </summary>
    public string[] SaveFileEx(string intDir, string sfilter, string sext, string sTitle)
    {
        if (intDir.Trim().Length == 0)
            intDir = Application.StartupPath;
        {
            var dialog = new SaveFileDialog();
            dialog.DefaultExt = sext;
            dialog.FilterIndex = 1;
            dialog.Filter = sfilter;
            dialog.InitialDirectory = intDir;
            dialog.Title = sTitle;
            dialog.ShowDialog();
            return dialog.FileNames;
        }
    }
    /// <summary>
    /// Wraps File.Exists, which gives false rather than throwing for null, empty or inaccessible
    /// paths.
    /// </summary>
    public bool FindFile(string s)
    {
        return System.IO.File.Exists(s);
    }
    /// <summary>
    /// Path.GetTempFileName creates an empty uniquely named file in the user's temp folder. Its
    /// path goes out through the ref argument, and the method returns 1 in every case.
    /// </summary>
    public int GenerateTempFile(ref string sTempFile)
    {
        sTempFile = System.IO.Path.GetTempFileName();
        return 1;
    }
    /// <summary>
    /// Checks run in a fixed order and the first failure returns: blank source, missing source
    /// file, blank destination, then source equal to destination. A null argument skips the checks
    /// on it, so passing only sSource validates just the input. With showMessage false, a failure
    /// returns false and shows nothing.
    /// </summary>
    internal bool ValidateInput(string sSource = null, string sDest = null, bool showMessage = true)
    {
        // Null means the argument was not supplied, so this branch catches only the empty string.
        if ((sSource != null) && string.IsNullOrEmpty(sSource))
        {
            if (showMessage == true)
            {
                this.RaiseError("Source/Input File cannot be blank");
                return false;
            }
            else
            {
                return false;
            }
        }
        else if ((sSource != null) && (System.IO.File.Exists(sSource) == false))
        {
            if (showMessage == true)
            {
                this.RaiseError("Source/Input File does not appear to exist.");
                return false;
            }
            else
            {
                return false;
            }
        }
        else if ((sDest != null) && string.IsNullOrEmpty(sDest))
        {
            if (showMessage == true)
            {
                this.RaiseError("Output/Save File cannot be left blank.");
                return false;
            }
            else
            {
                return false;
            }
        }
        else if ((!string.IsNullOrEmpty(sDest)) && (sSource != null) && (sDest != null) && (sSource.ToLower() == sDest.ToLower()))
        {
            if (showMessage == true)
            {
                this.RaiseError("Source/Input file cannot match the Output/Save file.");
            }
            return false;
        }
        return true;
    }
    /// <summary>
    /// UserDataPath already ends with a separator, so the language subfolder name is appended
    /// directly, then gslash, then the file name.
    /// </summary>
    public string LangPath(string sfile)
    {
        return UserDataPath() + "language" + gslash + sfile;
    }
    /// <summary>
    /// Gives the settings file that SizeLabels and SetFontContext read through
    /// cglobal.cxmlini.GetSettings.
    /// </summary>
    public string XMLPath()
    {
        return UserDataPath() + CONFIG_FOLDER_NAME + gslash + "config.xml";
    }
    /// <summary>
    /// Builds a per-user folder under ApplicationData with a trailing separator. If that folder
    /// does not exist, the method returns a shadow folder beside the executable, whose existence it
    /// does not check.
    /// </summary>
    public string UserDataPath()
    {
        string p = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // When the ApplicationData path already ends with a separator, it is kept as it is and no
        // program subfolder is added.
        if (!p.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            p = p + Path.DirectorySeparatorChar.ToString() + "marcedit7" + Path.DirectorySeparatorChar.ToString();
        }

        // The folder is only tested, never created here, so while it is missing every path derived
        // from it points into the shadow folder.
        if (!Directory.Exists(p))
        {
            p = AppPath() + "shadow" + Path.DirectorySeparatorChar.ToString();
        }
        return p;
    }
    /// <summary>
    /// Returns the executable's folder with one trailing separator, so callers can append names
    /// directly.
    /// </summary>
    public string AppPath()
    {
        string p = Application.StartupPath;
        if (!p.EndsWith(gslash))
        {
            p = p + gslash;
        }
        return p;
    }

    /// <summary>
    /// Empty text is not numeric, and null throws at s.Length. Otherwise every character must pass
    /// char.IsNumber, so "123" is true while "-1", "1.5" and " 12" are false. char.IsNumber also
    /// accepts non-ASCII digits and numeric symbols such as fraction characters.
    /// </summary>
    public bool IsNumeric(string s)
    {
        if (s.Length == 0)
            return false;
        for (var a = 0; a < s.Length; a++)
        {
            if (!(char.IsNumber(s[a])))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Reads up to 1024 characters as code page 1252 and reports whether the first five are digits,
    /// as the five-digit record length at the start of a binary MARC record would be.
    /// </summary>
    public bool IsMARC(string sSource)
    {
        // The buffer starts as '\0' characters, so a file shorter than five characters leaves
        // zeros in the tested slots and gives false.
        char[] c = new char[1024];

        {
            // A missing or locked file throws out of this method; nothing here catches it.
            var stream = new FileStream(sSource, FileMode.Open, FileAccess.Read);
            var tR = new StreamReader(stream, System.Text.Encoding.GetEncoding(1252));
            tR.Read(c, 0, 1024);
            tR.Close();
            stream.Close();
        }

        for (var a = 0; a < 5; a++)
        {
            if (char.IsNumber(c[a]) == false)
                return false;
        }
        return true;
    }

    /// <summary>
    /// The same configs folder XMLPath uses, ending with a separator; PrivateFontsPath builds on
    /// it.
    /// </summary>
    public string ConfigDataPath()
    {
        return UserDataPath() + CONFIG_FOLDER_NAME + Path.DirectorySeparatorChar;
    }
    /// <summary>
    /// Works like LangPath but under the language6 subfolder.
    /// </summary>
    public string LangPath6(string sfile)
    {
        return UserDataPath() + "language6" + gslash + sfile;
    }
    public string ThemeDataPath()
    {
        return UserDataPath() + "themes" + Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// Returns the fonts subfolder of the config folder, with a trailing separator.
    /// </summary>
    public string PrivateFontsPath()
    {
        return ConfigDataPath() + "fonts" + System.IO.Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// Searches the families in cglobal.pfc for an exact, case-sensitive name match. It returns
    /// true with the first matching family, and false with null when nothing matches or the
    /// collection is empty. The returned family lets callers build a Font for a name that the
    /// system lookup in IsFontInstalled does not find.
    /// </summary>
    internal System.Tuple<bool, System.Drawing.FontFamily> IsLocalInstalledFont(string sFontName)
    {
        if (cglobal.pfc.Families.Count() == 0)
        {
            return new System.Tuple<bool, System.Drawing.FontFamily>(false, null);
        }



        foreach (System.Drawing.FontFamily f in cglobal.pfc.Families)
        {
            if (f.Name == sFontName)
            {
                return new System.Tuple<bool, System.Drawing.FontFamily> (true, f);
            }
        }
        return new System.Tuple<bool, System.Drawing.FontFamily>(false, null);
    }

    /// <summary>
    /// Applies the configured font, and when theming is on the theme colours, to ctr and each
    /// direct child, recursing into children that have their own controls. theme_override forces
    /// theming on whatever visual_theme says. The nested call at the end passes no override, so
    /// deeper levels follow the setting alone.
    /// </summary>
    public void SizeLabels(System.Windows.Forms.Control ctr, bool theme_override = false)
    {
        string font_size = "";
        string bTheme = "";
        System.Drawing.FontFamily ff = null;
        string default_name = System.Drawing.SystemFonts.DefaultFont.FontFamily.Name;
        cglobal.cxmlini.GetSettings(XMLPath(), "settings", "font_size", "10", ref font_size);
        // "0" turns theming off; any other value turns it on, since every theme check below
        // compares against "0".
        cglobal.cxmlini.GetSettings(XMLPath(), "settings", "visual_theme", "0", ref bTheme);
        if (theme_override)
        {
            bTheme = "1";
        }

        string fontName = "";
        cglobal.cxmlini.GetSettings(XMLPath(), "settings", "font_name", "Arial Unicode MS", ref fontName);
        // Resolution order: the configured name if installed, then a family of that name from
        // cglobal.pfc, then the first installed name in a fixed fallback list, ending with the
        // message-box font's system name.
        if (IsFontInstalled(fontName) == false)
        {
            var checklocal = IsLocalInstalledFont(fontName);
            // ff is taken before the found flag is tested, so it is null unless the private lookup
            // matched. When it is set, it is used in place of fontName further down.
            ff = checklocal.Item2;
            if (checklocal.Item1 == false)
            {
                if (IsFontInstalled(default_name))
                {
                    fontName = default_name;
                }
                else if (IsFontInstalled("Arial"))
                {
                    fontName = "Arial";
                }

                else if (IsFontInstalled("Times New Roman"))
                {
                    fontName = "Times New Roman";
                }
                else if (IsFontInstalled("Terminal"))
                {
                    fontName = "Terminal";
                }
                else
                {
                    fontName = System.Drawing.SystemFonts.MessageBoxFont.SystemFontName;
                }

                // Building a throwaway font tests that the chosen name can be constructed; if that
                // throws, the name falls back once more.
                try
                {
                    System.Drawing.Font f = new System.Drawing.Font(fontName, 10f, System.Drawing.FontStyle.Regular);
                }
                catch (Exception)
                {
                    fontName = "Terminal";
                }
            }
        }

        font_size = font_size.Trim();
        float font_size_float;
        try
        {
            // Parses with the current culture. An empty or non-numeric setting such as "ten"
            // throws and becomes 9 points.
            font_size_float = (float)Convert.ToDouble(font_size);
        }
        catch (Exception)
        {
            font_size_float = 9;
        }

        string al_key = "MarcEdit" + "_" + ctr.FindForm().Name;
        if (ff == null)
        {
            // The control keeps its own style, such as bold or italic, and takes only family and
            // size from the settings.
            ctr.Font = new System.Drawing.Font(fontName, font_size_float, ctr.Font.Style);
        }
        else
        {
            ctr.Font = new System.Drawing.Font(ff, font_size_float, ctr.Font.Style);
        }

        if (bTheme != "0" && cglobal.Theme_Settings.global != null)
        {
            if (cglobal.Theme_Settings.global.ContainsKey("font_color")){
                ctr.ForeColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
            }
            if (cglobal.Theme_Settings.global.Contains("background_color")){
                ctr.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["background_color"].ToString());
            }
        }
        System.Collections.Hashtable al = null;

        bool Screen_Tips = false;
        string strScreen_Tips = "";
        // Tooltips are added only when the setting is exactly "1"; the default "-1" and any other
        // value leave them off.
        cglobal.cxmlini.GetSettings(XMLPath(), "settings", "show_screentip_descriptions", "-1", ref strScreen_Tips);
        if (strScreen_Tips == "1")
            Screen_Tips = true;

        foreach (Control cCtr in ctr.Controls)
        {
            // An exception while adding a tooltip is caught and ignored, so styling still goes on
            // for this child and the ones after it.
            try
            {
                if (Screen_Tips && !string.IsNullOrEmpty(cCtr.AccessibleName))
                {                  
			        // The test compares exact types, so subclasses of PictureBox get no tooltip.
			        // The tip shows AccessibleName, a line break, then AccessibleDescription.
			        if (cCtr.GetType() == typeof(PictureBox) || cCtr.GetType() == typeof(ToolStripButton))
			        {
				        System.Windows.Forms.ToolTip t = new System.Windows.Forms.ToolTip
				        {
					        StripAmpersands = true,
					        UseAnimation = true
				        };
                        t.SetToolTip(cCtr, cCtr.AccessibleName + "\n" + cCtr.AccessibleDescription);
                    }
                }
            }
            catch (Exception cex)
            {
            }

            if (al != null)
            {
                if (al.ContainsKey(cCtr.Name) && cCtr.Tag == null)
                {
                    cCtr.Text = al[cCtr.Name].ToString();
                }
            }

            // Each child copies family and size from ctr, whose font was set just above, but keeps
            // its own style.
            cCtr.Font = new System.Drawing.Font(ctr.Font.FontFamily, ctr.Font.Size, cCtr.Font.Style);
            if (bTheme != "0" && cglobal.Theme_Settings.global != null)
            {
                if (cglobal.Theme_Settings.global.ContainsKey("font_color"))
                {
                    cCtr.ForeColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                }
                if (cglobal.Theme_Settings.global.Contains("background_color"))
                {
                    cCtr.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["background_color"].ToString());
                }
            }

            if (cCtr.GetType() == typeof(Label) || cCtr.GetType() == typeof(LinkLabel))
            {
                System.Drawing.SizeF sz;
                using (System.Drawing.Graphics g = cCtr.CreateGraphics())
                    sz = g.MeasureString(cCtr.Text, cCtr.Font);
                // A measured height of 18 gives 22.5, truncated to 22 at the assignment below, so
                // a one-row label becomes 25 pixels tall.
                float fh = sz.Height + (float)(sz.Height * 0.25);
                int rw = 1;
                // Rows needed when the text is wider than the label: the whole widths, plus one
                // for any remainder. A width of 260 on a 100px label gives Floor(2.6) = 2, and the
                // 60px remainder adds one, giving 3 rows and a height of 69. A width of 200 gives
                // 2 rows with no remainder.
                if ((sz.Width - cCtr.Width) > 0)
                {
                    rw = Convert.ToInt32(Math.Floor(sz.Width/cCtr.Width));
                    // The width is cast to int before the modulo, so a fractional excess adds no
                    // row: 200.4 on a 100-pixel label gives Floor 2, then 200 % 100 = 0, so 2
                    // rows.
                    int remainder = (int)sz.Width % cCtr.Width;
                    if (remainder > 0)
                    { rw = rw + 1; }

                }
                cCtr.Height = ((int)fh + 3) * rw;
                if (bTheme != "0")
                {
                    if (cCtr.GetType() == typeof(LinkLabel))
                    {
                        // A "links" override table can give separate link, visited-link and
                        // behaviour values. Any key it lacks falls back to the global theme entry,
                        // where the theme has one.
                        if (cglobal.Theme_Settings.overrides != null && cglobal.Theme_Settings.overrides.ContainsKey("links"))
                        {
                            if (cglobal.Theme_Settings.overrides.ContainsKey("links"))
                            {
                                Hashtable t = (Hashtable)cglobal.Theme_Settings.overrides["links"];
                                if (t.ContainsKey("font_color")){
                                    ((LinkLabel)cCtr).LinkColor = System.Drawing.ColorTranslator.FromHtml(t["font_color"].ToString());
                                }
                                else if (cglobal.Theme_Settings.global != null && cglobal.Theme_Settings.global.ContainsKey("font_color")){
                                    ((LinkLabel)cCtr).LinkColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                                }

                                if (t.ContainsKey("visited_font_color")){
                                    ((LinkLabel)cCtr).VisitedLinkColor = System.Drawing.ColorTranslator.FromHtml(t["visited_font_color"].ToString());
                                }
                                else if (cglobal.Theme_Settings.global != null && cglobal.Theme_Settings.global.ContainsKey("font_color")){
                                    ((LinkLabel)cCtr).VisitedLinkColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                                }

                                // The cast unboxes directly, so the table value must be a boxed
                                // LinkBehavior or int; a string there throws InvalidCastException.
                                if (t.ContainsKey("behavior"))
                                {
                                    ((LinkLabel)cCtr).LinkBehavior = (LinkBehavior)t["behavior"];
                                }
                                else if (cglobal.Theme_Settings.global != null && cglobal.Theme_Settings.global.ContainsKey("behavior"))
                                {
                                    ((LinkLabel)cCtr).LinkBehavior = (LinkBehavior)cglobal.Theme_Settings.global["behavior"];
                                }
                            }
                        }
                        else if (cglobal.Theme_Settings.global != null && cglobal.Theme_Settings.global.ContainsKey("font_color"))
                        {
                            ((LinkLabel)cCtr).LinkColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                            ((LinkLabel)cCtr).VisitedLinkColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                        }
                    }
                    else if (cglobal.Theme_Settings.global != null)
                    {
                        // Plain labels take the global theme colours directly, each one the theme has.
                        if (cglobal.Theme_Settings.global.ContainsKey("font_color"))
                            cCtr.ForeColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                        if (cglobal.Theme_Settings.global.ContainsKey("background_color"))
                            cCtr.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["background_color"].ToString());
                    }

                }
            }
            else if (cCtr.GetType() == typeof(RichTextBox))
            {
                // Rich text boxes take each colour from the marceditor table first and fall back
                // to the global table per colour. With no marceditor table, or with theming off,
                // their colours are left as they are.
                if (bTheme != "0" && cglobal.Theme_Settings.marceditor != null)
                {
                    if (cglobal.Theme_Settings.marceditor.ContainsKey("font_color"))
                    {
                        cCtr.ForeColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.marceditor["font_color"].ToString());
                    }
                    else if (cglobal.Theme_Settings.global != null && cglobal.Theme_Settings.global.ContainsKey("font_color"))
                    {
                        cCtr.ForeColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                    }

                    if (cglobal.Theme_Settings.marceditor.ContainsKey("background_color"))
                    {
                        cCtr.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.marceditor["background_color"].ToString());
                    }
                    else if (cglobal.Theme_Settings.global != null && cglobal.Theme_Settings.global.ContainsKey("background_color"))
                    {
                        cCtr.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["background_color"].ToString());
                    }
                }
            }
            else if (cCtr.GetType() == typeof(GroupBox))
            {
                // For group boxes, group_color wins over background_color.
                if (bTheme != "0" && cglobal.Theme_Settings.global != null)
                {
                    if (cglobal.Theme_Settings.global.ContainsKey("group_color"))
                    {
                        cCtr.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["group_color"].ToString());
                    }
                    else if (cglobal.Theme_Settings.global.ContainsKey("background_color"))
                    {
                        cCtr.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["background_color"].ToString());
                    }
                }
            }
            else
            {
                if (bTheme != "0" && cglobal.Theme_Settings.global != null)
                {
                    if (cglobal.Theme_Settings.global.ContainsKey("font_color"))
                    {
                        cCtr.ForeColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                    }
                    if (cglobal.Theme_Settings.global.Contains("background_color"))
                    {
                        cCtr.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["background_color"].ToString());
                    }
                }
            }

            // Re-applied to ctr on each pass of the loop. When ctr is itself a GroupBox,
            // group_color then replaces the background just set.
            if (bTheme != "0" && cglobal.Theme_Settings.global != null)
            {
                if (cglobal.Theme_Settings.global.ContainsKey("font_color"))
                {
                    ctr.ForeColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                }
                if (cglobal.Theme_Settings.global.Contains("background_color"))
                {
                    ctr.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["background_color"].ToString());
                }
                if (ctr.GetType() == typeof(GroupBox))
                {
                    if (cglobal.Theme_Settings.global.Contains("group_color"))
                    {
                        ctr.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["group_color"].ToString());
                    }
                }
            }
            // A container child is styled by a nested call before the group check below, and that
            // call reads all the settings again.
            if (cCtr.Controls.Count > 0)
            {
                SizeLabels(cCtr);
            }
            // A direct child of a GroupBox, other than a rich text box, ends with the group colour
            // as its background, overriding the colours set above.
            if (cCtr.Parent.GetType() == typeof(GroupBox))
            {
                if (cCtr.GetType() != typeof(RichTextBox))
                {
                    if (bTheme != "0" && cglobal.Theme_Settings.global != null && cglobal.Theme_Settings.global.Contains("group_color"))
                    {
                        cCtr.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["group_color"].ToString());
                    }
                            
                }
            }
        }
    }
    /// <summary>
    /// Sets the form's font and theme, and installs CustomProfessionalRenderer for tool strips when
    /// theming is on. It then styles each top-level control and passes containers to the control
    /// overload with the same theme_override. Font scaling and AutoSize are turned on while fonts
    /// change; afterwards the form is set to DPI scaling and its original AutoSize.
    /// </summary>
    public void SizeLabels(System.Windows.Forms.Form fm, bool theme_override = false)
    {
        System.Drawing.FontFamily ff = null;
        string bTheme = "";
        cglobal.cxmlini.GetSettings(XMLPath(), "settings", "visual_theme", "0", ref bTheme);
        if (theme_override)
        {
            bTheme = "1";
        }

        // The original AutoSize is saved so that both the normal end and the early return below
        // can put it back.
        bool resize = fm.AutoSize;
        string font_size = "";
        string default_name = System.Drawing.SystemFonts.DefaultFont.FontFamily.Name;
        cglobal.cxmlini.GetSettings(XMLPath(), "settings", "font_size", "10", ref font_size);
        font_size = font_size.Trim();

        string fontName = "";
        cglobal.cxmlini.GetSettings(XMLPath(), "settings", "font_name", "Arial Unicode MS", ref fontName);
        if (IsFontInstalled(fontName) == false)
        {
            var checklocal = IsLocalInstalledFont(fontName);
            ff = checklocal.Item2;
            if (checklocal.Item1 == false)
            {
                if (IsFontInstalled(default_name))
                {
                    fontName = default_name;
                }
                else if (IsFontInstalled("Arial"))
                {
                    fontName = "Arial";
                }

                else if (IsFontInstalled("Times New Roman"))
                {
                    fontName = "Times New Roman";
                }
                else if (IsFontInstalled("Terminal"))
                {
                    fontName = "Terminal";
                }
                else
                {
                    fontName = System.Drawing.SystemFonts.MessageBoxFont.SystemFontName;
                }

                try
                {
                    System.Drawing.Font f = new System.Drawing.Font(fontName, 10f, System.Drawing.FontStyle.Regular);
                }
                catch (Exception)
                {
                    fontName = "Terminal";
                }
            }
        }

        {
            fm.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            fm.AutoSize = true;
            // GrowOnly lets the form grow to fit a larger font but never shrink.
            fm.AutoSizeMode = AutoSizeMode.GrowOnly;
        }

        float font_size_float;
        try
        {
            font_size_float = (float)Convert.ToDouble(font_size);
        }
        catch (Exception ex)
        {
            font_size_float = 9;
            // When the size setting cannot be parsed, the method returns here without applying any
            // font or theme, after giving back the scaling and AutoSize it switched above.
            fm.AutoScaleMode = AutoScaleMode.Dpi;
            fm.AutoSize = resize;
            return;
        }


        if (ff == null)
        {
            fm.Font = new System.Drawing.Font(fontName, font_size_float, fm.Font.Style);
        }
        else
        {
            fm.Font = new System.Drawing.Font(ff, font_size_float, fm.Font.Style);
        }

        if (bTheme != "0") 
        {
            if (cglobal.Theme_Settings.global != null)
            {
                if (cglobal.Theme_Settings.global.ContainsKey("font_color"))
                {
                    fm.ForeColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                }
                if (cglobal.Theme_Settings.global.Contains("background_color"))
                {
                    fm.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["background_color"].ToString());
                }
            }
            // ToolStripManager.Renderer is process-wide, so once any form is themed, every tool
            // strip in ManagerRenderMode draws with this renderer.
            ToolStripManager.Renderer = new CustomProfessionalRenderer();
        }

        System.Collections.Hashtable al = null;

        // The form font is captured once so that every menu strip gets the same Font object.
        System.Drawing.Font f3 = fm.Font;

        bool Screen_Tips = false;
        string strScreen_Tips = "";
        cglobal.cxmlini.GetSettings(XMLPath(), "settings", "show_screentip_descriptions", "-1", ref strScreen_Tips);
        if (strScreen_Tips == "1")
            Screen_Tips = true;

        foreach (Control cCtr in fm.Controls)
        {
            try
            {
                if (Screen_Tips && !string.IsNullOrEmpty(cCtr.AccessibleName))
                {                    
			        if (cCtr.GetType() == typeof(PictureBox) || cCtr.GetType() == typeof(ToolStripButton))
			        {
				        System.Windows.Forms.ToolTip t = new System.Windows.Forms.ToolTip
				        {
					        StripAmpersands = true,
					        UseAnimation = true
				        };
                        t.SetToolTip(cCtr, cCtr.AccessibleName + "\n" + cCtr.AccessibleDescription);
                    }

                }
            }
            catch (Exception cex)
            {
            }

            if (al != null)
            {
                if (al.ContainsKey(cCtr.Name))
                {
                    cCtr.Text = al[cCtr.Name].ToString();
                }
            }

            if (cCtr.GetType() == typeof(MenuStrip))
            {
                System.Drawing.SizeF sz;
                // The menu text is measured with the form's graphics and font. The height follows
                // the label rule: measured height plus a quarter, plus 3.
                using (System.Drawing.Graphics g = fm.CreateGraphics())
                    sz = g.MeasureString(cCtr.Text, f3);
                float fh = sz.Height + (float)(sz.Height * 0.25);
                float fw = sz.Width - cCtr.Width;
                cCtr.Height = (int)fh + 3;
                cCtr.Width = (int)fw;
                cCtr.Font = f3;

                // ManagerRenderMode makes the menu draw through the renderer installed above.
                if (bTheme != "0" && cCtr.GetType() == typeof(MenuStrip))
                {
                    ((MenuStrip)cCtr).RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
                }
            }
            else if (cCtr.GetType() == typeof(Label) || cCtr.GetType() == typeof(LinkLabel))
            {
                System.Drawing.SizeF sz;
                using (System.Drawing.Graphics g = cCtr.CreateGraphics())
                    sz = g.MeasureString(cCtr.Text, cCtr.Font);
                float fh = sz.Height + (float)(sz.Height * 0.25);

                int rw = 1;
                // Uses the same row count as the control overload, but any failure is swallowed
                // and the label keeps one row. A zero-width label overflows Convert.ToInt32 and so
                // stays at one row.
                if ((sz.Width - cCtr.Width) > 0)
                {
                    try
                    {
                        rw = Convert.ToInt32(Math.Floor(sz.Width/cCtr.Width));
                        int remainder = (int)sz.Width % cCtr.Width;
                        if (remainder > 0)
                        { rw = rw + 1; }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                cCtr.Height = ((int)fh + 3) * rw;
                if (bTheme != "0")
                {
                    if (cCtr.GetType() == typeof(LinkLabel))
                    {
                        if (bTheme != "0")
                        {
                            if (cglobal.Theme_Settings.overrides != null && cglobal.Theme_Settings.overrides.ContainsKey("links"))
                            {
                                if (cglobal.Theme_Settings.overrides.ContainsKey("links"))
                                {
                                    Hashtable t = (Hashtable)cglobal.Theme_Settings.overrides["links"];
                                    if (t.ContainsKey("font_color"))
                                    {
                                        ((LinkLabel)cCtr).LinkColor = System.Drawing.ColorTranslator.FromHtml(t["font_color"].ToString());
                                    }
                                    else if (cglobal.Theme_Settings.global != null && cglobal.Theme_Settings.global.ContainsKey("font_color"))
                                    {
                                        ((LinkLabel)cCtr).LinkColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                                    }

                                    if (t.ContainsKey("visited_font_color"))
                                    {
                                        ((LinkLabel)cCtr).VisitedLinkColor = System.Drawing.ColorTranslator.FromHtml(t["visited_font_color"].ToString());
                                    }
                                    else if (cglobal.Theme_Settings.global != null && cglobal.Theme_Settings.global.ContainsKey("font_color"))
                                    {
                                        ((LinkLabel)cCtr).VisitedLinkColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                                    }

                                    if (t.ContainsKey("behavior"))
                                    {
                                        ((LinkLabel)cCtr).LinkBehavior = (LinkBehavior)t["behavior"];
                                    }
                                    else if (cglobal.Theme_Settings.global != null && cglobal.Theme_Settings.global.ContainsKey("behavior"))
                                    {
                                        ((LinkLabel)cCtr).LinkBehavior = (LinkBehavior)cglobal.Theme_Settings.global["behavior"];
                                    }
                                }
                            }
                            else if (cglobal.Theme_Settings.global != null && cglobal.Theme_Settings.global.ContainsKey("font_color"))
                            {
                                ((LinkLabel)cCtr).LinkColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                                ((LinkLabel)cCtr).VisitedLinkColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                            }
                        }
                    }
                    else if (cglobal.Theme_Settings.global != null)
                    {
                        if (cglobal.Theme_Settings.global.ContainsKey("font_color"))
                            cCtr.ForeColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                        if (cglobal.Theme_Settings.global.ContainsKey("background_color"))
                            cCtr.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["background_color"].ToString());
                    }
                }
            }
            else
            {
                if (cCtr.GetType() == typeof(ListBox))
                {
                    try
                    {
                        // Integer division happens before the multiplication: a preferred height
                        // of 120 with 10 items gives 12 * 6 = 72. An empty list divides by zero,
                        // which the catch ignores.
                        int proposedHeight = ((ListBox)cCtr).PreferredHeight / ((ListBox)cCtr).Items.Count * 6;
                        // List boxes may grow here but never shrink.
                        if (proposedHeight > cCtr.Height)
                        {
                            cCtr.Height = proposedHeight;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else if (cCtr.GetType() == typeof(RichTextBox))
                {
                    if (bTheme != "0" && cglobal.Theme_Settings.marceditor != null)
                    {
                        if (cglobal.Theme_Settings.marceditor.ContainsKey("font_color"))
                        {
                            cCtr.ForeColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.marceditor["font_color"].ToString());
                        }
                        else if (cglobal.Theme_Settings.global != null && cglobal.Theme_Settings.global.ContainsKey("font_color"))
                        {
                            cCtr.ForeColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                        }
                        if (cglobal.Theme_Settings.marceditor.ContainsKey("background_color"))
                        {
                            cCtr.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.marceditor["background_color"].ToString());
                        }
                        else if (cglobal.Theme_Settings.global != null && cglobal.Theme_Settings.global.ContainsKey("background_color"))
                        {
                            cCtr.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["background_color"].ToString());
                        }
                    }
                }
                else if (cCtr.GetType() == typeof(GroupBox))
                {
                    if (bTheme != "0" && cglobal.Theme_Settings.global != null)
                    {
                        if (cglobal.Theme_Settings.global.ContainsKey("group_color"))
                        {
                            cCtr.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["group_color"].ToString());
                        }
                        else if (cglobal.Theme_Settings.global.ContainsKey("background_color"))
                        {
                            cCtr.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["background_color"].ToString());
                        }
                    }
                }
                else
                {
                    if (bTheme != "0" && cglobal.Theme_Settings.global != null)
                    {
                        if (cglobal.Theme_Settings.global.ContainsKey("font_color"))
                        {
                            cCtr.ForeColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["font_color"].ToString());
                        }
                        if (cglobal.Theme_Settings.global.Contains("background_color"))
                        {
                            cCtr.BackColor = System.Drawing.ColorTranslator.FromHtml(cglobal.Theme_Settings.global["background_color"].ToString());
                        }
                    }
                    // Only controls in this last branch get an explicit font here. Label, list,
                    // rich text and group box children keep the font they already have.
                    cCtr.Font = new System.Drawing.Font(fm.Font.FontFamily, fm.Font.Size, cCtr.Font.Style);
                }
            }

            // Containers go through the control overload with the same override. Any exception
            // there is swallowed so the rest of the form is still styled.
            if (cCtr.Controls.Count > 0)
            {
                try
                {
                    SizeLabels(cCtr, theme_override);
                }
                catch (Exception cex)
                {
                }
            }
        }

        // After styling, the form is set to DPI scaling and its saved AutoSize. It is then
        // invalidated with its children, repainted at once by Update, and pending messages are
        // pumped.
        fm.AutoScaleMode = AutoScaleMode.Dpi;
        fm.AutoSize = resize;
        fm.ResumeLayout();
        fm.Invalidate(true);
        fm.Update();
        System.Windows.Forms.Application.DoEvents();
    }

    /// <summary>
    /// Lazily yields the enabled menu items of item's drop-down, depth first, with an entry's
    /// enabled descendants before the entry itself. File &gt; [Open, Recent &gt; [a, b]] yields
    /// Open, a, b, Recent. Separators and other item kinds are skipped. A disabled entry is not
    /// yielded, but its enabled children still are.
    /// </summary>
    public IEnumerable<ToolStripMenuItem> GetItems(ToolStripMenuItem item)
    {
        foreach (object entry in item.DropDownItems)
        {
            if (entry.GetType() == typeof(ToolStripMenuItem))
            {
                ToolStripMenuItem dropDownItem = (ToolStripMenuItem)entry;
                if (dropDownItem.HasDropDownItems)
                {
                    foreach (ToolStripItem ddownItem in GetItems(dropDownItem))
                    {
                        if (ddownItem.GetType() == typeof(ToolStripMenuItem) && ddownItem.Enabled)
                        {
                            yield return (ToolStripMenuItem)ddownItem;
                        }
                    }
                }

                if (dropDownItem.Enabled)
                    yield return dropDownItem;
            }
        }
    }

    internal bool IsFontInstalled(string fontName)
    {
        // An unknown family name gets a substitute family, so comparing the created font's Name
        // with the request, ignoring case, tells whether the family exists. The test font is
        // disposed right away.
        using (var testFont = new System.Drawing.Font(fontName, 8))
            return 0 == string.Compare(fontName, testFont.Name, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Resolves the configured font as SizeLabels does, except that the fallback list does not try
    /// the system default family first. It then gives objMenu that family at the menu's own size,
    /// style and unit.
    /// </summary>
    public void SetFontContext(ContextMenuStrip objMenu)
    {
        string sFontName = "";
        FontFamily ff = null;
        cglobal.cxmlini.GetSettings(XMLPath(), "settings", "font_name", "Arial Unicode MS", ref sFontName);

        if (!(IsFontInstalled(sFontName)))
        {
            var checklocal = IsLocalInstalledFont(sFontName);
            ff = checklocal.Item2;
            if (checklocal.Item1 == false)
            {
                if (IsFontInstalled("Arial"))
                {
                    sFontName = "Arial";
                }
                else if (IsFontInstalled("Times New Roman"))
                {
                    sFontName = "Times New Roman";
                }
                else if (IsFontInstalled("Terminal"))
                {
                    sFontName = "Terminal";
                }
                else
                {
                    sFontName = System.Drawing.SystemFonts.MessageBoxFont.SystemFontName;
                }

                try
                {
                    System.Drawing.Font f = new System.Drawing.Font(sFontName, 10f, System.Drawing.FontStyle.Regular);
                }
                catch (Exception)
                {
                    sFontName = "Terminal";
                }
            }
        }

        System.Drawing.Font f2 = null;
        if (ff == null)
        {
            f2 = new System.Drawing.Font(sFontName, 10.0F);
        }
        else
        {
            f2 = new System.Drawing.Font(ff,10.0F);
        }
        

        // When a menu is given, f2 is rebuilt from its own family, so a family found only in the
        // private collection is kept. A null menu leaves nothing changed.
        if (objMenu != null)
        {
            f2 = new System.Drawing.Font(f2.FontFamily, objMenu.Font.Size, objMenu.Font.Style, objMenu.Font.Unit);
            objMenu.Font = f2;
        }
    }
}
