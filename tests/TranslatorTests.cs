/*
 * Tests the me_tabbed translator (frmMain) by three routes: a command-line batch run under mono,
 * the window driven through its own controls, and direct calls to ProcessFile, SaveTemplate and
 * LoadTemplate. Each test writes its input into a fresh directory from Helpers.TempDir, runs a
 * translation and compares the whole mnemonic output with text built by Record, where the 008 date
 * comes from Today. Several tests set the static mglobal.gEncoding, so that setting is shared
 * between tests. Window tests call Helpers.StartAsWindow before building a form and set
 * suppress_messages first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using me_tabbed;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

public class TranslatorTests
{
    /// <summary>
    /// Expected records use the platform line ending, so these tests require the translator's
    /// output to end lines the same way.
    /// </summary>
    static readonly string NL = Environment.NewLine;
    /// <summary>
    /// Leader and 008 tail expected when no LDR dialog or template changes them; Book008 follows
    /// the six-digit date on the =008 line.
    /// </summary>
    const string Book = "00000nam  2200000Ia 4500";
    const string Book008 = "s9999||||xx\\||||||||||||||\\||und||";

    static string Today(string format)
    {
        return DateTime.Now.ToString(format);
    }

    /// <summary>
    /// Builds the expected text of one record: the leader line, the control line, one line per
    /// field, then an empty line. For example, Record("L", "=008  x", "=245  a") gives "=LDR  L",
    /// "=008  x" and "=245  a", each followed by NL, and then a final NL.
    /// </summary>
    static string Record(string leader, string control, params string[] fields)
    {
        return "=LDR  " + leader + NL + control + NL + string.Concat(fields.Select(f => f + NL)) + NL;
    }

    static string Write(string dir, string name, string text)
    {
        string path = Path.Combine(dir, name);
        // UTF8Encoding(false) writes no byte order mark, so the file's first bytes are the first
        // field's own text.
        File.WriteAllText(path, text, new UTF8Encoding(false));
        return path;
    }

    [Fact]
    public void Batch_TranslatesTabFileThroughTemplate()
    {
        string dir = Helpers.TempDir();
        // Both template mappings send fields 1 and 2 to tag 245 with the same indicators, and the
        // expected output joins them into one 245 field as $a then $c.
        string src = Write(dir, "books.txt", "Café bleu\tAn author\n");
        string tpl = Write(dir, "books.xml", "<appsettings><template><LDR>" + Book + "</LDR><con_008>" + Book008 +
            "</con_008><b_unimarc>false</b_unimarc></template><mappings>" +
            "<mapping field=\"1\" tag=\"245\" indicators=\"10\" subfield=\"a\" />" +
            "<mapping field=\"2\" tag=\"245\" indicators=\"10\" subfield=\"c\" /></mappings></appsettings>");
        string dest = Path.Combine(dir, "books.mrk");
        string exe = typeof(frmMain).Assembly.Location;
        // Runs the built executable under mono with tab delimiter and UTF-8 flags, returning
        // everything it printed.
        Func<string, string> run = to =>
        {
            ProcessStartInfo start = new ProcessStartInfo("mono",
                "\"" + exe + "\" -s \"" + src + "\" -d \"" + to + "\" -p \"" + tpl + "\" -D tab -E utf8");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process p = Process.Start(start))
            {
                // Standard output is read to the end before WaitForExit, so a full output pipe
                // cannot keep the child process waiting.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        };

        Assert.Contains("Process has completed.", run(dest));
        Assert.Equal(Record(Book, "=008  " + Today("yyMMdd") + Book008, "=245  10$aCafé bleu$cAn author"),
            File.ReadAllText(dest, Encoding.UTF8));

        // A destination that is the source would be emptied: the run stops first.
        Assert.Contains("Destination File not valid", run(src));
        // The source bytes must be unchanged after the rejected run.
        Assert.Equal("Café bleu\tAn author\n", File.ReadAllText(src));
    }

    [Fact]
    public void Window_Process_WritesRecords_AndStopsOnFieldThatIsNotANumber()
    {
        Helpers.StartAsWindow();
        string dir = Helpers.TempDir();
        // The source's second field is empty and is not mapped, so only 245 appears in the record.
        string src = Write(dir, "books.txt", "Café bleu\t\n");
        using (frmMain m = new frmMain())
        {
            m.suppress_messages = true;
            m.Show();
            m.txt_Source.Text = src;
            m.txt_Dest.Text = Path.Combine(dir, "books.mrk");
            m.chk_UTF8.Checked = true;
            m.dgv_Mappings.Rows.Add("1", "245", "00", "a");
            m.cmd_Process.PerformClick();

            Assert.Equal(Record(Book, "=008  " + Today("yyMMdd") + Book008, "=245  00$aCafé bleu"),
                File.ReadAllText(m.txt_Dest.Text, Encoding.UTF8));

            // A new destination name means the File.Exists check cannot be satisfied by the first
            // run's output.
            m.txt_Dest.Text = Path.Combine(dir, "none.mrk");
            // "B" in the field column is not a number, so the run stops and no destination file is
            // written.
            m.dgv_Mappings.Rows.Add("B", "500", "", "a");
            m.cmd_Process.PerformClick();
            Assert.False(File.Exists(m.txt_Dest.Text));
        }
    }

    [Fact]
    public void LdrDialog_SerialAndUnimarc_ReachTheRecords()
    {
        Helpers.StartAsWindow();
        string dir = Helpers.TempDir();
        using (frmMain m = new frmMain())
        {
            m.suppress_messages = true;
            m.Show();
            m.txt_Source.Text = Write(dir, "serials.txt", "A serial\n");
            m.txt_Dest.Text = Path.Combine(dir, "serials.mrk");
            m.dgv_Mappings.Rows.Add("1", "245", "00", "a");
            Button edit = Helpers.Get<Button>(m, "cmd_LDR");

            // Helpers.OnDialog runs the lambda against the dialog opened by clicking the LDR
            // button.
            Helpers.OnDialog(edit.PerformClick, dialog =>
            {
                ComboBox type = Helpers.Get<ComboBox>(dialog, "cmd_type");
                type.SelectedIndex = type.Items.IndexOf("Serial");
                // Setting SelectedIndex from code does not raise SelectionChangeCommitted in
                // WinForms, so the protected OnSelectionChangeCommitted is invoked by reflection
                // to run the form's handler as a user choice would.
                typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(type, new object[] { EventArgs.Empty });
                Helpers.Get<Button>(dialog, "cmd_OK").PerformClick();
            });
            m.cmd_Process.PerformClick();
            // Choosing Serial changes the leader's type byte from m to s and replaces the 008
            // tail.
            Assert.Equal(Record("00000nas  2200000Ia 4500", "=008  " + Today("yyMMdd") + "c99999999xx\\||||||||||||\\\\\\||und||",
                "=245  00$aA serial"), File.ReadAllText(m.txt_Dest.Text));

            Helpers.OnDialog(edit.PerformClick, dialog =>
            {
                // The dialog reopens with Serial kept; ticking checkBox1 turns on UNIMARC output,
                // which swaps the =008 line for a =100 line with an eight-digit date.
                Helpers.Get<CheckBox>(dialog, "checkBox1").Checked = true;
                Helpers.Get<Button>(dialog, "cmd_OK").PerformClick();
            });
            m.cmd_Process.PerformClick();
            // Eleven backslashes follow the "u" after the date.
            Assert.Equal(Record("00000nas  2200000Ia 4500", "=100  \\\\$a" + Today("yyyyMMdd") + "u" + new string('\\', 11) + "y0engy0103\\\\\\\\ba",
                "=245  00$aA serial"), File.ReadAllText(m.txt_Dest.Text));
        }
    }

    [Fact]
    public void Template_SavedThenLoadedIntoFreshWindow_GivesSameRecords()
    {
        string dir = Helpers.TempDir();
        string tpl = Path.Combine(dir, "template.xml");
        mglobal.gEncoding = Encoding.UTF8;
        frmMain first = new frmMain();
        first.gSource = Write(dir, "books.txt", "Title\tSubject\n");
        first.gDest = Path.Combine(dir, "first.mrk");
        // Leader, 008 data, UNIMARC flag and mappings are set on the form directly, without the
        // window or the dialog.
        first.LDR = "LDR  00000nas  2200000Ia 4500";
        first.con_008 = "u\\\\\\\\\\\\\\\\\\\\\\y0engy0103\\\\\\\\ba";
        first.b_unimarc = true;
        first.dgv_Mappings.Rows.Add("1", "245", "10", "a");
        first.dgv_Mappings.Rows.Add("2", "650", " 0", "a");
        first.ProcessFile();
        first.SaveTemplate(tpl);

        // The second form gets only source, destination and the saved template, so identical
        // output shows the template carries every one of those settings.
        frmMain second = new frmMain();
        second.gSource = first.gSource;
        second.gDest = Path.Combine(dir, "second.mrk");
        second.LoadTemplate(tpl);
        second.ProcessFile();

        string records = File.ReadAllText(second.gDest);
        Assert.Equal(File.ReadAllText(first.gDest), records);
        Assert.Contains("=100  \\\\$a", records);
        // A space in the indicators column, as in " 0", is written as a backslash.
        Assert.Contains("=650  \\0$aSubject", records);
    }

    [Fact]
    public void Excel_FirstSheet_GivesTextNumberFormulaValueAndDateTime()
    {
        string dir = Helpers.TempDir();
        string xlsx = Path.Combine(dir, "books.xlsx");
        XSSFWorkbook book = new XSSFWorkbook();
        IRow row = book.CreateSheet("Books").CreateRow(0);
        row.CreateCell(0).SetCellValue("Excel title");
        row.CreateCell(1).SetCellValue(42);
        row.CreateCell(2).SetCellFormula("B1*2");
        ICell when = row.CreateCell(3);
        when.SetCellValue(new DateTime(2026, 12, 14, 9, 5, 0));
        when.CellStyle = book.CreateCellStyle();
        when.CellStyle.DataFormat = book.CreateDataFormat().GetFormat("yyyy-mm-dd h:mm");
        using (FileStream fs = File.Create(xlsx))
        {
            book.Write(fs);
        }
        // Reading a formula's value keeps the formula in the workbook.
        Assert.Equal("84", row.GetCell(2).GetFormattedCellValue(book.GetCreationHelper().CreateFormulaEvaluator()));
        Assert.Equal("B1*2", row.GetCell(2).CellFormula);

        mglobal.gEncoding = Encoding.UTF8;
        frmMain m = new frmMain();
        m.gSource = xlsx;
        m.gDest = Path.Combine(dir, "books.mrk");
        m.dgv_Mappings.Rows.Add("1", "245", "00", "a");
        m.dgv_Mappings.Rows.Add("2", "300", "", "a");
        m.dgv_Mappings.Rows.Add("3", "500", "", "a");
        m.dgv_Mappings.Rows.Add("4", "518", "", "a");
        m.ProcessFile();

        // The number is expected as "42", the formula as its value 84 (42 × 2), and the date in
        // the cell's own format, with an unpadded hour.
        Assert.Equal(Record(Book, "=008  " + Today("yyMMdd") + Book008, "=245  00$aExcel title", "=300  \\\\$a42", "=500  \\\\$a84",
            "=518  \\\\$a2026-12-14 9:05"), File.ReadAllText(m.gDest));
    }

    [Fact]
    public void Rules_QualifierSharedTagEmptyValueControlField()
    {
        string dir = Helpers.TempDir();
        mglobal.gEncoding = Encoding.UTF8;
        frmMain m = new frmMain();
        // The quote qualifier keeps the comma inside "Smith, John" as part of field 1; the second
        // line has only empty fields.
        m.gSource = Write(dir, "books.csv", "\"Smith, John\",Title one,,ctrl1,An author\n,,,,\n");
        m.gDest = Path.Combine(dir, "books.mrk");
        m.gDelimiter = ",";
        m.gQual = "\"";
        m.dgv_Mappings.Rows.Add("4", "001", "", "");
        m.dgv_Mappings.Rows.Add("1", "100", "1", "a");
        m.dgv_Mappings.Rows.Add("2", "245", "10", "a");
        m.dgv_Mappings.Rows.Add("3", "500", "", "a");
        m.dgv_Mappings.Rows.Add("5", "245", "10", "c");

        // ProcessFile returns 1: the all-empty second line adds no record to the file.
        Assert.Equal(1, m.ProcessFile());
        // Empty field 3 produces no 500 line; the 001 mapping with no indicators or subfield gives
        // a control field; the single indicator "1" is padded with a backslash; and the two 245
        // mappings join as $a then $c even though the 500 mapping lies between them.
        Assert.Equal(Record(Book, "=008  " + Today("yyMMdd") + Book008,
            "=001  ctrl1", "=100  1\\$aSmith, John", "=245  10$aTitle one$cAn author"), File.ReadAllText(m.gDest));
    }
}
