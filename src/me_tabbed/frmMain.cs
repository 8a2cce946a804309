/*
 * Turns each row of a delimited text file, of a workbook's first sheet or of an Access database's
 * first user table into one record in MARC mnemonic text, following the grid's mappings from
 * source columns to fields. cmd_Process_Click copies the boxes into the g-fields and checks the
 * paths and mappings. It then calls ProcessFile, which stamps the dated 008 or 100 line once,
 * pulls rows lazily through ReadRows and hands each non-blank row to WriteRecord. LoadTemplate and
 * SaveTemplate round-trip LDR, con_008, b_unimarc and the grid through one XML file. ProcessFile
 * reads only the g-fields, LDR, con_008, b_unimarc, mglobal.gEncoding and the grid, never the text
 * boxes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using NPOI.SS.UserModel;

namespace me_tabbed
{
  /// <summary>
  /// The main window. It holds the source, save file, delimiter, qualifier and the mappings from
  /// source columns to MARC fields, and turns each source row into one record in MARC mnemonic
  /// text. subMain also drives it, unseen, in batch mode.
  /// </summary>
  public class frmMain : System.Windows.Forms.Form
  {
    // Set in batch mode, where no message box may open.
    public bool suppress_messages = false;
    /// <summary>
    /// Only the extension of this path picks the reader in ReadRows.
    /// </summary>
    public string gSource = "";
    /// <summary>
    /// ProcessFile overwrites this file rather than appending to it.
    /// </summary>
    public string gDest = "";
    // Blank means no qualifier; "tab", in any case, is the tab character.
    public string gQual = "";
    /// <summary>
    /// Any value other than "tab" is used literally and may be several characters long; a blank
    /// delimiter leaves each line as a single value.
    /// </summary>
    public string gDelimiter = "tab";
    // The leader carries its "LDR" tag and two spaces, as frmldr stores it; con_008 leaves out
    // the six characters of "date entered", which are stamped when the records are written.
    public string LDR = "LDR  00000nam  2200000Ia 4500";
    /// <summary>
    /// Each "\\" in the literal is one backslash, which stands for a blank in mnemonic text. The
    /// body is 34 characters, so the six-digit date stamped in front of it makes a 40-character
    /// 008.
    /// </summary>
    public string con_008 = "s9999||||xx\\||||||||||||||\\||und||";
    /// <summary>
    /// When set, ProcessFile writes a =100 field with $a in place of the =008; templates save and
    /// load this flag.
    /// </summary>
    public bool b_unimarc = false;

    private System.ComponentModel.Container components = null;
    private System.Windows.Forms.Label label1;
    internal System.Windows.Forms.TextBox txt_Source;
    private System.Windows.Forms.Button cmd_Source;
    private System.Windows.Forms.Label label2;
    internal System.Windows.Forms.TextBox txt_Dest;
    private System.Windows.Forms.Button cmd_Dest;
    private System.Windows.Forms.Label label3;
    internal System.Windows.Forms.ComboBox cbo_Delimiter;
    private System.Windows.Forms.Label label4;
    internal System.Windows.Forms.ComboBox cbo_Qualifier;
    internal System.Windows.Forms.CheckBox chk_UTF8;
    private System.Windows.Forms.Label label5;
    internal System.Windows.Forms.DataGridView dgv_Mappings;
    private System.Windows.Forms.DataGridViewTextBoxColumn col_Field;
    private System.Windows.Forms.DataGridViewTextBoxColumn col_Tag;
    private System.Windows.Forms.DataGridViewTextBoxColumn col_Indicators;
    private System.Windows.Forms.DataGridViewTextBoxColumn col_Subfield;
    private System.Windows.Forms.Button cmd_OpenTemplate;
    private System.Windows.Forms.Button cmd_SaveTemplate;
    private System.Windows.Forms.Button cmd_LDR;
    internal System.Windows.Forms.Button cmd_Process;
    private System.Windows.Forms.Button cmd_Close;

    public frmMain()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.label1 = new System.Windows.Forms.Label();
      this.txt_Source = new System.Windows.Forms.TextBox();
      this.cmd_Source = new System.Windows.Forms.Button();
      this.label2 = new System.Windows.Forms.Label();
      this.txt_Dest = new System.Windows.Forms.TextBox();
      this.cmd_Dest = new System.Windows.Forms.Button();
      this.label3 = new System.Windows.Forms.Label();
      this.cbo_Delimiter = new System.Windows.Forms.ComboBox();
      this.label4 = new System.Windows.Forms.Label();
      this.cbo_Qualifier = new System.Windows.Forms.ComboBox();
      this.chk_UTF8 = new System.Windows.Forms.CheckBox();
      this.label5 = new System.Windows.Forms.Label();
      this.dgv_Mappings = new System.Windows.Forms.DataGridView();
      this.col_Field = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.col_Tag = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.col_Indicators = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.col_Subfield = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.cmd_OpenTemplate = new System.Windows.Forms.Button();
      this.cmd_SaveTemplate = new System.Windows.Forms.Button();
      this.cmd_LDR = new System.Windows.Forms.Button();
      this.cmd_Process = new System.Windows.Forms.Button();
      this.cmd_Close = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.dgv_Mappings)).BeginInit();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(16, 19);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(90, 23);
      this.label1.TabIndex = 0;
      this.label1.Text = "Source File";
      // 
      // txt_Source
      // 
      this.txt_Source.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this.txt_Source.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.txt_Source.Location = new System.Drawing.Point(120, 16);
      this.txt_Source.Name = "txt_Source";
      this.txt_Source.Size = new System.Drawing.Size(444, 29);
      this.txt_Source.TabIndex = 1;
      // 
      // cmd_Source
      // 
      this.cmd_Source.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.cmd_Source.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.cmd_Source.Location = new System.Drawing.Point(574, 14);
      this.cmd_Source.Name = "cmd_Source";
      this.cmd_Source.Size = new System.Drawing.Size(50, 32);
      this.cmd_Source.TabIndex = 2;
      this.cmd_Source.Text = "...";
      this.cmd_Source.Click += new System.EventHandler(this.cmd_Source_Click);
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(16, 59);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(75, 23);
      this.label2.TabIndex = 3;
      this.label2.Text = "Save File";
      // 
      // txt_Dest
      // 
      this.txt_Dest.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this.txt_Dest.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.txt_Dest.Location = new System.Drawing.Point(120, 56);
      this.txt_Dest.Name = "txt_Dest";
      this.txt_Dest.Size = new System.Drawing.Size(444, 29);
      this.txt_Dest.TabIndex = 4;
      // 
      // cmd_Dest
      // 
      this.cmd_Dest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.cmd_Dest.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.cmd_Dest.Location = new System.Drawing.Point(574, 54);
      this.cmd_Dest.Name = "cmd_Dest";
      this.cmd_Dest.Size = new System.Drawing.Size(50, 32);
      this.cmd_Dest.TabIndex = 5;
      this.cmd_Dest.Text = "...";
      this.cmd_Dest.Click += new System.EventHandler(this.cmd_Dest_Click);
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(16, 99);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(80, 23);
      this.label3.TabIndex = 6;
      this.label3.Text = "Delimiter";
      // 
      // cbo_Delimiter
      // 
      this.cbo_Delimiter.Items.AddRange(new object[] {
            "tab",
            ",",
            ";",
            "|"});
      this.cbo_Delimiter.Location = new System.Drawing.Point(120, 96);
      this.cbo_Delimiter.Name = "cbo_Delimiter";
      this.cbo_Delimiter.Size = new System.Drawing.Size(100, 29);
      this.cbo_Delimiter.TabIndex = 7;
      this.cbo_Delimiter.Text = "tab";
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(240, 99);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(80, 23);
      this.label4.TabIndex = 8;
      this.label4.Text = "Qualifier";
      // 
      // cbo_Qualifier
      // 
      this.cbo_Qualifier.Items.AddRange(new object[] {
            "\"",
            "'"});
      this.cbo_Qualifier.Location = new System.Drawing.Point(330, 96);
      this.cbo_Qualifier.Name = "cbo_Qualifier";
      this.cbo_Qualifier.Size = new System.Drawing.Size(80, 29);
      this.cbo_Qualifier.TabIndex = 9;
      // 
      // chk_UTF8
      // 
      this.chk_UTF8.AutoSize = true;
      this.chk_UTF8.Location = new System.Drawing.Point(440, 97);
      this.chk_UTF8.Name = "chk_UTF8";
      this.chk_UTF8.Size = new System.Drawing.Size(80, 27);
      this.chk_UTF8.TabIndex = 10;
      this.chk_UTF8.Text = "UTF-8";
      this.chk_UTF8.UseVisualStyleBackColor = true;
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(16, 139);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(85, 23);
      this.label5.TabIndex = 11;
      this.label5.Text = "Mappings";
      // 
      // col_Field
      // 
      this.col_Field.HeaderText = "Field";
      this.col_Field.Name = "col_Field";
      // 
      // col_Tag
      // 
      this.col_Tag.HeaderText = "Tag";
      this.col_Tag.Name = "col_Tag";
      // 
      // col_Indicators
      // 
      this.col_Indicators.HeaderText = "Indicators";
      this.col_Indicators.Name = "col_Indicators";
      // 
      // col_Subfield
      // 
      this.col_Subfield.HeaderText = "Subfield";
      this.col_Subfield.Name = "col_Subfield";
      // 
      // dgv_Mappings
      // 
      this.dgv_Mappings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this.dgv_Mappings.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
      this.dgv_Mappings.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.col_Field,
            this.col_Tag,
            this.col_Indicators,
            this.col_Subfield});
      this.dgv_Mappings.Location = new System.Drawing.Point(16, 168);
      this.dgv_Mappings.Name = "dgv_Mappings";
      this.dgv_Mappings.Size = new System.Drawing.Size(608, 220);
      this.dgv_Mappings.TabIndex = 12;
      // 
      // cmd_OpenTemplate
      // 
      this.cmd_OpenTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.cmd_OpenTemplate.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.cmd_OpenTemplate.Location = new System.Drawing.Point(16, 400);
      this.cmd_OpenTemplate.Name = "cmd_OpenTemplate";
      this.cmd_OpenTemplate.Size = new System.Drawing.Size(136, 32);
      this.cmd_OpenTemplate.TabIndex = 13;
      this.cmd_OpenTemplate.Text = "Open Template";
      this.cmd_OpenTemplate.Click += new System.EventHandler(this.cmd_OpenTemplate_Click);
      // 
      // cmd_SaveTemplate
      // 
      this.cmd_SaveTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.cmd_SaveTemplate.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.cmd_SaveTemplate.Location = new System.Drawing.Point(158, 400);
      this.cmd_SaveTemplate.Name = "cmd_SaveTemplate";
      this.cmd_SaveTemplate.Size = new System.Drawing.Size(136, 32);
      this.cmd_SaveTemplate.TabIndex = 14;
      this.cmd_SaveTemplate.Text = "Save Template";
      this.cmd_SaveTemplate.Click += new System.EventHandler(this.cmd_SaveTemplate_Click);
      // 
      // cmd_LDR
      // 
      this.cmd_LDR.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.cmd_LDR.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.cmd_LDR.Location = new System.Drawing.Point(300, 400);
      this.cmd_LDR.Name = "cmd_LDR";
      this.cmd_LDR.Size = new System.Drawing.Size(136, 32);
      this.cmd_LDR.TabIndex = 15;
      this.cmd_LDR.Text = "Edit LDR/008";
      this.cmd_LDR.Click += new System.EventHandler(this.cmd_LDR_Click);
      // 
      // cmd_Process
      // 
      this.cmd_Process.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.cmd_Process.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.cmd_Process.Location = new System.Drawing.Point(450, 400);
      this.cmd_Process.Name = "cmd_Process";
      this.cmd_Process.Size = new System.Drawing.Size(84, 32);
      this.cmd_Process.TabIndex = 16;
      this.cmd_Process.Text = "Process";
      this.cmd_Process.Click += new System.EventHandler(this.cmd_Process_Click);
      // 
      // cmd_Close
      // 
      this.cmd_Close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.cmd_Close.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.cmd_Close.Location = new System.Drawing.Point(540, 400);
      this.cmd_Close.Name = "cmd_Close";
      this.cmd_Close.Size = new System.Drawing.Size(84, 32);
      this.cmd_Close.TabIndex = 17;
      this.cmd_Close.Text = "Close";
      this.cmd_Close.Click += new System.EventHandler(this.cmd_Close_Click);
      // 
      // frmMain
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.ClientSize = new System.Drawing.Size(640, 448);
      this.Controls.Add(this.cmd_Close);
      this.Controls.Add(this.cmd_Process);
      this.Controls.Add(this.cmd_LDR);
      this.Controls.Add(this.cmd_SaveTemplate);
      this.Controls.Add(this.cmd_OpenTemplate);
      this.Controls.Add(this.dgv_Mappings);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.chk_UTF8);
      this.Controls.Add(this.cbo_Qualifier);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.cbo_Delimiter);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.cmd_Dest);
      this.Controls.Add(this.txt_Dest);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.cmd_Source);
      this.Controls.Add(this.txt_Source);
      this.Controls.Add(this.label1);
      this.Font = new System.Drawing.Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.Name = "frmMain";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Delimited Text Translator";
      this.Load += new System.EventHandler(this.frmMain_Load);
      ((System.ComponentModel.ISupportInitialize)(this.dgv_Mappings)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    private void frmMain_Load(object sender, EventArgs e)
    {
      cglobal.mglobal.SizeLabels(this);
    }

    private void cmd_Source_Click(object sender, EventArgs e)
    {
      string sFile = cglobal.mglobal.OpenFile("", mglobal.T_FILTER, ".txt", "Source File");
      if (sFile.Length > 0)
      {
        txt_Source.Text = sFile;
      }
    }

    private void cmd_Dest_Click(object sender, EventArgs e)
    {
      string sFile = cglobal.mglobal.SaveFile("", mglobal.M_FILTER, ".mrk", "Save File");
      if (sFile.Length > 0)
      {
        txt_Dest.Text = sFile;
      }
    }

    private void cmd_OpenTemplate_Click(object sender, EventArgs e)
    {
      string sFile = cglobal.mglobal.OpenFile("", mglobal.X_FILTER, ".xml", "Open Template");
      if (sFile.Length > 0)
      {
        LoadTemplate(sFile);
      }
    }

    private void cmd_SaveTemplate_Click(object sender, EventArgs e)
    {
      string sFile = cglobal.mglobal.SaveFile("", mglobal.X_FILTER, ".xml", "Save Template");
      if (sFile.Length > 0)
      {
        SaveTemplate(sFile);
      }
    }

    private void cmd_LDR_Click(object sender, EventArgs e)
    {
      // The dialog writes its values back through objParent when OK is pressed.
      frmldr f = new frmldr();
      f.objParent = this;
      // The dialog gets the leader without its five-character "LDR  " prefix, the same form that
      // templates store.
      f.txt_LDR.Text = LDR.Substring(5);
      f.txt_008.Text = con_008;
      f.ShowDialog(this);
    }

    private void cmd_Close_Click(object sender, EventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Copies the boxes into the batch fields, checks the files and the mappings, then writes the
    /// records. An exception from ProcessFile goes on to subMain's thread exception handler.
    /// </summary>
    private void cmd_Process_Click(object sender, EventArgs e)
    {
      gSource = txt_Source.Text;
      gDest = txt_Dest.Text;
      gDelimiter = cbo_Delimiter.Text;
      gQual = cbo_Qualifier.Text;
      // Both ReadText and the writer in ProcessFile use this encoding; when the box is unchecked
      // it is code page 1252.
      mglobal.gEncoding = chk_UTF8.Checked ? Encoding.UTF8 : Encoding.GetEncoding(1252);

      // Nothing is written when ValidateInput rejects the paths.
      if (!cglobal.mglobal.ValidateInput(gSource, gDest, !suppress_messages))
      {
        return;
      }

      List<string[]> maps = GetMappings();
      for (int i = 0; i < maps.Count; i++)
      {
        // Every Field must pass IsNumeric before any file is opened, because WriteRecord parses it
        // with int.Parse; the row number in the message counts from 1.
        if (!cglobal.mglobal.IsNumeric(maps[i][0]))
        {
          if (!suppress_messages)
          {
            cglobal.mglobal.RaiseError("Mapping row " + (i + 1) + ": Field must be the number of a source column, from 1.");
          }
          return;
        }
      }

      int count = ProcessFile();
      if (!suppress_messages)
      {
        cglobal.mglobal.RaiseMessage(count + " records written to " + gDest);
      }
    }

    /// <summary>
    /// The grid's mappings, in order, as Field, Tag, Indicators and Subfield. Indicators keep
    /// their spaces, which stand for blanks.
    /// </summary>
    private List<string[]> GetMappings()
    {
      List<string[]> maps = new List<string[]>();
      foreach (DataGridViewRow row in dgv_Mappings.Rows)
      {
        // The grid's empty new-entry row is not a mapping.
        if (row.IsNewRow)
        {
          continue;
        }
        // Convert.ToString turns an empty cell's null into "", so a blank Tag or Subfield becomes
        // an empty string rather than an exception.
        maps.Add(new string[] {
          Convert.ToString(row.Cells[0].Value).Trim(),
          Convert.ToString(row.Cells[1].Value).Trim(),
          Convert.ToString(row.Cells[2].Value),
          Convert.ToString(row.Cells[3].Value).Trim()});
      }
      return maps;
    }

    /// <summary>
    /// Reads a template written by SaveTemplate: the leader, the 008 (or UNIMARC 100) body and
    /// the mappings, which replace the grid's. Values missing from the file keep their current
    /// ones.
    /// </summary>
    public void LoadTemplate(string sPath)
    {
      cxmlini ini = new cxmlini();
      string sValue = "";
      // An absent or empty LDR element falls back to the current leader without its prefix, so the
      // prefix is added back in either case.
      ini.GetSettings(sPath, "template", "LDR", LDR.Substring(5), ref sValue);
      LDR = "LDR  " + sValue;
      ini.GetSettings(sPath, "template", "con_008", con_008, ref sValue);
      con_008 = sValue;
      ini.GetSettings(sPath, "template", "b_unimarc", b_unimarc.ToString(), ref sValue);
      // Only "true", in any letter case, turns UNIMARC on; any other text turns it off.
      b_unimarc = sValue.ToLower() == "true";

      XmlDocument objXML = new XmlDocument();
      objXML.Load(sPath);
      // The grid is cleared first, so a template with no mapping elements leaves it empty.
      dgv_Mappings.Rows.Clear();
      foreach (XmlElement xMap in objXML.SelectNodes("/appsettings/mappings/mapping"))
      {
        dgv_Mappings.Rows.Add(xMap.GetAttribute("field"), xMap.GetAttribute("tag"),
          xMap.GetAttribute("indicators"), xMap.GetAttribute("subfield"));
      }
    }

    internal void SaveTemplate(string sPath)
    {
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Indent = true;
      using (XmlWriter w = XmlWriter.Create(sPath, settings))
      {
        w.WriteStartElement("appsettings");
        w.WriteStartElement("template");
        w.WriteElementString("LDR", LDR.Substring(5));
        w.WriteElementString("con_008", con_008);
        w.WriteElementString("b_unimarc", b_unimarc ? "true" : "false");
        w.WriteEndElement();
        w.WriteStartElement("mappings");
        foreach (string[] map in GetMappings())
        {
          w.WriteStartElement("mapping");
          w.WriteAttributeString("field", map[0]);
          w.WriteAttributeString("tag", map[1]);
          w.WriteAttributeString("indicators", map[2]);
          w.WriteAttributeString("subfield", map[3]);
          w.WriteEndElement();
        }
        w.WriteEndElement();
        w.WriteEndElement();
      }
    }

    /// <summary>
    /// Writes one record in gDest for each source row that holds a value, in mglobal.gEncoding,
    /// and returns how many it wrote.
    /// </summary>
    public int ProcessFile()
    {
      // The mappings are read once and shared by every record of the run.
      List<string[]> maps = GetMappings();
      // The date entered is stamped once, so every record of a run carries the same one. UNIMARC's
      // 100 $a takes it as yyyyMMdd, then the 28 characters of the body.
      string sDatedLine = b_unimarc
        ? "=100  \\\\$a" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + con_008
        : "=008  " + DateTime.Now.ToString("yyMMdd", CultureInfo.InvariantCulture) + con_008;
      int count = 0;
      // Passing false truncates any existing gDest. The using block closes the writer even when a
      // reader throws partway through.
      using (StreamWriter writer = new StreamWriter(gDest, false, mglobal.gEncoding))
      {
        // ReadRows is lazy, so the source is opened only here, after gDest has been created, and
        // rows are read one at a time as records are written.
        foreach (string[] values in ReadRows())
        {
          // A row whose values are all empty or whitespace is skipped and not counted; a
          // zero-length row counts as blank too, because TrueForAll is true on an empty array.
          if (Array.TrueForAll(values, v => v.Trim().Length == 0))
          {
            continue;
          }
          WriteRecord(writer, sDatedLine, values, maps);
          count++;
        }
      }
      return count;
    }

    private void WriteRecord(StreamWriter writer, string sDatedLine, string[] values, List<string[]> maps)
    {
      // Each record is the leader, then the shared dated line, then the fields, and it ends with
      // the blank line written below.
      writer.WriteLine("=" + LDR);
      writer.WriteLine(sDatedLine);

      // Mappings with the same tag and indicators share one field, placed where the first of them
      // stands; control fields (001 to 009) carry the bare value, one field each.
      List<string> heads = new List<string>();
      List<StringBuilder> bodies = new List<StringBuilder>();
      foreach (string[] map in maps)
      {
        // Field counts from 1. A value of 0 or below, or one past the row's last value, gives an
        // empty value rather than an error; for example, Field 3 on a two-value row gives index 2,
        // which is out of range.
        int index = int.Parse(map[0]) - 1;
        string sValue = (index >= 0 && index < values.Length) ? values[index].Trim() : "";
        string tag = map[1];
        // Only 001 to 009 are control fields; 000, and any tag that isn't three characters long,
        // is treated as a data field.
        bool bControl = tag.Length == 3 && tag.StartsWith("00") && tag[2] >= '1' && tag[2] <= '9';
        // Indicators are padded to two characters and their spaces become backslashes. For
        // example, tag 245 with indicators "1" gives "=245  1\", and a control tag gives a bare
        // "=001  ".
        string head = "=" + tag + "  " + (bControl ? "" : map[2].PadRight(2).Replace(' ', '\\'));
        // A control field always opens a new entry, so two mappings to 001 give two 001 lines. A
        // data field joins the first entry with the same head; for example, 245 10 $a from column
        // 1 and 245 10 $b from column 2 make a single "=24510$a…$b…" line.
        int pos = bControl ? -1 : heads.IndexOf(head);
        if (pos < 0)
        {
          heads.Add(head);
          bodies.Add(new StringBuilder());
          pos = heads.Count - 1;
        }
        // An empty value adds nothing, but its head keeps its place. A later non-empty mapping
        // with the same head still lands in that earlier position.
        if (sValue.Length > 0)
        {
          bodies[pos].Append((bControl ? "" : "$" + map[3]) + sValue);
        }
      }

      for (int i = 0; i < heads.Count; i++)
      {
        // A head whose values were all empty produces no line.
        if (bodies[i].Length > 0)
        {
          writer.WriteLine(heads[i] + bodies[i].ToString());
        }
      }
      writer.WriteLine("");
    }

    /// <summary>
    /// The source's rows as arrays of values: spreadsheets through NPOI, Access databases through
    /// ExcelDb's OLE DB connection, and any other file as delimited text.
    /// </summary>
    private IEnumerable<string[]> ReadRows()
    {
      // A .csv file, or a file with no extension, is read as delimited text.
      string ext = Path.GetExtension(gSource).ToLower();
      if (ext == ".xls" || ext == ".xlsx")
      {
        return ReadWorkbook();
      }
      if (ext == ".mdb" || ext == ".accdb")
      {
        return ReadDatabase();
      }
      return ReadText();
    }

    private IEnumerable<string[]> ReadWorkbook()
    {
      using (FileStream fs = new FileStream(gSource, FileMode.Open, FileAccess.Read))
      {
        IWorkbook book = WorkbookFactory.Create(fs);
        IFormulaEvaluator eval = book.GetCreationHelper().CreateFormulaEvaluator();
        // Only the first sheet is read.
        ISheet sheet = book.GetSheetAt(0);
        // LastRowNum is the index of the last row, hence the <=. Rows absent from the sheet come
        // back null and are skipped rather than yielded as blank rows.
        for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
        {
          IRow row = sheet.GetRow(r);
          if (row == null)
          {
            continue;
          }
          // LastCellNum is one past the last cell's index and is -1 for a row with no cells, so
          // Math.Max holds the length at zero; ProcessFile then skips that row as blank.
          string[] values = new string[Math.Max((int)row.LastCellNum, 0)];
          for (int c = 0; c < values.Length; c++)
          {
            values[c] = row.GetCell(c).GetFormattedCellValue(eval);
          }
          yield return values;
        }
        // The using block still disposes the stream if enumeration stops before this line is
        // reached.
        book.Close();
      }
    }

    private IEnumerable<string[]> ReadDatabase()
    {
      ExcelDb db = new ExcelDb();
      db.ExcelConnect(gSource);
      // ExcelRead's own lookup keeps only worksheet names (ending in "$"), so name the
      // database's first user table; the "TABLE" restriction leaves out the system tables.
      db.SheetName = db.ExcelConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,
        new object[] { null, null, null, "TABLE" }).Rows[0]["TABLE_NAME"].ToString();
      OleDbDataReader reader = db.ExcelRead();
      try
      {
        // Each row the reader returns is yielded, in reader order.
        while (reader.Read())
        {
          string[] values = new string[reader.FieldCount];
          for (int c = 0; c < values.Length; c++)
          {
            // Convert.ToString turns DBNull into "", so null columns read as blank values.
            values[c] = Convert.ToString(reader.GetValue(c));
          }
          yield return values;
        }
      }
      finally
      {
        // The finally block runs when the loop ends and also when the enumerator is disposed
        // early, so the reader and the connection are closed in both cases.
        reader.Close();
        db.ExcelClose();
      }
    }

    private IEnumerable<string[]> ReadText()
    {
      // "tab", in any letter case, becomes the tab character.
      string delimiter = gDelimiter.ToLower() == "tab" ? "\t" : gDelimiter;
      // A qualifier made only of whitespace counts as no qualifier.
      string qualifier = (gQual ?? "").Trim().Length > 0 ? gQual : "";
      // Passing true lets a byte-order mark at the start of the file override gEncoding.
      using (StreamReader reader = new StreamReader(gSource, mglobal.gEncoding, true))
      {
        string line;
        while ((line = reader.ReadLine()) != null)
        {
          // Outside a qualifier the delimiter ends a value; the qualifiers themselves are dropped.
          List<string> values = new List<string>();
          StringBuilder sValue = new StringBuilder();
          bool quoted = false;
          int i = 0;
          while (i < line.Length)
          {
            // With delimiter "," and qualifier '"', the line a,"b,c",d gives a, b,c and d. A
            // doubled qualifier toggles twice and vanishes, so "say ""hi""" gives say hi.
            if (qualifier.Length > 0 && string.CompareOrdinal(line, i, qualifier, 0, qualifier.Length) == 0)
            {
              quoted = !quoted;
              i += qualifier.Length;
            }
            else if (!quoted && delimiter.Length > 0 && string.CompareOrdinal(line, i, delimiter, 0, delimiter.Length) == 0)
            {
              values.Add(sValue.ToString());
              sValue.Clear();
              i += delimiter.Length;
            }
            else
            {
              sValue.Append(line[i]);
              i++;
            }
          }
          // The last value is added after the loop, so n delimiters give n+1 values. An empty line
          // gives one empty value, which ProcessFile skips as blank.
          values.Add(sValue.ToString());
          yield return values.ToArray();
        }
      }
    }
  }
}
