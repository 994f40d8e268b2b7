// Stand-in for NI's editor framework (bare namespace NationalInstruments: general helpers): written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using NationalInstruments.Core;

namespace NationalInstruments
{
    /// Fire-and-forget for tasks. (In this namespace rather than NationalInstruments.Core so that it wins over
    /// System.Runtime.CompilerServices.AsyncHelpers in files that import both.)
    public static partial class AsyncHelpers
    {
        /// Lets a task run without awaiting it; its failure is logged, not lost.
        public static void IgnoreAwait(this System.Threading.Tasks.Task task) => IgnoreAwait(task, null);

        public static void IgnoreAwait(this System.Threading.Tasks.Task task, string description)
        {
            task?.ContinueWith(t => Log.LogError(0, t.Exception?.GetBaseException(), "Unobserved failure in " + (description ?? "task")),
                System.Threading.CancellationToken.None, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted, System.Threading.Tasks.TaskScheduler.Default);
        }
    }

    public static partial class ExceptionHelper
    {
        /// Whether a catch-all handler may swallow this exception: not for fatal runtime conditions.
        public static bool ShouldExceptionBeCaught(this Exception exception) =>
            !(exception is OutOfMemoryException
              || exception is StackOverflowException
              || exception is AccessViolationException
              || exception is System.Threading.ThreadAbortException
              || exception is InvalidProgramException
              || exception is System.Runtime.InteropServices.SEHException);
    }

    public static partial class VersionExtensions
    {
        private static readonly Regex _nxgVersion = new Regex(@"^(\d+)\.(\d+)(?:\.(\d+))?(?:([a-zA-Z])(\d+))?(?:\.(\d+))?$");

        /// Parses a version such as "4.6.0d21" (major.minor.fix, then a phase letter d/a/b/f and a build number) or "1.2.3.4".
        public static Version Parse(this string text)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));
            var m = _nxgVersion.Match(text.Trim());
            if (!m.Success) return Version.Parse(text);
            int major = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            int minor = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            int build = m.Groups[3].Success ? int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) : 0;
            int revision = 0;
            if (m.Groups[4].Success)
            {
                int phase = "dabf".IndexOf(char.ToLowerInvariant(m.Groups[4].Value[0]));
                revision = Math.Max(phase, 0) * 10000 + int.Parse(m.Groups[5].Value, CultureInfo.InvariantCulture);
            }
            else if (m.Groups[6].Success)
            {
                revision = int.Parse(m.Groups[6].Value, CultureInfo.InvariantCulture);
            }
            return new Version(major, minor, build, revision);
        }
    }

    public static partial class ResourceHelpers
    {
        static ResourceHelpers()
        {
            // WPF registers the pack scheme when it loads; where WPF does not run, register it here.
            if (!UriParser.IsKnownScheme("pack"))
            {
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
            }
        }

        /// The pack URI of a resource file compiled into the assembly of the given type.
        public static Uri MakeResourceUri(Type type, string relativePath) =>
            new Uri("pack://application:,,,/" + type.Assembly.GetName().Name + ";component/" + relativePath.TrimStart('/'), UriKind.Absolute);

        public static PlatformImage LoadImage(Type type, string relativePath) => PlatformImage.FromUri(MakeResourceUri(type, relativePath));
    }

    public static partial class Verifier
    {
        public static void VerifyArgumentIsNotNull(this object value, string name)
        {
            if (value == null) throw new ArgumentNullException(name);
        }

        public static void VerifyValueIsNotNull(this object value, string name)
        {
            if (value == null) throw new InvalidOperationException(name + " must not be null.");
        }
    }

    public static partial class EnumerableHelper
    {
        public static IEnumerable<T> ToSafeEnumerable<T>(this IEnumerable<T> items) => items ?? Enumerable.Empty<T>();

        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            yield return item;
        }

        public static bool HasExactly<T>(this IEnumerable<T> items, int count) => items.Take(count + 1).Count() == count;

        public static bool HasMoreThan<T>(this IEnumerable<T> items, int count) => items.Skip(count).Any();

        public static bool IsEmpty<T>(this IEnumerable<T> items) => !items.Any();

        public static bool IsEmpty(this string text) => string.IsNullOrEmpty(text);

        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> items) where T : class => items.Where(item => item != null);

        /// The value the selector gives for every item, or the default value when the items disagree or there are none.
        public static TValue GetCommonValue<T, TValue>(this IEnumerable<T> items, Func<T, TValue> selector)
        {
            var values = items.Select(selector).Distinct().Take(2).ToList();
            return values.Count == 1 ? values[0] : default(TValue);
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items) collection.Add(item);
        }
    }

    public static partial class HashCodeHelper
    {
        public static int CombineHashCodes(params object[] values)
        {
            unchecked
            {
                int hash = 17;
                foreach (var v in values) hash = hash * 31 + (v?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }

    /// A plain ICommand built from delegates.
    public partial class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public RelayCommand(Action<object> execute) : this(execute, null) { }
        public RelayCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
        public void Execute(object parameter) => _execute?.Invoke(parameter);
    }


}

namespace NationalInstruments.Core
{
    public enum DebugMessageSeverity
    {
        Normal,
        Warning,
        Error,
        Critical
    }

    /// A message for the user's message/debug output.
    public partial interface IDebugMessage
    {
        string Source { get; }
        DebugMessageSeverity Severity { get; }
        string Message { get; }
    }

    public partial class DebugMessage : IDebugMessage
    {
        public DebugMessage(string source, DebugMessageSeverity severity, string message)
        {
            Source = source;
            Severity = severity;
            Message = message;
        }

        public string Source { get; }
        public DebugMessageSeverity Severity { get; }
        public string Message { get; }
        public override string ToString() => Source + " [" + Severity + "]: " + Message;
    }
}
