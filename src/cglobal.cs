/*
 * Holds application-wide static state: the main form, the current language and its path, shared
 * mglobal and cxmlini instances, a shared XmlDocument, the loaded theme and a collection of
 * private fonts. LoadTheme reads a theme XML file under mglobal.ThemeDataPath() into a
 * THEME_PROPERTIES value and publishes it through Theme_Settings. LoadPrivateFonts fills the
 * shared pfc collection from mglobal.PrivateFontsPath(). Every member is static, so all callers
 * read and replace the same values.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using me_tabbed;

public class cglobal
{
    public const string US_ENGLISH = "us-english";

    /// <summary>
    /// Each Hashtable maps setting names to text from the theme file and stays null when the file
    /// supplied none of its settings, so readers must test for null, not for an empty table. A
    /// default-constructed value has every field null and stands for no theme.
    /// </summary>
    public struct THEME_PROPERTIES
    {
        public string theme_name;
        public Hashtable global;
        public Hashtable marceditor;
        /// <summary>
        /// Holds nested tables: key "menus" maps to a table of font_color and background_color, and
        /// key "links" maps to a table of font_color, visited_font_color and behavior.
        /// </summary>
        public Hashtable overrides;

        internal THEME_PROPERTIES(string ptheme_name, Hashtable pglobal, Hashtable pmarceditor, Hashtable poverrides)
        {
            theme_name = ptheme_name;
            global = pglobal;
            marceditor = pmarceditor;
            overrides = poverrides;
        }
    }

    /// <summary>
    /// THEME_PROPERTIES is a struct, so the getter hands back a copy; changing the theme means
    /// assigning a whole new value here, as LoadTheme does.
    /// </summary>
    public static THEME_PROPERTIES Theme_Settings
    {
        get { return pTheme; }
        set { pTheme = value; }
    }

    public static void LoadTheme(string sfile)
    {
        //Load each theme
        //The themes are divided into three parts:
        //  - Global = MDI forms and most forms
        //  - Menu = Form components that are treated as an oddball
        //  - Editor = the MARC Editor textbox component
        sfile = Path.Combine(mglobal.ThemeDataPath(), sfile);

        // A missing file resets the theme to the all-null default instead of keeping the previous
        // one.
        if (sfile == null || sfile.Trim().Length == 0 || !File.Exists(sfile))
        {
            Theme_Settings = new THEME_PROPERTIES();
            return;
        }
        //Load the themes from disk

        try
        {
            // The theme is built in a local value and published only at the end, so a failure
            // partway through never leaves a half-filled theme in Theme_Settings.
            THEME_PROPERTIES new_theme = new THEME_PROPERTIES();
            XmlDocument xSettings = new XmlDocument();
            xSettings.Load(sfile);

            //get theme name
            XmlNode xNode = xSettings.SelectSingleNode("/theme/name");
            if (xNode != null)
            {
                new_theme.theme_name = xNode.InnerText;
            }

            Hashtable global_theme = new Hashtable();
            //global section
            xNode = xSettings.SelectSingleNode("/theme/global/font_color");
            if (xNode != null)
            {
                global_theme.Add("font_color", xNode.InnerText);
            }
            xNode = xSettings.SelectSingleNode("/theme/global/background_color");
            if (xNode != null)
            {
                global_theme.Add("background_color", xNode.InnerText);
            }
            xNode = xSettings.SelectSingleNode("/theme/global/group_color");
            if (xNode != null)
            {
                global_theme.Add("group_color", xNode.InnerText);
            }
            // An empty table is not stored, which keeps the field null when the file has no global
            // section or none of its three elements.
            if (global_theme.Count > 0)
            {
                new_theme.global = global_theme;
            }

            //marc editor
            Hashtable editor_theme = new Hashtable();
            xNode = xSettings.SelectSingleNode("/theme/marceditor/font_color");
            if (xNode != null)
            {
                editor_theme.Add("font_color", xNode.InnerText);
            }
            xNode = xSettings.SelectSingleNode("/theme/marceditor/background_color");
            if (xNode != null)
            {
                editor_theme.Add("background_color", xNode.InnerText);
            }
            if (editor_theme.Count > 0)
            {
                new_theme.marceditor = editor_theme;
            }

            //overrides
            Hashtable override_items = new Hashtable();
            // Menu and link settings become tables nested inside override_items, keyed by section
            // name.
            Hashtable menu_items = new Hashtable();
            xNode = xSettings.SelectSingleNode("/theme/overrides/menus/font_color");
            if (xNode != null)
            {
                menu_items.Add("font_color", xNode.InnerText);
            }

            xNode = xSettings.SelectSingleNode("/theme/overrides/menus/background_color");
            if (xNode != null)
            {
                menu_items.Add("background_color", xNode.InnerText);
            }

            if (menu_items.Count > 0)
            {
                override_items.Add("menus", menu_items);
            }

            //link label overrides
            Hashtable link_label = new Hashtable();

            xNode = xSettings.SelectSingleNode("/theme/overrides/links/font_color");
            if (xNode != null)
            {
                link_label.Add("font_color", xNode.InnerText);
            }

            xNode = xSettings.SelectSingleNode("/theme/overrides/links/visited_font_color");
            if (xNode != null)
            {
                link_label.Add("visited_font_color", xNode.InnerText);
            }

            xNode = xSettings.SelectSingleNode("/theme/overrides/links/behavior");
            if (xNode != null)
            {
                // Matching ignores case, so "Hover" becomes LinkBehavior.HoverUnderline. Any other
                // text, such as "dotted", is stored as the raw string, so the "behavior" value may
                // be either a LinkBehavior or a string and readers must check its type.
                switch (xNode.InnerText.ToLower())
                {
                    case "always":
                        link_label.Add("behavior", LinkBehavior.AlwaysUnderline);
                        break;
                    case "hover":
                        link_label.Add("behavior", LinkBehavior.HoverUnderline);
                        break;
                    case "none":
                        link_label.Add("behavior", LinkBehavior.NeverUnderline);
                        break;
                    default:
                        link_label.Add("behavior", xNode.InnerText);
                        break;
                }
            }

            if (link_label.Count > 0)
            {
                override_items.Add("links", link_label);
            }



            if (override_items.Count > 0)
            {
                new_theme.overrides = override_items;
            }

            //set theming
            Theme_Settings = new_theme;

        }
        catch (System.Exception excep)
        {
            // A load or parse error is shown in full to the user, and the theme falls back to the
            // all-null default.
            MessageBox.Show(excep.ToString());
            Theme_Settings = new THEME_PROPERTIES();
        }
    }

    //Write Click Stream
    private static string pclickstream = null;

    /// <summary>
    /// Shared by the whole application; fonts added by LoadPrivateFonts stay in it for the life of
    /// the process.
    /// </summary>
    public static System.Drawing.Text.PrivateFontCollection pfc = new System.Drawing.Text.PrivateFontCollection();
    internal static void LoadPrivateFonts()
    {
        //load private fonts if appropriate
        if (Directory.Exists(mglobal.PrivateFontsPath()))
        {
            string[] fonts = Directory.GetFiles(mglobal.PrivateFontsPath());
            int flength = fonts.Length;
            for (int i = 0; i < flength; i++)
            {
                // A file that is not a loadable font makes AddFontFile throw; the empty catch
                // skips it so the remaining files still load.
                try
                {
                    pfc.AddFontFile(fonts[i]);
                }
                catch { }
            }
        }
    }

    //Define global objects
    private static frmMain pfrmMain;
    private static string planguage;
    private static string plang_path;
    private static mglobal pmglobal;
    private static THEME_PROPERTIES pTheme = new THEME_PROPERTIES();

    public static frmMain gfrmMain
    {
        get { return pfrmMain; }
        // Assigning null creates a fresh main form instead of clearing the field, so after any
        // assignment the getter returns a form; before the first assignment it returns null.
        set
        {
            if (value == null)
            {
                pfrmMain = new frmMain();
                return;
            }
            pfrmMain = value;
        }
    }

    public static string gLanguage
    {
        get { return planguage; }
        set { planguage = value; }
    }

    public static string Lang_Path
    {
        get { return plang_path; }
        set { plang_path = value; }
    }

    public static mglobal mglobal
    {
        get { return pmglobal; }
        set { pmglobal = value; }
    }

    private static cxmlini pcxmlini;

    public static cxmlini cxmlini
    {
        get { return pcxmlini; }
        set { pcxmlini = value; }
    }

    private static XmlDocument pobjDoc;

    public static XmlDocument objDoc
    {
        get { return pobjDoc; }
        set { pobjDoc = value; }
    }
}
