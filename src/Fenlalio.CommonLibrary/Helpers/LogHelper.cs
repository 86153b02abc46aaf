/*
 * Writes timestamped DEBUG and ERROR entries to the Trace listeners through one shared instance;
 * the private constructor leaves Instance as the only way in.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Text;

namespace Fenlalio.CommonLibrary.Helpers
{
    public class LogHelper
    {
        public static readonly LogHelper Instance = new LogHelper();

        LogHelper()
        {
        }

        public void Debug(string message)
        {
            Trace.WriteLine(string.Format("{0:u} DEBUG {1}", DateTime.Now, message));
        }

        public void Error(Exception exception)
        {
            StringBuilder entry = new StringBuilder();
            // The first line holds the exception's full type name and message. Each entry in Data
            // then follows on its own indented line, then the stack trace.
            entry.AppendFormat("{0:u} ERROR {1}: {2}", DateTime.Now, exception.GetType().FullName, exception.Message).AppendLine();

            foreach (DictionaryEntry data in exception.Data)
                entry.AppendFormat("    {0} = {1}", data.Key, data.Value).AppendLine();

            // StackTrace is null for an exception that was never thrown, and appending null adds
            // nothing.
            entry.Append(exception.StackTrace);
            Trace.WriteLine(entry.ToString());
        }
    }
}
