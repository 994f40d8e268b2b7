// Stand-in for NI's editor framework (namespace NationalInstruments.CommonModel): written from the plug-in's callers; not NI code.
using System;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.CommonModel
{
    /// <summary>Direction of a terminal. Source is the same as Output, Destination the same as Input.</summary>
    public enum Direction
    {
        Undefined = 0,
        Unknown = Undefined,
        NotSpecified = Undefined,
        Input = 1,
        Destination = Input,
        Output = 2,
        Source = Output,
        InputOutput = 3,
        None = 4,
    }

    public enum TerminalSide
    {
        Left,
        Right,
        Top,
        Bottom,
    }

    /// <summary>Severity of a message, lowest first.</summary>
    public enum MessageSeverity
    {
        Debug = 0,
        Information = 1,
        Info = Information,
        Warning = 2,
        Error = 3,
    }

    /// <summary>Describes a kind of message: its text format ({0}, {1}... are the message's arguments).</summary>
    public partial class MessageDescriptor
    {
        public static readonly MessageDescriptor Empty = new MessageDescriptor(string.Empty, string.Empty);

        public MessageDescriptor(string id, string format)
        {
            Id = id;
            Format = format;
        }

        public string Id { get; }

        public string Format { get; }
    }

    /// <summary>Identifies one revision of a file (e.g. its time stamp and size); Invalid when there is none.</summary>
    public sealed partial class RevisionToken : IEquatable<RevisionToken>
    {
        public static readonly RevisionToken Invalid = new RevisionToken(string.Empty);

        public RevisionToken(string value)
        {
            Value = value ?? string.Empty;
        }

        public RevisionToken(DateTime lastWriteTimeUtc, long length)
            : this(lastWriteTimeUtc.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + length.ToString(System.Globalization.CultureInfo.InvariantCulture))
        {
        }

        public string Value { get; }

        public bool IsInvalid => Value.Length == 0;

        public bool Equals(RevisionToken other) => other != null && other.Value == Value;

        public override bool Equals(object obj) => Equals(obj as RevisionToken);

        public override int GetHashCode() => Value.GetHashCode();

        public static bool operator ==(RevisionToken a, RevisionToken b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));

        public static bool operator !=(RevisionToken a, RevisionToken b) => !(a == b);

        public override string ToString() => Value;
    }

    /// <summary>Writes a revision token as its text.</summary>
    public sealed partial class RevisionTokenSerializer : PropertySerializer
    {
        public static readonly RevisionTokenSerializer Instance = new RevisionTokenSerializer();

        private RevisionTokenSerializer()
            : base("RevisionToken", v => ((RevisionToken)v).Value, t => new RevisionToken(t))
        {
        }
    }
}
