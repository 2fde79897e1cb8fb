/*
 * Appends one line per trend item to a text file each time Execute is called. Execute gets a
 * writer from OpenFile, which picks the path with GetFilePath, opens the file for appending
 * (creating it if needed) and writes a header only when headers are enabled and the file did not
 * exist before. Each line comes from GetFormattedExportString, with typed "\t" sequences turned
 * into real tabs. A failed line write is logged and the loop moves on. A file that cannot be
 * opened raises ExporterException instead.
 */
using OpcLabs.EasyOpc.DataAccess;
using System;
using System.IO;
using System.Runtime.Serialization;


namespace Velnoza.QuickLoop.Exporters
{
    /// <summary>
    /// Thrown by OpenFile when the export file cannot be opened for appending; the failing path is
    /// stored in Data["File"].
    /// </summary>
    [Serializable]
    public class ExporterException : Exception
    {
        #region Default Constructors
        public ExporterException() { }
        public ExporterException(string message) : base(message) { }
        public ExporterException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Serialization constructor so the exception can be rebuilt from SerializationInfo.
        /// </summary>
        protected ExporterException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
    }

    [Serializable]
    public class ExportConfigurationException : Exception
    {
        #region Default Constructors
        public ExportConfigurationException() { }
        public ExportConfigurationException(string message) : base(message) { }
        public ExportConfigurationException(string message, Exception innerException) : base(message, innerException) { }
        protected ExportConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
    }
    public class TextExporter : ExporterBase
    {
        #region Constructors


        public TextExporter(ProjectFileHandler projectFile)
            : base(projectFile, ExportType.ExportTextFile)
        {

        }
        #endregion

        #region IExporter Members
        public override void Initialize(DateTime samplingStarted)
        {
            base.Initialize(samplingStarted);
        }
        /// <summary>
        /// trendObjects and vtqs are paired by index and the loop is bounded by
        /// trendObjects.Length, so vtqs must hold at least as many entries.
        /// </summary>
        public override void Execute(TrendObject[] trendObjects, DAVtq[] vtqs)
        {
            using (StreamWriter streamWriter = OpenFile())
            {
                if (streamWriter == null)
                {
                    return;
                }

                for (int itemIndex = 0; itemIndex < trendObjects.Length; itemIndex++)
                {
                    string textOut = GetFormattedExportString(trendObjects[itemIndex], vtqs[itemIndex]);

                    // Items whose formatted string is null or empty produce no line at all, not a
                    // blank line.
                    if (!string.IsNullOrEmpty(textOut))
                    {
                        try
                        {
                            // Settings store a tab as the two characters backslash and t, so
                            // "a\tb" is written as a and b separated by one tab character.
                            textOut = textOut.Replace("\\t", "\t");
                            streamWriter.WriteLine(textOut);
                        }
                        catch (Exception e)
                        {
                            // Only a FileStream exposes a path through Name, so the file name is
                            // added to the crash report only in that case.
                            if (streamWriter.BaseStream is FileStream)
                            {
                                string filename = (streamWriter.BaseStream as FileStream).Name;
                                Logger.ReportCrash(e, "Text Export failed: Unable to write to file.", filename, textOut);
                            }
                            else
                            {
                                Logger.ReportCrash(e, "Text Export failed: Unable to write to file.", textOut);
                            }
                        }
                    }

                }
            }
        }

        public override void CleanUp()
        {

        }
        #endregion

        /// <summary>
        /// Creates a StreamWriter for appending to the specified file. Will also write a header if one is specified.
        /// </summary>
        /// <returns>A streamwriter with the text export file opened or created and write access. Throws an ExporterException if unable to append to a file.</returns>
        private StreamWriter OpenFile()
        {
            StreamWriter streamWriter = null;
            string filePath = GetFilePath();

            // Existence must be checked before AppendText, which creates the file; checking
            // afterwards would always find it and never write the header.
            bool writeHeader = projectFile.ExportTextFileHeaderActive && !File.Exists(filePath);

            try
            {
                streamWriter = File.AppendText(filePath);
            }
            catch (Exception e)
            {
                ExporterException ex = new ExporterException("Text file export failed: Failed to append file.", e);
                ex.Data["File"] = filePath;
                throw ex;
            }


            if (writeHeader)
            {
                WriteHeader(streamWriter);
            }

            return streamWriter;

        }

        /// <summary>
        /// Returns an empty string when text export is off.
        /// </summary>
        private string GetFilePath()
        {
            string filePath = "";

            if (projectFile.ExportTextFile)
            {
                // With headers on, each sampling run gets its own file in the configured
                // directory, named "<ProjectName> yyyy-MM-dd HH-mm-ss.txt" from samplingStarted.
                // Without headers, the configured file name is reused and every run appends to it.
                if (projectFile.ExportTextFileHeaderActive)
                {
                    string directory = Path.GetDirectoryName(projectFile.ExportTextFileFileName); //get path specified in settings, but remove file name.
                    // Hyphens replace colons in the time because colons are not allowed in Windows
                    // file names.
                    string newFileName = samplingStarted.ToString("yyyy-MM-dd HH-mm-ss");
                    filePath = string.Format("{0}\\{1} {2}.txt", directory, projectFile.ProjectName, newFileName);

                }
                else
                {
                    filePath = projectFile.ExportTextFileFileName;

                }
            }

            return filePath;

        }

        private void WriteHeader(StreamWriter streamWriter)
        {
            try
            {
                string header = projectFile.ExportTextFileHeader;
                // Errors here are logged rather than thrown, so OpenFile still returns a writer
                // and data lines are exported without a header.
                header = header.Replace("\\t", "\t");
                streamWriter.WriteLine(header);
            }
            catch (Exception e)
            {
                Logger.ReportCrash(e, "Text file header export failed: Tab function failed.");
            }

        }
    }
}
