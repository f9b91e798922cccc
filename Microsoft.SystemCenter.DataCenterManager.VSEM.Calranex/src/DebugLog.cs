/*
 * Appends formatted text lines to one debug log file in a fixed folder under the system temp path.
 * The log file is truncated and restarted once it grows past a size limit. Each write opens the
 * file, writes one entry and closes it again, so no writer is held between calls. Entries carry
 * the connection string and the current time, and value sequences are rendered as XML.
 */
namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    using System;
    using System.IO;
    using System.Text;
    using System.Linq;
    using System.Xml.Serialization;
    using System.Collections.Generic;

    public static class DebugLog
    {
        private const long Megabyte = 1048576; // 1024*1024.

        private static int MaxLogFileSizeMB = 20;
        private static int MaxLogFileNumber = 10;
        /// <summary>
        /// Fixed at startup; setLogFile changes only the file name, so every log file stays in this
        /// folder.
        /// </summary>
        private static string LogDirectory = Path.Combine(Path.GetTempPath(), "CiscoProvider");
        private static string DefaultLogFileName = "CiscoProviderDebug.log";

        public static void setLogFile(string s) { DefaultLogFileName = s; }
        private static string LogFile { get { return Path.Combine(LogDirectory, DefaultLogFileName); } }
        /// <summary>
        /// A missing file counts as zero bytes, so the first write creates the file rather than
        /// truncating it.
        /// </summary>
        private static long LogFileSize { get { FileInfo fileInformation = new FileInfo(LogFile); return fileInformation.Exists ? fileInformation.Length : 0; } }
        /// <summary>
        /// The int limit is promoted to long before comparing: 20 * 1048576 gives 20971520 bytes,
        /// and only a file strictly larger than that counts as too big.
        /// </summary>
        private static bool isLogFileTooBig { get { return LogFileSize > MaxLogFileSizeMB * Megabyte; } }
        private static string[] LogFilesInLogDirectory { get { return Directory.GetFiles(LogDirectory, DefaultLogFileName + "@*"); } }

        /// <summary>
        /// StreamWriter does not create missing folders, so the folder must exist before the first
        /// LogFormat call.
        /// </summary>
        static DebugLog()
        {
            if (!Directory.Exists(LogDirectory))
            {
                Directory.CreateDirectory(LogDirectory);
            }
        }

        private static void DeleteOldestFile(string directory, string[] fileList)
        {
            FileSystemInfo oldestFile = (from fi in fileList.Select(f => new FileInfo(Path.Combine(directory, f))) orderby fi.CreationTime ascending select fi).First();

            oldestFile.Delete();
        }

        private static void ProcessOldFiles()
        {
            for (string[] fileList = LogFilesInLogDirectory; fileList.Length > MaxLogFileNumber; fileList = LogFilesInLogDirectory)
            {
                DeleteOldestFile(LogDirectory, fileList);                
            }
        }

        public static void LogFormat(string format, params object[] values)
        {
            // Passing false to StreamWriter overwrites an oversized file, so no earlier entries
            // are kept. A file stays at most about the limit plus one entry in size.
            using (StreamWriter logFileWriter = isLogFileTooBig ? new StreamWriter(LogFile, false) : new StreamWriter(LogFile, true))
            {
                // The arguments are applied through composite formatting, so literal braces in
                // format must be doubled.
                logFileWriter.WriteLine(format, values);
            }
        }

        public static void Log(CiscoConnection connection, string message)
        {
            // Arguments are ordered so that the connection string ({1}) comes first in brackets,
            // then the time in general format ({0:G}), then the message. Because the message is an
            // argument and not the format, braces inside it are written as they are.
            LogFormat("[{1}] {0:G}: {2}", DateTime.Now, connection.ConnectionParams.ConnectionString, message);
        }

        public static void LogValues<T>(CiscoConnection connection, string message, IEnumerable<T> values)
        {
            StringBuilder valuesString;
        
            // A null sequence and an empty one are logged as different markers, so the log shows
            // which of the two was passed.
            if (values == null)
            {
                valuesString = new StringBuilder("<Null>");
            }
            else if (values.Count() == 0)
            {
                valuesString = new StringBuilder("<Empty>");
            }
            else
            {
                valuesString = new StringBuilder();

                foreach (var value in values)
                {
                    // Each serializer is built from the element's runtime type, so derived
                    // elements are written with their own fields.
                    XmlSerializer serializer = new XmlSerializer(value.GetType());
                    using (StringWriter wr = new StringWriter())
                    {
                        serializer.Serialize(wr, value);
                        // Each value's XML document goes on its own line, after the " :: "
                        // separator.
                        valuesString.AppendLine(wr.ToString());
                    }
                }                
            }

            LogFormat("[{1}] {0:G}: {2} :: {3}", DateTime.Now, connection.ConnectionParams.ConnectionString, message, valuesString.ToString());
        }
    }
}
