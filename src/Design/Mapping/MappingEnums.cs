namespace NationalInstruments.VeriStand.Design.Mapping
{
    public enum ModelItemHierarchy
    {
        Parameters = 0, Signals = 1
    }

    /// <summary>
    /// Every member has an explicit number, so reordering the members leaves each value unchanged.
    /// </summary>
    public enum TargetOperatingSystem
    {
        PharLap = 0, // Real-time
        VxWorks = 1, // Real-time
        Windows = 2, // Host
        Linux_32_ARM = 3, // Node
        Linux_x64 = 4, // Host
    }
}
