// Stand-in for VeriStand's scripting API alarm types (namespace NationalInstruments.VeriStand.ScriptingAPI): written from the plug-in's callers; not NI code.
namespace NationalInstruments.VeriStand.ScriptingAPI
{
    /// <summary>One flag of an alarm (set, cleared, acknowledged): whether it is raised and when.</summary>
    public partial class AlarmFlagData
    {
        public AlarmFlagData()
        {
        }

        public AlarmFlagData(bool isActive, double absoluteTime)
        {
            IsActive = isActive;
            AbsoluteTime = absoluteTime;
        }

        public bool IsActive { get; set; }

        /// <summary>When the flag was raised, in seconds since 1904-01-01 UTC.</summary>
        public double AbsoluteTime { get; set; }

        public AlarmFlagData Clone() => new AlarmFlagData(IsActive, AbsoluteTime);
    }

    public enum AlarmMode
    {
        Normal,
        IndicateOnly,
        HighPriority,
    }
}
