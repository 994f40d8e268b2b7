// Stand-in for VeriStand's internal utilities (namespace NationalInstruments.VeriStand.Internal): written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using NationalInstruments.VeriStand.SystemStorage;

namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>The product's name and version numbers.</summary>
    public static partial class ProductVersion
    {
        public const string Name = "VeriStand";

        public const uint Major = 2021;

        public const uint Minor = 0;

        public const uint Revision = 0;

        public static string VersionString => Major + "." + Minor + "." + Revision;

        /// <summary>Version as the licence manager knows it ("21.0").</summary>
        public static string LicenseVersion => (Major % 100) + "." + Minor;

        /// <summary>The licence family of the product.</summary>
        public const string FamilyId = "VeriStand";
    }

    /// <summary>Folders VeriStand paths can be relative to.</summary>
    public enum SpecialDirectories
    {
        Project,
        DevTools,
        CommonDocuments,
        CommonApplicationData,
    }

    /// <summary>VeriStand's folders and symbolic ("&lt;Project&gt;/...") paths.</summary>
    public static partial class DirectoryUtilities
    {
        private static readonly string ProductFolder = "NI VeriStand " + ProductVersion.Major;

        /// <summary>The public documents folder of VeriStand (the misspelt name is the API's).</summary>
        public static string CommmonDocuments =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "National Instruments", ProductFolder);

        public static string CommonApplicationData =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "National Instruments", ProductFolder);

        /// <summary>The fixed folders; the project folder depends on the project and is passed where needed.</summary>
        public static IReadOnlyDictionary<SpecialDirectories, string> SpecialPathMappings => new Dictionary<SpecialDirectories, string>
        {
            { SpecialDirectories.DevTools, Path.Combine(AppContext.BaseDirectory, "DevTools") },
            { SpecialDirectories.CommonDocuments, CommmonDocuments },
            { SpecialDirectories.CommonApplicationData, CommonApplicationData },
        };

        private static string Symbol(SpecialDirectories directory) => "<" + directory + ">";

        /// <summary>Writes <paramref name="path"/> relative to <paramref name="directory"/> as "&lt;Kind&gt;/relative" when it lies inside it.</summary>
        public static string GetSymbolicPath(string path, string directory, SpecialDirectories kind)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(directory) || !Path.IsPathRooted(path))
            {
                return path;
            }
            var relative = Path.GetRelativePath(directory, path);
            if (relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) || Path.IsPathRooted(relative))
            {
                return path;
            }
            return Symbol(kind) + "/" + relative.Replace(Path.DirectorySeparatorChar, '/');
        }

        /// <summary>Turns a symbolic or relative path into a full path; rooted paths stay as they are.</summary>
        public static bool TryGetFullPath(string path, string directory, out string fullPath)
        {
            fullPath = path;
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            foreach (SpecialDirectories kind in Enum.GetValues(typeof(SpecialDirectories)))
            {
                var symbol = Symbol(kind);
                if (path.StartsWith(symbol, StringComparison.OrdinalIgnoreCase))
                {
                    var root = kind == SpecialDirectories.Project ? directory : SpecialPathMappings[kind];
                    if (string.IsNullOrEmpty(root))
                    {
                        return false;
                    }
                    fullPath = Path.GetFullPath(Path.Combine(root, path.Substring(symbol.Length).TrimStart('/', '\\')));
                    return true;
                }
            }
            if (Path.IsPathRooted(path))
            {
                return true;
            }
            if (string.IsNullOrEmpty(directory))
            {
                return false;
            }
            fullPath = Path.GetFullPath(Path.Combine(directory, path));
            return true;
        }
    }

    public static partial class MD5Utilities
    {
        /// <summary>Lower-case hex MD5 of the file's bytes; empty if the file does not exist.</summary>
        public static string getMD5ForFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return string.Empty;
            }
            using (var stream = File.OpenRead(path))
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }
    }

    public static partial class PathUtilities
    {
        /// <summary>The path that leads from <paramref name="fromPath"/> to <paramref name="toPath"/> ("a/b" below it, "../c" beside it).</summary>
        public static string FindRelativePath(string fromPath, string toPath, char separator)
        {
            var from = (fromPath ?? string.Empty).Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            var to = (toPath ?? string.Empty).Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            var common = 0;
            while (common < from.Length && common < to.Length && from[common] == to[common])
            {
                common++;
            }
            var steps = Enumerable.Repeat("..", from.Length - common).Concat(to.Skip(common));
            return string.Join(separator.ToString(), steps);
        }
    }

    /// <summary>Filters aliases by the node they link to; other nodes by themselves.</summary>
    public partial class TravNdAliasDependentFilter : ITraverseNodeFilter
    {
        private readonly ITraverseNodeFilter _filter;

        public TravNdAliasDependentFilter(ITraverseNodeFilter filter)
        {
            _filter = filter;
        }

        public bool CheckWithFilter(BaseNodeType node)
        {
            if (node is AliasType alias)
            {
                var linked = alias.ResolveAliasReference;
                return linked != null && _filter.CheckWithFilter(linked);
            }
            return _filter.CheckWithFilter(node);
        }
    }
}
