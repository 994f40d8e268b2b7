using System;

// VeriStand host design-specific constants : Only constants that are the same across all flavors of VeriStand can be placed here
namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// VeriStand specific window constants
    /// </summary>
    public static class VeriStandGlobalConstants
    {
        /// <summary>
        /// VeriStand message window id string
        /// </summary>
        public const string VeriStandMessageWindowIdValue = "{B8D34F8F-AA90-45bb-81A5-DD8128362EF0}";

        /// <summary>
        /// Model Parameter Manager window id string
        /// </summary>
        public const string ModelParameterManagerWindowIdValue = "{34AB9942-6953-47ff-8416-CD3E4D6569FD}";

        /// <summary>
        /// Alarm Monitor window id string.
        /// </summary>
        public const string AlarmMonitorWindowIdValue = "{4743B92C-C843-491B-B73B-740BD4A91BD5}";

        /// <summary>
        /// Channel Data Viewer window id string.
        /// </summary>
        public const string ChannelDataViewerWindowIdValue = "{BA014F3B-254F-4468-AF46-A05C7EC94FBD}";

        /// <summary>
        /// System Definition palette window id string.
        /// </summary>
        public const string VeriStandSystemDefinitionPaletteWindowIdValue = "{cfcf2aa4-2323-441d-a606-dc50cc29452e}";

        /// <summary>
        /// Channel Fault Manager window id string.
        /// </summary>
        public const string ChannelFaultManagerWindowIdValue = "{716D04C3-8052-40A6-B825-56F21DDB798B}";

        /// <summary>
        /// Log Management window id string
        /// </summary>
        public const string LogManagementWindowIdValue = "{05F5E8D3-F171-40F7-8902-3E008A149074}";

        /// <summary>
        /// SDF FileId
        /// </summary>
        public const string SdfFileId = "3a41ca74-36ec-4aff-9219-9d05c8f91208";

        /// <summary>
        /// NextGen Project guid.
        /// </summary>
        public const string NextGenProjectId = "53735ba2-ebbf-4751-b2f2-531478d45887";

        /// <summary>
        /// Targets ID.
        /// </summary>
        public const string TargetsId = "775504BB-1485-13A6-56755DBF2C326980";

        /// <summary>
        /// Parameter from the model guid.
        /// </summary>
        public const string ParameterFromModelGuid = "6044613d-0461-4bf2-b855-f3a1ff12b214";

        /// <summary>
        /// Parameter guid.
        /// </summary>
        public const string ParameterGuid = "03D3B9A5-1485-13A6-56C6D6209A7E7998";

        /// <summary>
        /// Parameter section guid.
        /// </summary>
        public const string ParameterSectionGuid = "03D3BB0C-1485-13A6-56E10CEFF755E7D3";

        /// <summary>
        /// Thermocouple scale guid.
        /// </summary>
        public const string ThermocoupleScaleGuid = "cd329ab1-5480-6550-968d-1c9a5df7106c";

        /// <summary>
        /// Polynomial scale guid.
        /// </summary>
        public const string PolynomialScaleGuid = "efc327ee-9f55-5043-0433-babd68e52172";

        /// <summary>
        /// Lookup table scale guid.
        /// </summary>
        public const string LookupTableScaleGuid = "2e37de6d-be56-3367-4bd8-c77a6ea39ffa";

        /// <summary>
        /// Learning page string ID guid
        /// </summary>
        public const string LearningPageStringId = "{14511FC9-7CB6-472D-8E66-71AA4A2C407F}";

        /// <summary>
        /// Model Parameter Manager window id
        /// </summary>
        public static readonly Guid ModelParameterManagerWindowId = new Guid(ModelParameterManagerWindowIdValue);

        /// <summary>
        /// Channel Data Viewer window id
        /// </summary>
        public static readonly Guid ChannelDataViewerWindowId = new Guid(ChannelDataViewerWindowIdValue);

        /// <summary>
        /// Channel Fault Manager window id
        /// </summary>
        public static readonly Guid ChannelFaultManagerWindowId = new Guid(ChannelFaultManagerWindowIdValue);

        /// <summary>
        /// Log Management window id
        /// </summary>
        public static readonly Guid LogManagementWindowId = new Guid(LogManagementWindowIdValue);

        /// <summary>
        /// Alarm Monitor window id
        /// </summary>
        public static readonly Guid AlarmMonitorWindowId = new Guid(AlarmMonitorWindowIdValue);

        /// <summary>
        /// VeriStand System Definition Window Id
        /// </summary>
        public static readonly Guid VeriStandSystemDefinitionWindowId = new Guid(VeriStandSystemDefinitionPaletteWindowIdValue);

        /// <summary>
        /// Learning page ID
        /// </summary>
        public static readonly Guid LearningPageId = new Guid(LearningPageStringId);
    }
}
