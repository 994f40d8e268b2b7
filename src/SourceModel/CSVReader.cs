using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Helper class to read CSV files.
    /// </summary>
    public static class CsvReader
    {
        /// <summary>
        /// Character to separate row cells.
        /// </summary>
        public const string TabSeparator = "\t";

        /// <summary>
        /// Character to separate column cells.
        /// </summary>
        public const string CommaSeparator = ",";

        /// <summary>
        /// Loads a Csv file using <see cref="CommaSeparator"/> and <see cref="TabSeparator"/> as the separators between rows and columns.
        /// </summary>
        /// <param name="fileName">Path to the csv file.</param>
        /// <returns>
        /// A collection of string collections representing all rows and columns.
        /// </returns>
        public static IReadOnlyCollection<IReadOnlyCollection<string>> LoadCsvFile(string fileName)
        {
            // Tab and comma both split cells, so the line "a\tb,c" gives three cells: "a", "b",
            // "c".
            return LoadCsvFile(fileName, new[] { TabSeparator, CommaSeparator });
        }

        /// <summary>
        /// Loads a CSV file with custom separators.
        /// </summary>
        /// <param name="fileName">Path to the csv file.</param>
        /// <param name="separators">An array of strings that used as row and column separators.</param>
        /// <returns>
        /// A collection of string collections representing all rows and columns.
        /// </returns>
        public static IReadOnlyCollection<IReadOnlyCollection<string>> LoadCsvFile(string fileName, string[] separators)
        {
            var documentContents = new List<List<string>>();

            try
            {

                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (var stream = LongPathFile.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream))
                {
                    while (!reader.EndOfStream)
                    {
                        var cells = ReadRow(reader, separators).ToList();
                        // Blank lines produce no cells and are skipped, so the row count can be
                        // lower than the line count.
                        if (cells.Any())
                        {
                            documentContents.Add(cells);
                        }
                    }
                }
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                Log.ReportErrorInternal(1197303555u, e);
                // On a caught failure the caller gets an empty collection, never a partial read.
                // Exceptions that ShouldExceptionBeCaught rejects still propagate.
                documentContents.Clear();
            }

            return documentContents;
        }

        /// <summary>
        /// Reads a row from the CSV document to a string collection.
        /// </summary>
        /// <param name="inStream">A CSV file reader.</param>
        /// <param name="separators">Row and column separators.</param>
        /// <returns>A collection of string containing the values in the row.</returns>
        private static IEnumerable<string> ReadRow(StreamReader inStream, string[] separators)
        {
            var cells = inStream.ReadLine();
            if (string.IsNullOrEmpty(cells))
            {
                return Enumerable.Empty<string>();
            }

            // StringSplitOptions.None keeps empty cells, so "a,,b" gives three cells with an empty
            // middle one. Quotes are not interpreted, so a quoted comma still splits.
            return cells.Split(separators, StringSplitOptions.None);
        }
    }
}
