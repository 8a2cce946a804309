/*
 * Turns an exception into one readable text block listing its message, source and stack trace,
 * plus the same three fields for its direct inner exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class MyException
{
    public MyException()
    {
    }
    /// <summary>
    /// Only one level of inner exception is shown. A null ex throws NullReferenceException at the
    /// first ex.Message read.
    /// </summary>
    public static string DisplayMessage(Exception ex)
    {
        
        System.Text.StringBuilder sbMsg = new System.Text.StringBuilder();
        
        // Two line breaks end every entry, so each field sits in its own paragraph.
        string nl = Environment.NewLine + Environment.NewLine;
        sbMsg.Append(nl + "Exception Information:" + nl);
        sbMsg.Append("Message: " + ex.Message + nl);
        sbMsg.Append("Source: " + ex.Source + nl);
        sbMsg.Append("Stack Trace: " + ex.StackTrace + nl);
        // Show the values of the inner exception, if there is one.
        if ((ex.InnerException != null))
        {
            sbMsg.Append(nl + "Inner Exception: " + nl);
            sbMsg.Append("Message: " + ex.InnerException.Message + nl);
            sbMsg.Append("Source: " + ex.InnerException.Source + nl);
            sbMsg.Append("Stack Trace: " + ex.InnerException.StackTrace + nl);
        }
        return sbMsg.ToString();
    }
}
