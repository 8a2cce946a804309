/*
 * Dialog for editing the LDR and 008 text of the record held by the parent frmMain. Choosing a
 * record type in the list fills both boxes with that type's preset strings, which the user can
 * then edit; OK copies the boxes back to objParent and closes. The UNIMARC box instead writes its
 * own preset and flag straight into objParent the moment it is toggled, so those changes stay even
 * if the dialog is then closed with Close. The caller must assign objParent before OK or the check
 * box is used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace me_tabbed
{
  public class frmldr : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.ComboBox cmd_type;
    private System.Windows.Forms.Label label2;
    internal System.Windows.Forms.TextBox txt_008;
    private System.Windows.Forms.Button cmd_OK;
    private System.Windows.Forms.Button cmd_Close;
    /// <summary>
    /// Set by the form that opens this dialog; every handler that writes results goes through it.
    /// </summary>
    internal frmMain objParent;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// Internal, like txt_008, so the opener can fill both boxes with the current values before
    /// showing the dialog.
    /// </summary>
    internal System.Windows.Forms.TextBox txt_LDR;
    private System.Windows.Forms.CheckBox checkBox1;

    public frmldr()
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
      this.cmd_type = new System.Windows.Forms.ComboBox();
      this.label2 = new System.Windows.Forms.Label();
      this.txt_008 = new System.Windows.Forms.TextBox();
      this.cmd_OK = new System.Windows.Forms.Button();
      this.cmd_Close = new System.Windows.Forms.Button();
      this.txt_LDR = new System.Windows.Forms.TextBox();
      this.checkBox1 = new System.Windows.Forms.CheckBox();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(16, 16);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(43, 23);
      this.label1.TabIndex = 0;
      this.label1.Text = "LDR";
      // 
      // cmd_type
      // 
      this.cmd_type.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmd_type.Items.AddRange(new object[] {
            "Book",
            "Serial",
            "Visual Material",
            "Cartographic Resource",
            "Sound Recording",
            "Score",
            "Electronic Resource",
            "Mixed Resource",
            "Holdings",
            "Authority Record"});
      this.cmd_type.Location = new System.Drawing.Point(72, 13);
      this.cmd_type.MaxLength = 24;
      this.cmd_type.Name = "cmd_type";
      this.cmd_type.Size = new System.Drawing.Size(228, 29);
      this.cmd_type.TabIndex = 1;
      this.cmd_type.SelectedIndexChanged += new System.EventHandler(this.cmd_type_SelectedIndexChanged);
      this.cmd_type.SelectionChangeCommitted += new System.EventHandler(this.cmd_type_SelectionChangeCommitted);
      this.cmd_type.SelectedValueChanged += new System.EventHandler(this.cmd_type_SelectedValueChanged);
      this.cmd_type.TextChanged += new System.EventHandler(this.cmd_type_TextChanged);
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(16, 104);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(37, 23);
      this.label2.TabIndex = 2;
      this.label2.Text = "008";
      // 
      // txt_008
      // 
      this.txt_008.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.txt_008.Location = new System.Drawing.Point(72, 101);
      this.txt_008.Name = "txt_008";
      this.txt_008.Size = new System.Drawing.Size(228, 29);
      this.txt_008.TabIndex = 3;
      // 
      // cmd_OK
      // 
      this.cmd_OK.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.cmd_OK.Location = new System.Drawing.Point(70, 185);
      this.cmd_OK.Name = "cmd_OK";
      this.cmd_OK.Size = new System.Drawing.Size(84, 32);
      this.cmd_OK.TabIndex = 4;
      this.cmd_OK.Text = "OK";
      this.cmd_OK.Click += new System.EventHandler(this.cmd_OK_Click);
      // 
      // cmd_Close
      // 
      this.cmd_Close.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.cmd_Close.Location = new System.Drawing.Point(167, 185);
      this.cmd_Close.Name = "cmd_Close";
      this.cmd_Close.Size = new System.Drawing.Size(84, 32);
      this.cmd_Close.TabIndex = 5;
      this.cmd_Close.Text = "Close";
      this.cmd_Close.Click += new System.EventHandler(this.cmd_Close_Click);
      // 
      // txt_LDR
      // 
      this.txt_LDR.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.txt_LDR.Location = new System.Drawing.Point(72, 48);
      this.txt_LDR.Name = "txt_LDR";
      this.txt_LDR.Size = new System.Drawing.Size(228, 29);
      this.txt_LDR.TabIndex = 6;
      // 
      // checkBox1
      // 
      this.checkBox1.AutoSize = true;
      this.checkBox1.Location = new System.Drawing.Point(23, 143);
      this.checkBox1.Name = "checkBox1";
      this.checkBox1.Size = new System.Drawing.Size(109, 27);
      this.checkBox1.TabIndex = 7;
      this.checkBox1.Text = "UNIMARC";
      this.checkBox1.UseVisualStyleBackColor = true;
      this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
      // 
      // frmldr
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.ClientSize = new System.Drawing.Size(330, 247);
      this.Controls.Add(this.checkBox1);
      this.Controls.Add(this.txt_LDR);
      this.Controls.Add(this.cmd_Close);
      this.Controls.Add(this.cmd_OK);
      this.Controls.Add(this.txt_008);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.cmd_type);
      this.Controls.Add(this.label1);
      this.Font = new System.Drawing.Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.Name = "frmldr";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Edit LDR/008";
      this.Load += new System.EventHandler(this.frmldr_Load);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    private void cmd_Close_Click(object sender, System.EventArgs e)
    {
      Close();
    }

    private void cmd_OK_Click(object sender, System.EventArgs e)
    {
      // The 008 text is stored as typed, but the LDR gets "LDR" and two spaces in front, e.g. "LDR
      // 00000nam  2200000Ia 4500".
      objParent.con_008 = txt_008.Text;
      objParent.LDR = "LDR" + "  " + txt_LDR.Text;
      Close();
    }

    private void cmd_type_SelectedIndexChanged(object sender, System.EventArgs e)
    {
    }

    private void cmd_type_TextChanged(object sender, EventArgs e)
    {
    }

    private void cmd_type_SelectedValueChanged(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// SelectionChangeCommitted fires only when the user picks an item, not when SelectedIndex is
    /// set in code. Any pick replaces both boxes, discarding edits in them.
    /// </summary>
    private void cmd_type_SelectionChangeCommitted(object sender, EventArgs e)
    {
      if ((cmd_type.SelectedIndex > -1))
      {
        // Matches on the item's lower-cased text, so each case label must equal a list entry in
        // lower case.
        switch (cmd_type.Items[cmd_type.SelectedIndex].ToString().ToLower())
        {
          case "book":
            {
              this.txt_LDR.Text = "00000nam  2200000Ia 4500";
              // Each "\\" adds a single backslash character to the string.
              this.txt_008.Text = "s9999||||xx" + "\\" + "||||||||||||||" + "\\" + "||und||";
              break;
            }

          case "serial":
            {
              this.txt_LDR.Text = "00000nas  2200000Ia 4500";
              this.txt_008.Text = "c99999999xx" + "\\" + "||||||||||||" + "\\" + "\\" + "\\" + "||und||";
              break;
            }

          case "visual material":
            {
              this.txt_LDR.Text = "00000ngm  2200000Ia 4500";
              this.txt_008.Text = "s9999||||xx" + "\\" + "|||" + "\\" + "|" + "\\" + "\\" + "\\" + "\\" + "\\" + "||" + "\\" + "\\" + "\\" + "||und||";
              break;
            }

          case "cartographic resource":
            {
              this.txt_LDR.Text = "00000nem  2200000Ia 4500";
              this.txt_008.Text = "s9999||||xx" + "\\" + "||||||" + "\\" + "|" + "\\" + "\\" + "||" + "\\" + "|" + "\\" + "||und||";
              break;
            }

          case "sound recording":
            {
              this.txt_LDR.Text = "00000njm  2200000Ia 4500";
              this.txt_008.Text = "s9999||||xx" + "\\" + "||||||||||||||" + "\\" + "|" + "\\" + "und||";
              break;
            }

          case "score":
            {
              this.txt_LDR.Text = "00000ncm  2200000Ia 4500";
              this.txt_008.Text = "s9999||||xx" + "\\" + "||||||||||||||" + "\\" + "|" + "\\" + "und||";
              break;
            }

          case "electronic resource":
            {
              this.txt_LDR.Text = "00000nmm  2200000Ia 4500";
              this.txt_008.Text = "s9999||||xx" + "\\" + "|||||||||||||||||und||";
              break;
            }

          case "mixed resource":
            {
              this.txt_LDR.Text = "00000npc  2200000Ia 4500";
              this.txt_008.Text = "s9999||||xx\\\\\\\\\\\\|\\\\\\\\\\\\\\\\\\\\\\und||";
              break;
            }

          case "holdings":
            {
              // The three " " pieces put three spaces between the two halves.
              this.txt_LDR.Text = "00000ny" + " " + " " + " " + "22000003n 4500";
              this.txt_008.Text = "5d\\\\\\\\8\\\\\\0001aaeng0999999";
              break;
            }

          case "authority record":
            {
              this.txt_LDR.Text = "00000nz\\\\a22\\\\\\\\\\a\\\\4500";
              this.txt_008.Text = "nneaznnnaabn\\\\\\\\\\\\\\\\\\\\??\\a?a\\\\\\\\\\d";
              break;
            }
          // Repeats the book preset; every current list entry has its own case, so this matters
          // only if entries are added or renamed.
          default:
            {
              this.txt_LDR.Text = "00000nam  2200000Ia 4500";
              this.txt_008.Text = "s9999||||xx" + "\\" + "||||||||||||||" + "\\" + "||und||";
              break;
            }
        }
      }
    }

    private void frmldr_Load(object sender, EventArgs e)
    {
      // Uses cglobal.mglobal, which Main assigns only on the no-argument path.
      cglobal.mglobal.SizeLabels(this, false);
    }

    /// <summary>
    /// Checked switches the second label to "100" and sets b_unimarc; unchecked restores "008". The
    /// preset goes to objParent first and is then shown in txt_008, while txt_LDR is left
    /// unchanged.
    /// </summary>
    private void checkBox1_CheckedChanged(object sender, EventArgs e)
    {
      if ((checkBox1.Checked))
      {
        label2.Text = "100";
        objParent.con_008 = "u\\\\\\\\\\\\\\\\\\\\\\y0engy0103\\\\\\\\ba";
        objParent.b_unimarc = true;
      }
      else
      {
        label2.Text = "008";
        objParent.con_008 = "s9999\\\\\\\\xx\\\\\\\\\\\\\\\\\\\\\\\\000\\0\\und\\d";
        objParent.b_unimarc = false;
      }

      this.txt_008.Text = objParent.con_008;
    }
  }
}
