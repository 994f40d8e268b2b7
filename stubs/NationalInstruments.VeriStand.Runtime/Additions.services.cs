// Stand-in for VeriStand's calibration file API (namespace NationalInstruments.VeriStand.Calibrations) and stimulus profile
// definition API (namespace NationalInstruments.VeriStand.StimulusProfileDefinitionApi): written from the plug-in's
// callers; not NI code. A calibration file here is the plain form the gateway stand-in deploys: one line per
// calibrated channel, "channel path,coefficient,coefficient,..." (see CalibrationManager.Load).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NationalInstruments.VeriStand.Calibrations
{
    /// <summary>The calibrations of one calibration file, kept as its lines.</summary>
    public partial class Calibrations
    {
        private readonly List<string> _lines;

        private Calibrations(IEnumerable<string> lines)
        {
            _lines = lines.ToList();
        }

        /// <summary>Reads a calibration file; false (with the reason) when it cannot be read.</summary>
        public static bool ReadCalibrations(string filePath, out Calibrations calibrations, out string failureReason)
        {
            calibrations = null;
            failureReason = null;
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                failureReason = "The calibration file " + filePath + " does not exist.";
                return false;
            }
            try
            {
                calibrations = new Calibrations(File.ReadAllLines(filePath));
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                failureReason = e.Message;
                return false;
            }
        }

        /// <summary>The channel paths that have a calibration.</summary>
        public IEnumerable<string> GetChannels() =>
            _lines.Select(ChannelOf).Where(channel => channel.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

        /// <summary>Removes the calibrations of the given channels.</summary>
        public void RemoveCalibrations(string[] channels)
        {
            var remove = new HashSet<string>(channels ?? new string[0], StringComparer.OrdinalIgnoreCase);
            _lines.RemoveAll(line => remove.Contains(ChannelOf(line)));
        }

        /// <summary>Writes the calibrations back; false (with the reason) when the file cannot be written.</summary>
        public bool SaveCalibrations(string filePath, out string failureReason)
        {
            failureReason = null;
            try
            {
                File.WriteAllLines(filePath, _lines);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                failureReason = e.Message;
                return false;
            }
        }

        private static string ChannelOf(string line) => (line ?? string.Empty).Split(',')[0].Trim();
    }
}

namespace NationalInstruments.VeriStand.StimulusProfileDefinitionApi
{
    /// <summary>
    /// Stand-in for VeriStand's stimulus profile definition API: a profile is written as plain XML,
    /// &lt;StimulusProfile&gt;&lt;Description/&gt;&lt;Sequences/&gt;&lt;/StimulusProfile&gt; (a new profile has no sequences).
    /// </summary>
    public partial class StimulusProfile
    {
        public const string NamespaceName = "http://www.ni.com/VeriStand/StimulusProfile";

        private static readonly System.Xml.Linq.XNamespace Ns = NamespaceName;

        public string Description { get; set; } = string.Empty;

        /// <summary>Paths of the real-time sequences the profile calls.</summary>
        public List<string> Sequences { get; } = new List<string>();

        public void SaveStimulusProfile(string path)
        {
            new System.Xml.Linq.XDocument(new System.Xml.Linq.XElement(Ns + "StimulusProfile",
                new System.Xml.Linq.XElement(Ns + "Description", Description ?? string.Empty),
                new System.Xml.Linq.XElement(Ns + "Sequences", Sequences.Select(s => new System.Xml.Linq.XElement(Ns + "Sequence", new System.Xml.Linq.XAttribute("Path", s))))))
                .Save(path);
        }
    }
}
