/*
 * Writes an indented UTF-8 XML file that lists result file paths under a schema version. Calls
 * must come in order. OpenResultFile creates the shared writer and writes the XML declaration.
 * WriteResultInfo emits one ResultsFiles element with a File child per path. CloseResultFile ends
 * the document, flushes and closes. The other two methods use the writer field, so OpenResultFile
 * must have succeeded first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Zensaro.AnalysisApplication.Infrastructure;

using Zensaro.Core.Common;
using System.Reflection;
using Zensaro.WorkflowFramework;
using Utilities;



namespace Zensaro.AnalysisApplication.QCResults
{
  public class ResultsFiles : IResultsFiles
  {

    XmlTextWriter m_writer;
    ILogger m_Logger;


    public bool OpenResultFile(string filename)
    {

      try
      {

        m_writer = new XmlTextWriter(filename, Encoding.UTF8);

        m_writer.Formatting = Formatting.Indented;


        m_writer.WriteStartDocument();

            return true;
      }
      catch (Exception e)
      {
            if (m_Logger == null)
            {
                // The logger is resolved only on the first failure and then reused.
                m_Logger = DIContainer.Resolve<ILogger>(IxmelorResource.TextLoggerKey);
            }
            var lastException = string.Format(IxmelorResource.LogFormat, MethodBase.GetCurrentMethod().Name, e.Message, e.Source, e.StackTrace);
            m_Logger.Write(lastException,
                          Category.Exception,
                          Severity.Error);
            // The new exception carries only the original message; the source and stack trace go
            // to the log above.
            throw new Exception(e.Message);
      }

    }

    public void CloseResultFile()
    {
      m_writer.WriteEndDocument();

      // write data to the file
      m_writer.Flush();

      // close file
      m_writer.Close();


    }

    public void WriteResultInfo(string schemaVersion, IList<string> paths)
    {

      m_writer.WriteStartElement("ResultsFiles");

      m_writer.WriteStartAttribute("schemaVersion");
      m_writer.WriteString(schemaVersion);
      m_writer.WriteEndAttribute();

      foreach (var path in paths)
      {

        m_writer.WriteStartElement("File");

        m_writer.WriteStartAttribute("path");
        m_writer.WriteString(path);
        m_writer.WriteEndAttribute();

        m_writer.WriteEndElement();

      }

      m_writer.WriteEndElement();
    }


  }
}
