/*
 * Reads and writes small XML files: language dictionaries with strings at
 * /language/<dialog>/<key>, and settings files with values at /appsettings/<parent>/<node>. The
 * LoadDictionary overloads that take a path load the file on every call, while those taking an
 * XmlDocument reuse one already loaded, for example by the path-only LoadDictionary. Lookups fall
 * back to the caller's default for a missing file or element, and the bEncoding variants append
 * the reason. SaveSettings and DeleteSettings load, change and save the whole file, reporting
 * failures through RaiseError.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;

public class cxmlini
{
    /// <summary>
    /// Used only to report errors from SaveSettings and DeleteSettings.
    /// </summary>
    private mglobal ObjG = new mglobal();

    public XmlDocument LoadDictionary(string sPath)
    {
        XmlDocument objXML = new XmlDocument();

        // sPath must not be null, since its Length is read outside the try; an empty or
        // nonexistent path returns null rather than an empty document.
        if (sPath.Length == 0 | File.Exists(sPath) == false)
        {
            return null;
        }

        try
        {
            objXML.Load(sPath);
            return objXML;

        }
        catch
        {
            // A file that exists but is not well-formed XML also yields null, so callers cannot
            // tell it apart from a missing file.
            return null;
        }
    }

    public string LoadDictionary(XmlDocument objXML,
		string sDialog, string sxPath, string sDefault)
    {
        //load XML Dictionary file...used for language dictionary files. Can't be simply used to load
        //other paths via XLanguage.

        try
        {
            if (objXML == null)
            {
                return sDefault;
            }

            XmlNode xNode = objXML.SelectSingleNode("/language/" + sDialog + "/" + sxPath);
            // A missing element makes SelectSingleNode return null, and reading InnerText then
            // throws, which the catch turns into sDefault; an element with empty text also gives
            // sDefault.
            return (xNode.InnerText.Length > 0 ? xNode.InnerText : sDefault);
        }
        catch (Exception)
        {
            return sDefault;
        }

    }

    public string LoadDictionary(
				XmlDocument objXML,
				string sDialog,
				string sxPath,
				string sDefault,
				bool bEncoding)
    {
        //for use in situations where there is a need to show the xml error path
        try
        {
            // objXML is not checked for null here, so a null document or a missing element lands
            // in the catch. For example, LoadDictionary(doc, "frmMain", "title", "Main", true)
            // with no such element returns "Main: " followed by the exception message.
            XmlNode xNode = objXML.SelectSingleNode("/language/" + sDialog + "/" + sxPath);
            return (xNode.InnerText.Length > 0 ? xNode.InnerText : sDefault);
        }
        catch (Exception excep)
        {
            if (bEncoding)
            {
                return (sDefault + ": " + excep.Message);
            }
            else
            {
                return sDefault;
            }
        }

    }

    public string LoadDictionary(string sPath, string sDialog, string sxPath, string sDefault)
    {
        XmlDocument objXML = new XmlDocument();

        if (sPath.Length == 0 | File.Exists(sPath) == false)
        {
            return sDefault;
        }

        try
        {
            objXML.Load(sPath);
            XmlNode xNode = objXML.SelectSingleNode("/language/" + sDialog + "/" + sxPath);
            return (xNode.InnerText.Length > 0 ? xNode.InnerText : sDefault);
        }
        catch (Exception)
        {
            return sDefault;
        }
    }

    public string LoadDictionary(string sPath, string sDialog, string sxPath, string sDefault, bool bEncoding)
    {
        //for use in situations where there is a need to show the xml error path
        XmlDocument objXML = new XmlDocument();

        if (sPath.Length == 0 | File.Exists(sPath) == false)
        {
            if (bEncoding)
            {
                return (sDefault + ": Language file not found");
            }
            else
            {
                return sDefault;
            }
        }
        try
        {
            objXML.Load(sPath);
            XmlNode xNode = objXML.SelectSingleNode("/language/" + sDialog + "/" + sxPath);
            return (xNode.InnerText.Length > 0 ? xNode.InnerText : sDefault);
        }
        catch (Exception excep)
        {
            if (bEncoding)
            {
                return (sDefault + ": " + excep.Message);
            }
            else
            {
                return sDefault;
            }
        }

    }

    /// <summary>
    /// Returns true only when the element was found, putting its text, or sdefault when that text
    /// is empty, into sReturn. A missing element sets sReturn to sdefault and returns false; a
    /// missing file returns false and leaves sReturn unchanged.
    /// </summary>
    public bool GetSettings(string sPath, string sParent, string sNode, string sdefault, ref string sReturn)
    {
        XmlDocument objXML = new XmlDocument();

        if (sPath.Length == 0 | File.Exists(sPath) == false)
        {
            return false;
        }

        try
        {
            objXML.Load(sPath);
            XmlNode xNode = objXML.SelectSingleNode("/appsettings/" + sParent + "/" + sNode);

            sReturn = xNode.InnerText;

            if (sReturn.Length == 0)
            {
                sReturn = sdefault;
            }

            return true;
        }
        catch (Exception)
        {
            sReturn = sdefault;
            return false;
        }

    }

    public bool SaveSettings(string sPath, string sParent, string sNode, string sValue)
    {
        XmlDocument objXML = new XmlDocument();

        if (sPath.Length == 0 | File.Exists(sPath) == false)
        {
            return false;
        }

        try
        {
            objXML.Load(sPath);
            XmlNode xNode = objXML.SelectSingleNode("/appsettings/" + sParent + "/" + sNode);

            // Only the leaf element is created; if /appsettings/<sParent> is absent, its lookup
            // returns null, AppendChild throws, and the method reports the error and returns
            // false.
            if (xNode == null)
            {
                //Create XML variables
                XmlElement xElem1 = objXML.CreateElement(sNode);
                XmlText xText1 = objXML.CreateTextNode(sValue);

                //Create the new path
                objXML.DocumentElement.SelectSingleNode("/appsettings/" + sParent).AppendChild(xElem1);
                // AppendChild placed the new element last, so LastChild is that element and the
                // text goes into it.
                objXML.DocumentElement.SelectSingleNode("/appsettings/" + sParent).LastChild.AppendChild(xText1);

                //Save the file
                objXML.Save(sPath);
            }
            else
            {
                xNode.InnerText = sValue;
                objXML.Save(sPath);
            }

            return true;
        }
        catch (Exception excep)
        {
            ObjG.RaiseError(excep);
            return false;
        }
    }

    public bool DeleteSettings(string sPath, string sParent, string sNode)
    {
        XmlDocument objXML = new XmlDocument();

        if (sPath.Length == 0 | File.Exists(sPath) == false)
        {
            return false;
        }

        try
        {
            objXML.Load(sPath);
            XmlNode xNode = objXML.SelectSingleNode("/appsettings/" + sParent + "/" + sNode);
            // A missing element or parent makes this step throw, so nothing is saved and the error
            // is reported.
            objXML.DocumentElement.SelectSingleNode("/appsettings/" + sParent).RemoveChild(xNode);

            //Save the file
            objXML.Save(sPath);
            return true;
        }
        catch (Exception excep)
        {
            ObjG.RaiseError(excep);
            return false;
        }
    }

}
