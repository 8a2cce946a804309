/*
 * Tests how cxmlini reads, saves and deletes XML settings, how cglobal.LoadTheme parses theme
 * files, how SizeLabels applies a theme's colours to frmMain's labels, and what
 * MyException.DisplayMessage writes. Each test writes its own files into a fresh folder from
 * Helpers.TempDir. Tests that use cglobal.mglobal call Helpers.StartAsWindow first. Theme state
 * lives in cglobal's static fields, so it carries over from one test to the next.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// font_name is present but empty, so the test can check the fallback for empty values.
    /// </summary>
    const string Config = "<appsettings><settings><font_size>12</font_size><font_name></font_name></settings></appsettings>";

    static string NodeText(string path, string xpath)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(path);
        XmlNode node = doc.SelectSingleNode(xpath);
        return node == null ? null : node.InnerText;
    }

    [Fact]
    public void GetSettings_ReadsValue_AndFallsBackToDefault()
    {
        string path = Path.Combine(Helpers.TempDir(), "config.xml");
        File.WriteAllText(path, Config);
        cxmlini ini = new cxmlini();
        string value = "";

        Assert.True(ini.GetSettings(path, "settings", "font_size", "10", ref value));
        Assert.Equal("12", value);
        // An empty value gives the default and still counts as read.
        Assert.True(ini.GetSettings(path, "settings", "font_name", "Arial", ref value));
        Assert.Equal("Arial", value);
        // A key absent from the section returns false and still yields the default.
        Assert.False(ini.GetSettings(path, "settings", "visual_theme", "0", ref value));
        Assert.Equal("0", value);
        value = "kept";
        // A missing file returns false and leaves value unchanged, unlike a missing key.
        Assert.False(ini.GetSettings(path + ".missing", "settings", "font_size", "10", ref value));
        Assert.Equal("kept", value);
    }

    [Fact]
    public void SaveSettings_UpdatesOrAddsNode_AndRefusesMissingParent()
    {
        // The globals that subMain.Main sets are in place before any save, because the failure
        // case below opens a message box.
        Helpers.StartAsWindow();
        string path = Path.Combine(Helpers.TempDir(), "config.xml");
        File.WriteAllText(path, Config);
        cxmlini ini = new cxmlini();

        Assert.True(ini.SaveSettings(path, "settings", "font_size", "14"));
        // visual_theme is not in Config, so this save adds a new node.
        Assert.True(ini.SaveSettings(path, "settings", "visual_theme", "dark.xml"));
        Assert.Equal("14", NodeText(path, "/appsettings/settings/font_size"));
        Assert.Equal("dark.xml", NodeText(path, "/appsettings/settings/visual_theme"));

        // A missing parent is reported in a message box, which the user closes.
        bool saved = true;
        string shown = null;
        // OnDialog's timer closes the message box, which lets SaveSettings return so that saved
        // can be checked.
        Helpers.OnDialog(() => saved = ini.SaveSettings(path, "nowhere", "font_size", "8"),
            dialog => { shown = dialog.Text; dialog.Close(); });
        Assert.False(saved);
        Assert.NotNull(shown);
        // The refused save must not create the missing section.
        Assert.Null(NodeText(path, "/appsettings/nowhere"));
    }

    [Fact]
    public void DeleteSettings_RemovesNode()
    {
        string path = Path.Combine(Helpers.TempDir(), "config.xml");
        File.WriteAllText(path, Config);

        Assert.True(new cxmlini().DeleteSettings(path, "settings", "font_size"));
        Assert.Null(NodeText(path, "/appsettings/settings/font_size"));
        // Only the named node is removed; its sibling stays.
        Assert.NotNull(NodeText(path, "/appsettings/settings/font_name"));
    }

    [Fact]
    public void LoadTheme_LeavesAbsentSectionsNull_AndReadsLinkBehaviour()
    {
        Helpers.StartAsWindow();
        string dir = Helpers.TempDir();
        string path = Path.Combine(dir, "plain.xml");
        File.WriteAllText(path, "<theme><name>Plain</name><global><font_color>#000000</font_color></global></theme>");

        cglobal.LoadTheme(path);
        Assert.Equal("Plain", cglobal.Theme_Settings.theme_name);
        Assert.Equal("#000000", cglobal.Theme_Settings.global["font_color"]);
        Assert.Null(cglobal.Theme_Settings.marceditor);
        Assert.Null(cglobal.Theme_Settings.overrides);

        // Behaviour words map to LinkBehavior values regardless of letter case, so HOVER gives
        // HoverUnderline; an unknown word is kept as its string.
        string[] words = { "always", "HOVER", "none", "blink" };
        object[] expected = { LinkBehavior.AlwaysUnderline, LinkBehavior.HoverUnderline, LinkBehavior.NeverUnderline, "blink" };
        for (int i = 0; i < words.Length; i++)
        {
            File.WriteAllText(path, "<theme><overrides><links><behavior>" + words[i] + "</behavior></links></overrides></theme>");
            cglobal.LoadTheme(path);
            // Each load replaces Theme_Settings entirely, so the Plain theme's global section is
            // gone.
            Assert.Null(cglobal.Theme_Settings.global);
            Assert.Equal(expected[i], ((Hashtable)cglobal.Theme_Settings.overrides["links"])["behavior"]);
        }

        cglobal.LoadTheme(Path.Combine(dir, "missing.xml"));
        Assert.Null(cglobal.Theme_Settings.overrides);
    }

    [Fact]
    public void Theme_LackingGlobalColours_StillThemesMenusAndLabels()
    {
        Helpers.StartAsWindow();
        string path = Path.Combine(Helpers.TempDir(), "theme.xml");
        using (me_tabbed.frmMain m = new me_tabbed.frmMain())
        {
            File.WriteAllText(path, "<theme><overrides><menus><font_color>#FF0000</font_color></menus></overrides></theme>");
            cglobal.LoadTheme(path);
            // This theme has menu overrides but no global colours; this part passes if building
            // the renderer and sizing the labels throw nothing.
            new CustomProfessionalRenderer();
            cglobal.mglobal.SizeLabels((Control)m, true);

            File.WriteAllText(path, "<theme><global><font_color>#0000FF</font_color></global></theme>");
            cglobal.LoadTheme(path);
            cglobal.mglobal.SizeLabels((Control)m, true);
            // #0000FF reaches label1 as ARGB 0, 0, 255. ToArgb compares the colours by value
            // rather than by name.
            Assert.Equal(System.Drawing.Color.FromArgb(0, 0, 255).ToArgb(), Helpers.Get<Label>(m, "label1").ForeColor.ToArgb());
        }
        // Loading a missing file leaves overrides null, as the test above checks, so this test's
        // colours don't carry into later tests.
        cglobal.LoadTheme(Path.Combine(Path.GetDirectoryName(path), "missing.xml"));
    }

    [Fact]
    public void DisplayMessage_ShowsInnerException()
    {
        Exception ex = new InvalidOperationException("outer fault", new IOException("inner fault"));

        string text = MyException.DisplayMessage(ex);

        Assert.Contains("Message: outer fault", text);
        Assert.Contains("Inner Exception:", text);
        Assert.Contains("Message: inner fault", text);
        // An exception with no InnerException gets no inner section.
        Assert.DoesNotContain("Inner Exception:", MyException.DisplayMessage(new Exception("alone")));
    }
}
