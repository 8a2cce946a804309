using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;

/// <summary>
/// Opens an OLE DB connection to a worksheet file or database and reads the first sheet, a named
/// sheet or a given query.
/// </summary>
public class ExcelDb
{
    OleDbConnection pConn;
    string pfilename = "";
    string pSheet = "";
    public ExcelDb()
    {
    }

    public string SheetName
    {
        get { return pSheet; }
        set { pSheet = value; }
    }

    public OleDbConnection ExcelConnection
    {
        get { return pConn; }
        set { pConn = value; }
    }

    public void ExcelConnect(string filename)
    {
        string sConn = "";

        pfilename = filename;

        // The choice depends only on the file extension; HDR=NO keeps the first row as data and
        // IMEX=1 reads mixed columns as text.
        if (filename.ToLower().EndsWith("xls"))
        {
            sConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filename +
                ";Extended Properties=\"Excel 8.0;HDR=NO;IMEX=1\"";
        }
        else if (filename.ToLower().EndsWith("xlsx"))
        {
            sConn = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filename +
                ";Extended Properties=\"Excel 12.0 Xml;HDR=NO;IMEX=1\"";
        }
        else if (filename.ToLower().EndsWith("accdb"))
        {
            sConn = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filename +
                ";Persist Security Info=False;";
        }
        else
        {
            // Any other extension, such as .mdb, is opened with the Jet provider with no extra
            // properties.
            sConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filename;
        }

        ExcelConnection = new OleDbConnection(sConn);
        ExcelConnection.Open();
    }

    public void ExcelClose()
    {
        ExcelConnection.Close();
    }

    private string[] ReturnTables()
    {
        DataTable dTables = ExcelConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);

        if (dTables != null)
        {
            ArrayList tables = new ArrayList();
            for (int i = 0; i < dTables.Rows.Count; i++)
            {
                string sTable = dTables.Rows[i]["TABLE_NAME"].ToString();

                //returns all of the sheets AND the printer settings; a database's own tables
                //(type TABLE, which leaves out its system tables) have no "$"
                if (sTable.EndsWith("$") || (!pfilename.ToLower().EndsWith(".xls") && !pfilename.ToLower().EndsWith(".xlsx") &&
                    dTables.Rows[i]["TABLE_TYPE"].ToString() == "TABLE"))
                {
                    tables.Add(sTable);
                }
            }
            return (string[])tables.ToArray(typeof(string));
        }
        return null;
    }

    public OleDbDataReader ExcelRead()
    {
        //pulls information from the first worksheet rather than the named worksheet...this means
        //that if the name of the worksheet has changed (or the example provided for some reason
        //changes), the execution will still occur.

        string[] sTable;
        // With no sheet name set, the first table the schema lists is used, so the result follows
        // the provider's ordering.
        if (SheetName == "")
        {
            sTable = ReturnTables();
        }
        else
        {
            sTable = new string[1];
            sTable[0] = SheetName.ToUpper();

        }


        if (sTable == null || sTable.Length == 0)
        {
            throw new Exception("Unable to automatically determine Excel Worksheet names");
        }

        OleDbCommand command = null;

        // Worksheet names are bracketed because of the "$"; database table names have the "$"
        // trimmed and are bracketed too, for names with spaces or reserved words.
        if (pfilename.ToLower().EndsWith(".xls") ||
            (pfilename.ToLower().EndsWith(".xlsx")))
        {
            command = new OleDbCommand("SELECT * FROM [" + sTable[0] + "]");
        }
        else
        {
            sTable[0] = sTable[0].TrimEnd("$".ToCharArray());
            command = new OleDbCommand("SELECT * FROM [" + sTable[0] + "]");
        }

        command.Connection = ExcelConnection;
        return ExcelRead(command);
    }

    public OleDbDataReader ExcelRead(string sql)
    {
        OleDbCommand command = new OleDbCommand(sql);
        command.Connection = ExcelConnection;
        return ExcelRead(command);
    }

    /// <summary>
    /// The caller owns the reader and must close it before closing the connection.
    /// </summary>
    public OleDbDataReader ExcelRead(OleDbCommand command)
    {
        return command.ExecuteReader();
    }
}
