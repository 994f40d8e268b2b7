using System.Threading;
using NationalInstruments.Interop.Diadem;
using System;
using System.Runtime.InteropServices;
namespace NationalInstruments.VeriStand
{
    /// <summary>
    /// Loads and executes diadem plugins.
    /// </summary>
    public class DiademHelper
    {
        #region Fields

        private ITOCommand _toCommandReference;

        #endregion

        #region Public

        /// <summary>
        /// Opens the Diadem application
        /// </summary>
        /// <returns>Returns error information if Diadem not installed</returns>
        public Error OpenDiademConnection()
        {
            try
            {
                // Every other member uses this field, so OpenDiademConnection must succeed before
                // any of them is called.
                _toCommandReference = new TOCommandClass();
                // Polls at most 100 times with a 200 ms pause, so this waits about 20 seconds in
                // all for the interface to unlock.
                for(int LockCheck=0; LockCheck < 100; LockCheck++ )
                {
                    if (!_toCommandReference.bInterfaceLocked)
                        break;
                    Thread.Sleep(200);
                }

                // Reached when all 100 polls found it locked. A lock and a COMException give the
                // same error 8808, so callers cannot tell them apart.
                if (_toCommandReference.bInterfaceLocked)
                {
                    return new Error(8808u, "Diadem Interface Not Found");
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return new Error(8808u, "Diadem Interface Not Found");
            }

            return new Error();
        }

        /// <summary>
        /// Imports the .tdm files into Diadem for plotting and report generation
        /// </summary>
        /// <param name="filePaths">The paths of the files to import</param>
        /// <returns>An empty error</returns>
        public Error LoadData(string[] filePaths)
        {
            // All paths are checked before DataDelAll runs, so a rejected path throws without
            // clearing the loaded data.
            foreach (string path in filePaths)
            {
                EnsureNoQuotes(path);
            }

            // Delete all data to avoid overwrite complaints
            _toCommandReference.CmdExecuteSync("DataDelAll(1)");

            // load the file
            int programRevision = DiademRevision;
            foreach (string path in filePaths)
            {
                // Revision 910 and later use DataFileLoad; earlier revisions use DataFileImport.
                if (programRevision >= 910)
                {
                    _toCommandReference.CmdExecuteSync("DataFileLoad('" + path + "')");
                }
                else
                {
                    _toCommandReference.CmdExecuteSync("DataFileImport('" + path + "')");
                }
            }
            return new Error();
        }

        /// <summary>
        /// Returns the current revision of Diadem
        /// </summary>
        public int DiademRevision
        {
            get
            {
                // The cast below assumes IntegerVarGet puts a boxed int in result. If the call
                // leaves it untouched, the value is 0.
                object result = 0;
                _toCommandReference.IntegerVarGet("ProgramRevision", ref result);
                return (int)result;
            }
        }

        /// <summary>
        /// Returns the current version of Diadem
        /// </summary>
        public int DiademVersion
        {
            get
            {
                object result = 0;
                _toCommandReference.IntegerVarGet("ProgramVersion", ref result);
                return (int)result;
            }
        }

        /// <summary>
        /// Loads the VBscript and runs it
        /// </summary>
        /// <param name="filePath">Script path</param>
        public void RunScript(string filePath)
        {
            EnsureNoQuotes(filePath);
            _toCommandReference.CmdExecuteSync("ScriptStart('" + filePath + "')");
        }

        /// <summary>
        /// Loads the report layout
        /// </summary>
        /// <param name="filePath">Report layout path</param>
        public void LoadReportTemplate(string filePath)
        {
            EnsureNoQuotes(filePath);
            // The path goes in double quotes inside a single-quoted ScriptStatement argument. That
            // is why EnsureNoQuotes rejects both kinds of quote.
            _toCommandReference.CmdExecuteSync("ScriptStatement('Call report.LoadLayout(\"" + filePath + "\")')");
        }

        /// <summary>
        /// Exports diadem report to PDF
        /// </summary>
        /// <param name="filePath">PDF file path</param>
        public void ExportPDFReport(string filePath)
        {
            EnsureNoQuotes(filePath);
            _toCommandReference.CmdExecuteSync("ScriptStatement('Call report.Sheets.ExportToPDF(\"" + filePath + "\", false)')");
        }

        /// <summary>
        /// Exports diadem to html code
        /// </summary>
        /// <param name="filePath">HTML file path</param>
        public void ExportHTMLReport(string filePath)
        {
            EnsureNoQuotes(filePath);
            _toCommandReference.CmdExecuteSync("ScriptStatement('Call report.Sheets.ExportToHTML(\"" + filePath + "\")')");
        }

        /// <summary>
        /// Export diadem results to standard formats 
        /// </summary>
        /// <param name="filePath">Export file path</param>
        /// <param name="diademPlugin">Name of the export plugin</param>
        public void ExportDiademResults(string filePath, string diademPlugin)
        {
            EnsureNoQuotes(filePath);
            EnsureNoQuotes(diademPlugin);
            // The empty argument between the two commas is passed to DataFileExport as it stands.
            _toCommandReference.CmdExecuteSync("DataFileExport('" + filePath + "',,'" + diademPlugin + "')");
        }
        #endregion

        /// <summary>
        /// Values are spliced between quotes in command strings, so a quote inside one would end
        /// the literal early. A null value passes this check.
        /// </summary>
        private static void EnsureNoQuotes(string value)
        {
            if (value != null && value.IndexOfAny(new[] { '\'', '"' }) >= 0)
            {
                throw new ArgumentException("The value must not contain quote characters.", nameof(value));
            }
        }
    }
}
