namespace NationalInstruments.VeriStand.Resources {
    using System.Reflection;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class LocalizedStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LocalizedStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("NationalInstruments.VeriStand.Resources.LocalizedStrings", typeof(LocalizedStrings).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Acceleration_Name {
            get {
                return ResourceManager.GetString("Acceleration_Name", resourceCulture);
            }
        }
        
        internal static string Acceleration_VelocityChannel_LabelTitle {
            get {
                return ResourceManager.GetString("Acceleration_VelocityChannel_LabelTitle", resourceCulture);
            }
        }
        
        internal static string AlarmAcknowledgedTime {
            get {
                return ResourceManager.GetString("AlarmAcknowledgedTime", resourceCulture);
            }
        }
        
        internal static string AlarmBooleanLedModel_Name {
            get {
                return ResourceManager.GetString("AlarmBooleanLedModel_Name", resourceCulture);
            }
        }
        
        internal static string AlarmClearedTime {
            get {
                return ResourceManager.GetString("AlarmClearedTime", resourceCulture);
            }
        }
        
        internal static string AlarmCommands_AlarmLabelCommand_LabelTitle {
            get {
                return ResourceManager.GetString("AlarmCommands_AlarmLabelCommand_LabelTitle", resourceCulture);
            }
        }
        
        internal static string AlarmDelayDuration {
            get {
                return ResourceManager.GetString("AlarmDelayDuration", resourceCulture);
            }
        }
        
        internal static string AlarmHeaders_AlarmBlinkPeriodLabel {
            get {
                return ResourceManager.GetString("AlarmHeaders_AlarmBlinkPeriodLabel", resourceCulture);
            }
        }
        
        internal static string AlarmHighLimit {
            get {
                return ResourceManager.GetString("AlarmHighLimit", resourceCulture);
            }
        }
        
        internal static string AlarmLowLimit {
            get {
                return ResourceManager.GetString("AlarmLowLimit", resourceCulture);
            }
        }
        
        internal static string AlarmMonitorControl_DisplayName {
            get {
                return ResourceManager.GetString("AlarmMonitorControl_DisplayName", resourceCulture);
            }
        }
        
        internal static string AlarmMonitorControl_MenuDisplayName {
            get {
                return ResourceManager.GetString("AlarmMonitorControl_MenuDisplayName", resourceCulture);
            }
        }
        
        internal static string AlarmSetTime {
            get {
                return ResourceManager.GetString("AlarmSetTime", resourceCulture);
            }
        }
        
        internal static string AlarmsMappingNode_Name {
            get {
                return ResourceManager.GetString("AlarmsMappingNode_Name", resourceCulture);
            }
        }
        
        internal static string AlarmState {
            get {
                return ResourceManager.GetString("AlarmState", resourceCulture);
            }
        }
        
        internal static string Alias {
            get {
                return ResourceManager.GetString("Alias", resourceCulture);
            }
        }
        
        internal static string Alias_LinkedChannel_LabelTitle {
            get {
                return ResourceManager.GetString("Alias_LinkedChannel_LabelTitle", resourceCulture);
            }
        }
        
        internal static string Aliases {
            get {
                return ResourceManager.GetString("Aliases", resourceCulture);
            }
        }
        
        internal static string AliasMappingNode_Name {
            get {
                return ResourceManager.GetString("AliasMappingNode_Name", resourceCulture);
            }
        }
        
        internal static string AnnotationRibbonTabGroup_ContextualTabGroupName {
            get {
                return ResourceManager.GetString("AnnotationRibbonTabGroup_ContextualTabGroupName", resourceCulture);
            }
        }
        
        internal static string ApplicationName {
            get {
                return ResourceManager.GetString("ApplicationName", resourceCulture);
            }
        }
        
        internal static string AutoMap_CompletedMessage {
            get {
                return ResourceManager.GetString("AutoMap_CompletedMessage", resourceCulture);
            }
        }
        
        internal static string AutoMap_NoKnownDirectionHeaderText {
            get {
                return ResourceManager.GetString("AutoMap_NoKnownDirectionHeaderText", resourceCulture);
            }
        }
        
        internal static string AutoMap_ToolTip {
            get {
                return ResourceManager.GetString("AutoMap_ToolTip", resourceCulture);
            }
        }
        
        internal static string Average_Name {
            get {
                return ResourceManager.GetString("Average_Name", resourceCulture);
            }
        }
        
        internal static string BasicMappingDiagramNode_Name {
            get {
                return ResourceManager.GetString("BasicMappingDiagramNode_Name", resourceCulture);
            }
        }
        
        internal static string BooleanRenderProperties_HorizontalFalseContentImageName {
            get {
                return ResourceManager.GetString("BooleanRenderProperties_HorizontalFalseContentImageName", resourceCulture);
            }
        }
        
        internal static string BooleanRenderProperties_HorizontalFalseThumbImageName {
            get {
                return ResourceManager.GetString("BooleanRenderProperties_HorizontalFalseThumbImageName", resourceCulture);
            }
        }
        
        internal static string BooleanRenderProperties_HorizontalFalseTrackImageName {
            get {
                return ResourceManager.GetString("BooleanRenderProperties_HorizontalFalseTrackImageName", resourceCulture);
            }
        }
        
        internal static string BooleanRenderProperties_HorizontalTrueContentImageName {
            get {
                return ResourceManager.GetString("BooleanRenderProperties_HorizontalTrueContentImageName", resourceCulture);
            }
        }
        
        internal static string BooleanRenderProperties_HorizontalTrueThumbImageNamE {
            get {
                return ResourceManager.GetString("BooleanRenderProperties_HorizontalTrueThumbImageNamE", resourceCulture);
            }
        }
        
        internal static string BooleanRenderProperties_HorizontalTrueTrackImageName {
            get {
                return ResourceManager.GetString("BooleanRenderProperties_HorizontalTrueTrackImageName", resourceCulture);
            }
        }
        
        internal static string BooleanRenderProperties_VerticalFalseContentImageName {
            get {
                return ResourceManager.GetString("BooleanRenderProperties_VerticalFalseContentImageName", resourceCulture);
            }
        }
        
        internal static string BooleanRenderProperties_VerticalFalseThumbImageName {
            get {
                return ResourceManager.GetString("BooleanRenderProperties_VerticalFalseThumbImageName", resourceCulture);
            }
        }
        
        internal static string BooleanRenderProperties_VerticalFalseTrackImageName {
            get {
                return ResourceManager.GetString("BooleanRenderProperties_VerticalFalseTrackImageName", resourceCulture);
            }
        }
        
        internal static string BooleanRenderProperties_VerticalTrueContentImageName {
            get {
                return ResourceManager.GetString("BooleanRenderProperties_VerticalTrueContentImageName", resourceCulture);
            }
        }
        
        internal static string BooleanRenderProperties_VerticalTrueThumbImageName {
            get {
                return ResourceManager.GetString("BooleanRenderProperties_VerticalTrueThumbImageName", resourceCulture);
            }
        }
        
        internal static string BooleanRenderProperties_VerticalTrueTrackImageName {
            get {
                return ResourceManager.GetString("BooleanRenderProperties_VerticalTrueTrackImageName", resourceCulture);
            }
        }
        
        internal static string BooleanRibbonTabGroup_ContextualTabGroupName {
            get {
                return ResourceManager.GetString("BooleanRibbonTabGroup_ContextualTabGroupName", resourceCulture);
            }
        }
        
        internal static string Bundle {
            get {
                return ResourceManager.GetString("Bundle", resourceCulture);
            }
        }
        
        internal static string CalibrationsFailedToLoadTitle {
            get {
                return ResourceManager.GetString("CalibrationsFailedToLoadTitle", resourceCulture);
            }
        }
        
        internal static string CalibrationsFailedToSaveTitle {
            get {
                return ResourceManager.GetString("CalibrationsFailedToSaveTitle", resourceCulture);
            }
        }
        
        internal static string CannotMapVectorChannel {
            get {
                return ResourceManager.GetString("CannotMapVectorChannel", resourceCulture);
            }
        }
        
        internal static string CANPort_Name {
            get {
                return ResourceManager.GetString("CANPort_Name", resourceCulture);
            }
        }
        
        internal static string CC_Accel_XChan_Name {
            get {
                return ResourceManager.GetString("CC_Accel_XChan_Name", resourceCulture);
            }
        }
        
        internal static string CC_Ave_Chan_Name {
            get {
                return ResourceManager.GetString("CC_Ave_Chan_Name", resourceCulture);
            }
        }
        
        internal static string CC_Cond_WChan_Name {
            get {
                return ResourceManager.GetString("CC_Cond_WChan_Name", resourceCulture);
            }
        }
        
        internal static string CC_Cond_XChan_Name {
            get {
                return ResourceManager.GetString("CC_Cond_XChan_Name", resourceCulture);
            }
        }
        
        internal static string CC_Cond_YChan_Name {
            get {
                return ResourceManager.GetString("CC_Cond_YChan_Name", resourceCulture);
            }
        }
        
        internal static string CC_Cond_ZChan_Name {
            get {
                return ResourceManager.GetString("CC_Cond_ZChan_Name", resourceCulture);
            }
        }
        
        internal static string CC_Lowpass_Chan_Name {
            get {
                return ResourceManager.GetString("CC_Lowpass_Chan_Name", resourceCulture);
            }
        }
        
        internal static string CC_Max_XChan_Name {
            get {
                return ResourceManager.GetString("CC_Max_XChan_Name", resourceCulture);
            }
        }
        
        internal static string CC_Max_YChan_Name {
            get {
                return ResourceManager.GetString("CC_Max_YChan_Name", resourceCulture);
            }
        }
        
        internal static string CC_Min_XValue_Name {
            get {
                return ResourceManager.GetString("CC_Min_XValue_Name", resourceCulture);
            }
        }
        
        internal static string CC_Min_YValue_Name {
            get {
                return ResourceManager.GetString("CC_Min_YValue_Name", resourceCulture);
            }
        }
        
        internal static string CC_Peak_XChan_Name {
            get {
                return ResourceManager.GetString("CC_Peak_XChan_Name", resourceCulture);
            }
        }
        
        internal static string Channel {
            get {
                return ResourceManager.GetString("Channel", resourceCulture);
            }
        }
        
        internal static string ChannelColumnName {
            get {
                return ResourceManager.GetString("ChannelColumnName", resourceCulture);
            }
        }
        
        internal static string ChannelDataViewerControl_DisplayName {
            get {
                return ResourceManager.GetString("ChannelDataViewerControl_DisplayName", resourceCulture);
            }
        }
        
        internal static string ChannelDataViewerControl_MenuDisplayName {
            get {
                return ResourceManager.GetString("ChannelDataViewerControl_MenuDisplayName", resourceCulture);
            }
        }
        
        internal static string ChannelDiagram_ToolTipFormat {
            get {
                return ResourceManager.GetString("ChannelDiagram_ToolTipFormat", resourceCulture);
            }
        }
        
        internal static string ChannelFaultManagerControl_DisplayName {
            get {
                return ResourceManager.GetString("ChannelFaultManagerControl_DisplayName", resourceCulture);
            }
        }
        
        internal static string ChannelFaultManagerControl_MenuDisplayName {
            get {
                return ResourceManager.GetString("ChannelFaultManagerControl_MenuDisplayName", resourceCulture);
            }
        }
        
        internal static string Channels {
            get {
                return ResourceManager.GetString("Channels", resourceCulture);
            }
        }
        
        internal static string ChannelTable_RemovedContent_Format {
            get {
                return ResourceManager.GetString("ChannelTable_RemovedContent_Format", resourceCulture);
            }
        }
        
        internal static string ChannelTableHeader_MultipleItemsSelected_FormatString {
            get {
                return ResourceManager.GetString("ChannelTableHeader_MultipleItemsSelected_FormatString", resourceCulture);
            }
        }
        
        internal static string ChannelTableHeader_OneItemSelected_FormatString {
            get {
                return ResourceManager.GetString("ChannelTableHeader_OneItemSelected_FormatString", resourceCulture);
            }
        }
        
        internal static string ChartCommands_MemoryPerChannelText {
            get {
                return ResourceManager.GetString("ChartCommands_MemoryPerChannelText", resourceCulture);
            }
        }
        
        internal static string ChartStreamingRateLabel {
            get {
                return ResourceManager.GetString("ChartStreamingRateLabel", resourceCulture);
            }
        }
        
        internal static string ComboBoxRibbonTabGroup_ContextualTabGroupName {
            get {
                return ResourceManager.GetString("ComboBoxRibbonTabGroup_ContextualTabGroupName", resourceCulture);
            }
        }
        
        internal static string CommonRenderProperties_DisabledImageName {
            get {
                return ResourceManager.GetString("CommonRenderProperties_DisabledImageName", resourceCulture);
            }
        }
        
        internal static string CommonRenderProperties_FocusedImageName {
            get {
                return ResourceManager.GetString("CommonRenderProperties_FocusedImageName", resourceCulture);
            }
        }
        
        internal static string CommonRenderProperties_MouseOverImageName {
            get {
                return ResourceManager.GetString("CommonRenderProperties_MouseOverImageName", resourceCulture);
            }
        }
        
        internal static string CommonRenderProperties_PressedImageName {
            get {
                return ResourceManager.GetString("CommonRenderProperties_PressedImageName", resourceCulture);
            }
        }
        
        internal static string CompareToWrongClass {
            get {
                return ResourceManager.GetString("CompareToWrongClass", resourceCulture);
            }
        }
        
        internal static string CompositionHostChanged {
            get {
                return ResourceManager.GetString("CompositionHostChanged", resourceCulture);
            }
        }
        
        internal static string Conditional_Name {
            get {
                return ResourceManager.GetString("Conditional_Name", resourceCulture);
            }
        }
        
        internal static string ConfigureParameterImportDialog_Caption {
            get {
                return ResourceManager.GetString("ConfigureParameterImportDialog_Caption", resourceCulture);
            }
        }
        
        internal static string ConfigureParameterImportDialog_ErrorDetails {
            get {
                return ResourceManager.GetString("ConfigureParameterImportDialog_ErrorDetails", resourceCulture);
            }
        }
        
        internal static string ConfigureParameterImportDialog_ErrorMessage {
            get {
                return ResourceManager.GetString("ConfigureParameterImportDialog_ErrorMessage", resourceCulture);
            }
        }
        
        internal static string ContextMenuCommands_VisibleParts_Label {
            get {
                return ResourceManager.GetString("ContextMenuCommands_VisibleParts_Label", resourceCulture);
            }
        }
        
        internal static string CreateNewProjectFailure {
            get {
                return ResourceManager.GetString("CreateNewProjectFailure", resourceCulture);
            }
        }
        
        internal static string CursorModel_Name {
            get {
                return ResourceManager.GetString("CursorModel_Name", resourceCulture);
            }
        }
        
        internal static string CustomDevice_Name {
            get {
                return ResourceManager.GetString("CustomDevice_Name", resourceCulture);
            }
        }
        
        internal static string Database_FileChanged {
            get {
                return ResourceManager.GetString("Database_FileChanged", resourceCulture);
            }
        }
        
        internal static string DeploymentCommands_InvalidGatewayAddress_Caption {
            get {
                return ResourceManager.GetString("DeploymentCommands_InvalidGatewayAddress_Caption", resourceCulture);
            }
        }
        
        internal static string DeploymentCommands_InvalidGatewayAddress_Message {
            get {
                return ResourceManager.GetString("DeploymentCommands_InvalidGatewayAddress_Message", resourceCulture);
            }
        }
        
        internal static string DeploymentCommands_UpdatingGateway_Caption {
            get {
                return ResourceManager.GetString("DeploymentCommands_UpdatingGateway_Caption", resourceCulture);
            }
        }
        
        internal static string DeploymentCommands_UpdatingGateway_Message {
            get {
                return ResourceManager.GetString("DeploymentCommands_UpdatingGateway_Message", resourceCulture);
            }
        }
        
        internal static string DeploymentError_UnmappedAliases {
            get {
                return ResourceManager.GetString("DeploymentError_UnmappedAliases", resourceCulture);
            }
        }
        
        internal static string DetailsColumnName {
            get {
                return ResourceManager.GetString("DetailsColumnName", resourceCulture);
            }
        }
        
        internal static string DiademNotInstalled {
            get {
                return ResourceManager.GetString("DiademNotInstalled", resourceCulture);
            }
        }
        
        internal static string DifferentSysDef {
            get {
                return ResourceManager.GetString("DifferentSysDef", resourceCulture);
            }
        }
        
        internal static string DifferentSystemDefinitionDeployed {
            get {
                return ResourceManager.GetString("DifferentSystemDefinitionDeployed", resourceCulture);
            }
        }
        
        internal static string DuplicateLoggingChannel {
            get {
                return ResourceManager.GetString("DuplicateLoggingChannel", resourceCulture);
            }
        }
        
        internal static string DuplicateSystemDefinitionDialog_MessageText {
            get {
                return ResourceManager.GetString("DuplicateSystemDefinitionDialog_MessageText", resourceCulture);
            }
        }
        
        internal static string DuplicateSystemDefinitionDialog_Title {
            get {
                return ResourceManager.GetString("DuplicateSystemDefinitionDialog_Title", resourceCulture);
            }
        }
        
        internal static string ExamplePageHeader {
            get {
                return ResourceManager.GetString("ExamplePageHeader", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_ConfigAndRunDescription {
            get {
                return ResourceManager.GetString("FeaturedContent_ConfigAndRunDescription", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_ConfigAndRunTitle {
            get {
                return ResourceManager.GetString("FeaturedContent_ConfigAndRunTitle", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_ExtendingVeriStandDescription {
            get {
                return ResourceManager.GetString("FeaturedContent_ExtendingVeriStandDescription", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_ExtendingVeriStandTitle {
            get {
                return ResourceManager.GetString("FeaturedContent_ExtendingVeriStandTitle", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_GettingStartedDescription {
            get {
                return ResourceManager.GetString("FeaturedContent_GettingStartedDescription", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_GettingStartedTitle {
            get {
                return ResourceManager.GetString("FeaturedContent_GettingStartedTitle", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_HILModelIntegrationDescription {
            get {
                return ResourceManager.GetString("FeaturedContent_HILModelIntegrationDescription", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_HILModelIntegrationTitle {
            get {
                return ResourceManager.GetString("FeaturedContent_HILModelIntegrationTitle", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_ITIOffRoadDescription {
            get {
                return ResourceManager.GetString("FeaturedContent_ITIOffRoadDescription", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_ITIOffRoadTitle {
            get {
                return ResourceManager.GetString("FeaturedContent_ITIOffRoadTitle", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_LearnHILFundamentalsDescription {
            get {
                return ResourceManager.GetString("FeaturedContent_LearnHILFundamentalsDescription", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_LearnHILFundamentalsTitle {
            get {
                return ResourceManager.GetString("FeaturedContent_LearnHILFundamentalsTitle", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_TortalixAvioDescription {
            get {
                return ResourceManager.GetString("FeaturedContent_TortalixAvioDescription", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_TortalixAvioTitle {
            get {
                return ResourceManager.GetString("FeaturedContent_TortalixAvioTitle", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_ReconfigurableHILSimulatorDescription {
            get {
                return ResourceManager.GetString("FeaturedContent_ReconfigurableHILSimulatorDescription", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_ReconfigurableHILSimulatorTitle {
            get {
                return ResourceManager.GetString("FeaturedContent_ReconfigurableHILSimulatorTitle", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_RalnotraFighterPlaneDescription {
            get {
                return ResourceManager.GetString("FeaturedContent_RalnotraFighterPlaneDescription", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_RalnotraFighterPlaneTitle {
            get {
                return ResourceManager.GetString("FeaturedContent_RalnotraFighterPlaneTitle", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_WhatIsNewDescription {
            get {
                return ResourceManager.GetString("FeaturedContent_WhatIsNewDescription", resourceCulture);
            }
        }
        
        internal static string FeaturedContent_WhatIsNewTitle {
            get {
                return ResourceManager.GetString("FeaturedContent_WhatIsNewTitle", resourceCulture);
            }
        }
        
        internal static string FlexRayPort_Name {
            get {
                return ResourceManager.GetString("FlexRayPort_Name", resourceCulture);
            }
        }
        
        internal static string Formula_Name {
            get {
                return ResourceManager.GetString("Formula_Name", resourceCulture);
            }
        }
        
        internal static string FormulaEditor_Tooltip_VariableUsage {
            get {
                return ResourceManager.GetString("FormulaEditor_Tooltip_VariableUsage", resourceCulture);
            }
        }
        
        internal static string FormulaError_ClosingBracketMissing {
            get {
                return ResourceManager.GetString("FormulaError_ClosingBracketMissing", resourceCulture);
            }
        }
        
        internal static string FormulaError_ClosingParenthesisMissing {
            get {
                return ResourceManager.GetString("FormulaError_ClosingParenthesisMissing", resourceCulture);
            }
        }
        
        internal static string FormulaError_InvalidFunctionOrVariable {
            get {
                return ResourceManager.GetString("FormulaError_InvalidFunctionOrVariable", resourceCulture);
            }
        }
        
        internal static string FormulaError_InvalidVariableName {
            get {
                return ResourceManager.GetString("FormulaError_InvalidVariableName", resourceCulture);
            }
        }
        
        internal static string FormulaError_LeadingOrTrailingWhiteSpaceInVariable {
            get {
                return ResourceManager.GetString("FormulaError_LeadingOrTrailingWhiteSpaceInVariable", resourceCulture);
            }
        }
        
        internal static string FormulaError_NoVariablesUsed {
            get {
                return ResourceManager.GetString("FormulaError_NoVariablesUsed", resourceCulture);
            }
        }
        
        internal static string FPGADevice_Name {
            get {
                return ResourceManager.GetString("FPGADevice_Name", resourceCulture);
            }
        }
        
        internal static string GetAllAlarmsWhileDisconnected {
            get {
                return ResourceManager.GetString("GetAllAlarmsWhileDisconnected", resourceCulture);
            }
        }
        
        internal static string GetAllFaultsNullInterface {
            get {
                return ResourceManager.GetString("GetAllFaultsNullInterface", resourceCulture);
            }
        }
        
        internal static string GetChannelValuesWhileNoInterface {
            get {
                return ResourceManager.GetString("GetChannelValuesWhileNoInterface", resourceCulture);
            }
        }
        
        internal static string GetModelParametersWithNullInterface {
            get {
                return ResourceManager.GetString("GetModelParametersWithNullInterface", resourceCulture);
            }
        }
        
        internal static string GetMultipleSystemNodesDataReturnedNoData {
            get {
                return ResourceManager.GetString("GetMultipleSystemNodesDataReturnedNoData", resourceCulture);
            }
        }
        
        internal static string GraphBaseViewModel_PartsCommandName {
            get {
                return ResourceManager.GetString("GraphBaseViewModel_PartsCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_AreaPlotStyleCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_AreaPlotStyleCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_CrosshairStyleCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_CrosshairStyleCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_CursorTargetShapeCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_CursorTargetShapeCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_LineAndPointPlotStyleCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_LineAndPointPlotStyleCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_LinePlotStyleCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_LinePlotStyleCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_LineStyleCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_LineStyleCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_PlotAreaMarginSubgroup {
            get {
                return ResourceManager.GetString("GraphCommands_PlotAreaMarginSubgroup", resourceCulture);
            }
        }
        
        internal static string GraphCommands_PlotStyleCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_PlotStyleCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_PointPlotStyleCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_PointPlotStyleCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_PointStyleCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_PointStyleCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_PointStyleCrossCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_PointStyleCrossCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_PointStyleDiamondCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_PointStyleDiamondCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_PointStyleEllipseCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_PointStyleEllipseCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_PointStylePlusCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_PointStylePlusCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_PointStyleRectangleCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_PointStyleRectangleCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_ResetAxisDigitCountCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_ResetAxisDigitCountCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetAllCrosshairsCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_SetAllCrosshairsCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetAxisAutoScaleCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_SetAxisAutoScaleCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetAxisAutoScaleFitExactlyName {
            get {
                return ResourceManager.GetString("GraphCommands_SetAxisAutoScaleFitExactlyName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetAxisAutoScaleFitLooselyName {
            get {
                return ResourceManager.GetString("GraphCommands_SetAxisAutoScaleFitLooselyName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetAxisAutoScaleFitNoneName {
            get {
                return ResourceManager.GetString("GraphCommands_SetAxisAutoScaleFitNoneName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetAxisDigitCountCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_SetAxisDigitCountCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetAxisDigitTypeCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_SetAxisDigitTypeCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetAxisLabelCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_SetAxisLabelCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetCursorFillName {
            get {
                return ResourceManager.GetString("GraphCommands_SetCursorFillName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetDisplayDigitsCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_SetDisplayDigitsCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetLabelFontCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_SetLabelFontCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetNoCrosshairsCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_SetNoCrosshairsCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetOnlyHorizontalCrosshairCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_SetOnlyHorizontalCrosshairCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetOnlyVerticalCrosshairCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_SetOnlyVerticalCrosshairCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetPlotFillStyleNegativeInfinityCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_SetPlotFillStyleNegativeInfinityCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetPlotFillStyleNoneCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_SetPlotFillStyleNoneCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetPlotFillStylePositiveInfinityCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_SetPlotFillStylePositiveInfinityCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_SetPlotFillStyleZeroCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_SetPlotFillStyleZeroCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_ShowAxisCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_ShowAxisCommandName", resourceCulture);
            }
        }
        
        internal static string GraphCommands_ToggleSuppressScaleLayoutCommandName {
            get {
                return ResourceManager.GetString("GraphCommands_ToggleSuppressScaleLayoutCommandName", resourceCulture);
            }
        }
        
        internal static string GraphRenderProperties_ScaleLegendAutoScaleImagName {
            get {
                return ResourceManager.GetString("GraphRenderProperties_ScaleLegendAutoScaleImagName", resourceCulture);
            }
        }
        
        internal static string GraphRenderProperties_ScaleLegendLockAutoScaleImageName {
            get {
                return ResourceManager.GetString("GraphRenderProperties_ScaleLegendLockAutoScaleImageName", resourceCulture);
            }
        }
        
        internal static string GraphRenderProperties_ScaleLegendUnlockAutoScaleImageName {
            get {
                return ResourceManager.GetString("GraphRenderProperties_ScaleLegendUnlockAutoScaleImageName", resourceCulture);
            }
        }
        
        internal static string ImageButton_DocumentationName {
            get {
                return ResourceManager.GetString("ImageButton_DocumentationName", resourceCulture);
            }
        }
        
        internal static string ImageCommands_StretchCommandName {
            get {
                return ResourceManager.GetString("ImageCommands_StretchCommandName", resourceCulture);
            }
        }
        
        internal static string ImportFaultFileIvalidFormat {
            get {
                return ResourceManager.GetString("ImportFaultFileIvalidFormat", resourceCulture);
            }
        }
        
        internal static string ImportFaultInvalidItems {
            get {
                return ResourceManager.GetString("ImportFaultInvalidItems", resourceCulture);
            }
        }
        
        internal static string ImportParametersTitle {
            get {
                return ResourceManager.GetString("ImportParametersTitle", resourceCulture);
            }
        }
        
        internal static string ImportSignalsTitle {
            get {
                return ResourceManager.GetString("ImportSignalsTitle", resourceCulture);
            }
        }
        
        internal static string InvalidChannelPath {
            get {
                return ResourceManager.GetString("InvalidChannelPath", resourceCulture);
            }
        }
        
        internal static string InvalidDiademScriptPath {
            get {
                return ResourceManager.GetString("InvalidDiademScriptPath", resourceCulture);
            }
        }
        
        internal static string InvalidDiademTemplatePath {
            get {
                return ResourceManager.GetString("InvalidDiademTemplatePath", resourceCulture);
            }
        }
        
        internal static string InvalidImageType {
            get {
                return ResourceManager.GetString("InvalidImageType", resourceCulture);
            }
        }
        
        internal static string InvalidLoggingTriggerFormula {
            get {
                return ResourceManager.GetString("InvalidLoggingTriggerFormula", resourceCulture);
            }
        }
        
        internal static string InvalidParameterImports {
            get {
                return ResourceManager.GetString("InvalidParameterImports", resourceCulture);
            }
        }
        
        internal static string InvalidSysDef {
            get {
                return ResourceManager.GetString("InvalidSysDef", resourceCulture);
            }
        }
        
        internal static string InvalidValue {
            get {
                return ResourceManager.GetString("InvalidValue", resourceCulture);
            }
        }
        
        internal static string LINPort_Name {
            get {
                return ResourceManager.GetString("LINPort_Name", resourceCulture);
            }
        }
        
        internal static string LoadWarning_NoLegacyProjectFile_Description {
            get {
                return ResourceManager.GetString("LoadWarning_NoLegacyProjectFile_Description", resourceCulture);
            }
        }
        
        internal static string LoadWarning_NoLegacyProjectFile_Title {
            get {
                return ResourceManager.GetString("LoadWarning_NoLegacyProjectFile_Title", resourceCulture);
            }
        }
        
        internal static string LobbyLearningDescription {
            get {
                return ResourceManager.GetString("LobbyLearningDescription", resourceCulture);
            }
        }
        
        internal static string LobbyProjectDescription {
            get {
                return ResourceManager.GetString("LobbyProjectDescription", resourceCulture);
            }
        }
        
        internal static string LogChannelPathInvalid {
            get {
                return ResourceManager.GetString("LogChannelPathInvalid", resourceCulture);
            }
        }
        
        internal static string LogChannelPathOrNameBlank {
            get {
                return ResourceManager.GetString("LogChannelPathOrNameBlank", resourceCulture);
            }
        }
        
        internal static string LogFileMappingNameEmpty {
            get {
                return ResourceManager.GetString("LogFileMappingNameEmpty", resourceCulture);
            }
        }
        
        internal static string LogFileMappingPathInvalid {
            get {
                return ResourceManager.GetString("LogFileMappingPathInvalid", resourceCulture);
            }
        }
        
        internal static string LogFilePathEmpty {
            get {
                return ResourceManager.GetString("LogFilePathEmpty", resourceCulture);
            }
        }
        
        internal static string LoggingGroupName {
            get {
                return ResourceManager.GetString("LoggingGroupName", resourceCulture);
            }
        }
        
        internal static string LoggingGroupName1 {
            get {
                return ResourceManager.GetString("LoggingGroupName1", resourceCulture);
            }
        }
        
        internal static string LoggingSpecificationDocument_MenuDisplayName {
            get {
                return ResourceManager.GetString("LoggingSpecificationDocument_MenuDisplayName", resourceCulture);
            }
        }
        
        internal static string LoggingSpecificationDocumentType_DefaultDocumentName {
            get {
                return ResourceManager.GetString("LoggingSpecificationDocumentType_DefaultDocumentName", resourceCulture);
            }
        }
        
        internal static string LogSpecChannelNameColumn {
            get {
                return ResourceManager.GetString("LogSpecChannelNameColumn", resourceCulture);
            }
        }
        
        internal static string LogSpecChannelPathColumn {
            get {
                return ResourceManager.GetString("LogSpecChannelPathColumn", resourceCulture);
            }
        }
        
        internal static string LogSpecGroupColumn {
            get {
                return ResourceManager.GetString("LogSpecGroupColumn", resourceCulture);
            }
        }
        
        internal static string LooseFileProjectDisplayName {
            get {
                return ResourceManager.GetString("LooseFileProjectDisplayName", resourceCulture);
            }
        }
        
        internal static string LowpassFilter_Name {
            get {
                return ResourceManager.GetString("LowpassFilter_Name", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_Acceleration_VelocityOutputUnassigned {
            get {
                return ResourceManager.GetString("MappingDiagram_Acceleration_VelocityOutputUnassigned", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_Alias_InvalidLinkedChannel {
            get {
                return ResourceManager.GetString("MappingDiagram_Alias_InvalidLinkedChannel", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_CalculatedChannelInputAdded {
            get {
                return ResourceManager.GetString("MappingDiagram_CalculatedChannelInputAdded", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_CalculatedChannelInputChannelUnspecified {
            get {
                return ResourceManager.GetString("MappingDiagram_CalculatedChannelInputChannelUnspecified", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_CalculatedChannelInputChannelUnspecifiedAndNoConstant {
            get {
                return ResourceManager.GetString("MappingDiagram_CalculatedChannelInputChannelUnspecifiedAndNoConstant", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_CalculatedChannelInputConfiguredToUseConstant {
            get {
                return ResourceManager.GetString("MappingDiagram_CalculatedChannelInputConfiguredToUseConstant", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_CalculatedChannelInputConnectedToBundle {
            get {
                return ResourceManager.GetString("MappingDiagram_CalculatedChannelInputConnectedToBundle", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_CalculatedChannelInputOnInaccessibleTarget {
            get {
                return ResourceManager.GetString("MappingDiagram_CalculatedChannelInputOnInaccessibleTarget", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_ChannelAdded {
            get {
                return ResourceManager.GetString("MappingDiagram_ChannelAdded", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_ChannelMappedToSelf {
            get {
                return ResourceManager.GetString("MappingDiagram_ChannelMappedToSelf", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_ChannelRemoved {
            get {
                return ResourceManager.GetString("MappingDiagram_ChannelRemoved", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_ChannelsChanged {
            get {
                return ResourceManager.GetString("MappingDiagram_ChannelsChanged", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_DragDrop_ErrorMessage {
            get {
                return ResourceManager.GetString("MappingDiagram_DragDrop_ErrorMessage", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_ExpandBundle {
            get {
                return ResourceManager.GetString("MappingDiagram_ExpandBundle", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_Formula_VariableNotFound {
            get {
                return ResourceManager.GetString("MappingDiagram_Formula_VariableNotFound", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_HideTerminal {
            get {
                return ResourceManager.GetString("MappingDiagram_HideTerminal", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_HideUnusedTerminals {
            get {
                return ResourceManager.GetString("MappingDiagram_HideUnusedTerminals", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_InvalidChannelReference {
            get {
                return ResourceManager.GetString("MappingDiagram_InvalidChannelReference", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_LocateDatabase {
            get {
                return ResourceManager.GetString("MappingDiagram_LocateDatabase", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_LooseEnds {
            get {
                return ResourceManager.GetString("MappingDiagram_LooseEnds", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_MappingAdded {
            get {
                return ResourceManager.GetString("MappingDiagram_MappingAdded", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_MappingDimensionMismatch {
            get {
                return ResourceManager.GetString("MappingDiagram_MappingDimensionMismatch", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_MappingRemovedOrInvalid {
            get {
                return ResourceManager.GetString("MappingDiagram_MappingRemovedOrInvalid", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_MultipleChannelsRemovedFromTerminalBundle {
            get {
                return ResourceManager.GetString("MappingDiagram_MultipleChannelsRemovedFromTerminalBundle", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_MultipleMappingsRemovedOrInvalid {
            get {
                return ResourceManager.GetString("MappingDiagram_MultipleMappingsRemovedOrInvalid", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_MultipleSources {
            get {
                return ResourceManager.GetString("MappingDiagram_MultipleSources", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_NoDataSource {
            get {
                return ResourceManager.GetString("MappingDiagram_NoDataSource", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_NodeAdded {
            get {
                return ResourceManager.GetString("MappingDiagram_NodeAdded", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_NodeRemoved {
            get {
                return ResourceManager.GetString("MappingDiagram_NodeRemoved", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_PartiallyRemovedBundle_MultipleChannels {
            get {
                return ResourceManager.GetString("MappingDiagram_PartiallyRemovedBundle_MultipleChannels", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_PartiallyRemovedBundle_SingleChannel {
            get {
                return ResourceManager.GetString("MappingDiagram_PartiallyRemovedBundle_SingleChannel", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_PeakAndValley_OffsetOutputUnassigned {
            get {
                return ResourceManager.GetString("MappingDiagram_PeakAndValley_OffsetOutputUnassigned", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_PeakAndValley_ValleyOutputUnassigned {
            get {
                return ResourceManager.GetString("MappingDiagram_PeakAndValley_ValleyOutputUnassigned", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_RemoveAllBrokenTerminals {
            get {
                return ResourceManager.GetString("MappingDiagram_RemoveAllBrokenTerminals", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_RemoveBrokenTerminal {
            get {
                return ResourceManager.GetString("MappingDiagram_RemoveBrokenTerminal", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_RemoveNumberUnmappedFromBundle {
            get {
                return ResourceManager.GetString("MappingDiagram_RemoveNumberUnmappedFromBundle", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_RenameTerminal {
            get {
                return ResourceManager.GetString("MappingDiagram_RenameTerminal", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_RenameTerminalDialog_Prompt {
            get {
                return ResourceManager.GetString("MappingDiagram_RenameTerminalDialog_Prompt", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_ShowTerminals {
            get {
                return ResourceManager.GetString("MappingDiagram_ShowTerminals", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_SourceChannelDeleted {
            get {
                return ResourceManager.GetString("MappingDiagram_SourceChannelDeleted", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_TerminalLayoutStrategy_Note {
            get {
                return ResourceManager.GetString("MappingDiagram_TerminalLayoutStrategy_Note", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_TerminalName_InvalidCharactersMessage {
            get {
                return ResourceManager.GetString("MappingDiagram_TerminalName_InvalidCharactersMessage", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_TerminalName_InvisibleNameMessage {
            get {
                return ResourceManager.GetString("MappingDiagram_TerminalName_InvisibleNameMessage", resourceCulture);
            }
        }
        
        internal static string MappingDiagram_XnetDeviceMappingNode_NoAssociatedDatabase {
            get {
                return ResourceManager.GetString("MappingDiagram_XnetDeviceMappingNode_NoAssociatedDatabase", resourceCulture);
            }
        }
        
        internal static string MappingDiagramWiringTool_RemoveBrokenItemsAndInformationCommand_Name {
            get {
                return ResourceManager.GetString("MappingDiagramWiringTool_RemoveBrokenItemsAndInformationCommand_Name", resourceCulture);
            }
        }
        
        internal static string MappingWire_Name {
            get {
                return ResourceManager.GetString("MappingWire_Name", resourceCulture);
            }
        }
        
        internal static string MappingWireComment_CommandHeader {
            get {
                return ResourceManager.GetString("MappingWireComment_CommandHeader", resourceCulture);
            }
        }
        
        internal static string MappingWireComment_Name {
            get {
                return ResourceManager.GetString("MappingWireComment_Name", resourceCulture);
            }
        }
        
        internal static string Maximum_Name {
            get {
                return ResourceManager.GetString("Maximum_Name", resourceCulture);
            }
        }
        
        internal static string Minimum_Name {
            get {
                return ResourceManager.GetString("Minimum_Name", resourceCulture);
            }
        }
        
        internal static string MissingVariableMapping {
            get {
                return ResourceManager.GetString("MissingVariableMapping", resourceCulture);
            }
        }
        
        internal static string Model_must_be_of_type_BooleanButtonModel {
            get {
                return ResourceManager.GetString("Model_must_be_of_type_BooleanButtonModel", resourceCulture);
            }
        }
        
        internal static string Model_must_be_of_type_BooleanLEDModel {
            get {
                return ResourceManager.GetString("Model_must_be_of_type_BooleanLEDModel", resourceCulture);
            }
        }
        
        internal static string Model_must_be_of_type_BooleanSwitchModel {
            get {
                return ResourceManager.GetString("Model_must_be_of_type_BooleanSwitchModel", resourceCulture);
            }
        }
        
        internal static string ModelName {
            get {
                return ResourceManager.GetString("ModelName", resourceCulture);
            }
        }
        
        internal static string ModelParameterManagerControl_DisplayName {
            get {
                return ResourceManager.GetString("ModelParameterManagerControl_DisplayName", resourceCulture);
            }
        }
        
        internal static string ModelParameterManagerControl_MenuDisplayName {
            get {
                return ResourceManager.GetString("ModelParameterManagerControl_MenuDisplayName", resourceCulture);
            }
        }
        
        internal static string ModelSignalRowModel_SignalNotFound {
            get {
                return ResourceManager.GetString("ModelSignalRowModel_SignalNotFound", resourceCulture);
            }
        }
        
        internal static string ModelSignalViewer_NoSignalsSelectedHint {
            get {
                return ResourceManager.GetString("ModelSignalViewer_NoSignalsSelectedHint", resourceCulture);
            }
        }
        
        internal static string ModelSignalViewer_NoSignalsSelectedMessage {
            get {
                return ResourceManager.GetString("ModelSignalViewer_NoSignalsSelectedMessage", resourceCulture);
            }
        }
        
        internal static string NameColumnName {
            get {
                return ResourceManager.GetString("NameColumnName", resourceCulture);
            }
        }
        
        internal static string NameCommand_MultipleSelected {
            get {
                return ResourceManager.GetString("NameCommand_MultipleSelected", resourceCulture);
            }
        }
        
        internal static string NoFileChosen {
            get {
                return ResourceManager.GetString("NoFileChosen", resourceCulture);
            }
        }
        
        internal static string NoSystemDefinitionDeployed {
            get {
                return ResourceManager.GetString("NoSystemDefinitionDeployed", resourceCulture);
            }
        }
        
        internal static string NoSystemDefinitionFileLoaded {
            get {
                return ResourceManager.GetString("NoSystemDefinitionFileLoaded", resourceCulture);
            }
        }
        
        internal static string NumericPointerCommands_ScaleAllLabelsName {
            get {
                return ResourceManager.GetString("NumericPointerCommands_ScaleAllLabelsName", resourceCulture);
            }
        }
        
        internal static string NumericPointerCommands_ScaleCategoryName {
            get {
                return ResourceManager.GetString("NumericPointerCommands_ScaleCategoryName", resourceCulture);
            }
        }
        
        internal static string NumericPointerCommands_ScaleEndpointLabelsName {
            get {
                return ResourceManager.GetString("NumericPointerCommands_ScaleEndpointLabelsName", resourceCulture);
            }
        }
        
        internal static string NumericPointerCommands_ScaleLabelsName {
            get {
                return ResourceManager.GetString("NumericPointerCommands_ScaleLabelsName", resourceCulture);
            }
        }
        
        internal static string NumericPointerCommands_ScaleMajorAndMinorTickMarksName {
            get {
                return ResourceManager.GetString("NumericPointerCommands_ScaleMajorAndMinorTickMarksName", resourceCulture);
            }
        }
        
        internal static string NumericPointerCommands_ScaleMajorTickMarksName {
            get {
                return ResourceManager.GetString("NumericPointerCommands_ScaleMajorTickMarksName", resourceCulture);
            }
        }
        
        internal static string NumericPointerCommands_ScaleNoLabelsName {
            get {
                return ResourceManager.GetString("NumericPointerCommands_ScaleNoLabelsName", resourceCulture);
            }
        }
        
        internal static string NumericPointerCommands_ScaleNoTickMarksName {
            get {
                return ResourceManager.GetString("NumericPointerCommands_ScaleNoTickMarksName", resourceCulture);
            }
        }
        
        internal static string NumericPointerCommands_ScaleTickMarksName {
            get {
                return ResourceManager.GetString("NumericPointerCommands_ScaleTickMarksName", resourceCulture);
            }
        }
        
        internal static string NumericPointerCommands_ShowScaleName {
            get {
                return ResourceManager.GetString("NumericPointerCommands_ShowScaleName", resourceCulture);
            }
        }
        
        internal static string NumericRenderProperties_CalendarBackgroundImageName {
            get {
                return ResourceManager.GetString("NumericRenderProperties_CalendarBackgroundImageName", resourceCulture);
            }
        }
        
        internal static string NumericRenderProperties_DecrementBackgroundImageName {
            get {
                return ResourceManager.GetString("NumericRenderProperties_DecrementBackgroundImageName", resourceCulture);
            }
        }
        
        internal static string NumericRenderProperties_HorizontalOrientationContentPlaceholderImageName {
            get {
                return ResourceManager.GetString("NumericRenderProperties_HorizontalOrientationContentPlaceholderImageName", resourceCulture);
            }
        }
        
        internal static string NumericRenderProperties_HorizontalOrientationLinearNumericFillImageName {
            get {
                return ResourceManager.GetString("NumericRenderProperties_HorizontalOrientationLinearNumericFillImageName", resourceCulture);
            }
        }
        
        internal static string NumericRenderProperties_HorizontalOrientationLinearNumericTrackImageName {
            get {
                return ResourceManager.GetString("NumericRenderProperties_HorizontalOrientationLinearNumericTrackImageName", resourceCulture);
            }
        }
        
        internal static string NumericRenderProperties_HorizontalOrientationPointerBackgroundImageName {
            get {
                return ResourceManager.GetString("NumericRenderProperties_HorizontalOrientationPointerBackgroundImageName", resourceCulture);
            }
        }
        
        internal static string NumericRenderProperties_IncrementBackgroundImageName {
            get {
                return ResourceManager.GetString("NumericRenderProperties_IncrementBackgroundImageName", resourceCulture);
            }
        }
        
        internal static string NumericRenderProperties_LinearNumericFillImageName {
            get {
                return ResourceManager.GetString("NumericRenderProperties_LinearNumericFillImageName", resourceCulture);
            }
        }
        
        internal static string NumericRenderProperties_PointerBackgroundImageName {
            get {
                return ResourceManager.GetString("NumericRenderProperties_PointerBackgroundImageName", resourceCulture);
            }
        }
        
        internal static string NumericRenderProperties_ScaleAreaImageName {
            get {
                return ResourceManager.GetString("NumericRenderProperties_ScaleAreaImageName", resourceCulture);
            }
        }
        
        internal static string NumericRenderProperties_SpindleBackground {
            get {
                return ResourceManager.GetString("NumericRenderProperties_SpindleBackground", resourceCulture);
            }
        }
        
        internal static string NumericRenderProperties_TrackImageName {
            get {
                return ResourceManager.GetString("NumericRenderProperties_TrackImageName", resourceCulture);
            }
        }
        
        internal static string NumericRenderProperties_VerticalOrientationContentPlaceholderImageName {
            get {
                return ResourceManager.GetString("NumericRenderProperties_VerticalOrientationContentPlaceholderImageName", resourceCulture);
            }
        }
        
        internal static string NumericRenderProperties_VerticalOrientationLinearNumericFillImageName {
            get {
                return ResourceManager.GetString("NumericRenderProperties_VerticalOrientationLinearNumericFillImageName", resourceCulture);
            }
        }
        
        internal static string NumericRenderProperties_VerticalOrientationLinearNumericTrackImageName {
            get {
                return ResourceManager.GetString("NumericRenderProperties_VerticalOrientationLinearNumericTrackImageName", resourceCulture);
            }
        }
        
        internal static string NumericRenderProperties_VerticalOrientationPointerBackgroundImageName {
            get {
                return ResourceManager.GetString("NumericRenderProperties_VerticalOrientationPointerBackgroundImageName", resourceCulture);
            }
        }
        
        internal static string NumericRibbonTabGroup_ContextualTabGroupName {
            get {
                return ResourceManager.GetString("NumericRibbonTabGroup_ContextualTabGroupName", resourceCulture);
            }
        }
        
        internal static string OneLineTextForControlResizing {
            get {
                return ResourceManager.GetString("OneLineTextForControlResizing", resourceCulture);
            }
        }
        
        internal static string OpenChm {
            get {
                return ResourceManager.GetString("OpenChm", resourceCulture);
            }
        }
        
        internal static string OverlayHelpLoggingSpecificationDocument_DescriptionTitle {
            get {
                return ResourceManager.GetString("OverlayHelpLoggingSpecificationDocument_DescriptionTitle", resourceCulture);
            }
        }
        
        internal static string OverlayHelpScreenDocument_DescriptionTitle {
            get {
                return ResourceManager.GetString("OverlayHelpScreenDocument_DescriptionTitle", resourceCulture);
            }
        }
        
        internal static string OverlayHelpTargetDefinitionDocument_DescriptionTitle {
            get {
                return ResourceManager.GetString("OverlayHelpTargetDefinitionDocument_DescriptionTitle", resourceCulture);
            }
        }
        
        internal static string ParameterModeColumnName {
            get {
                return ResourceManager.GetString("ParameterModeColumnName", resourceCulture);
            }
        }
        
        internal static string ParameterNameColumnName {
            get {
                return ResourceManager.GetString("ParameterNameColumnName", resourceCulture);
            }
        }
        
        internal static string ParameterTypeColumnName {
            get {
                return ResourceManager.GetString("ParameterTypeColumnName", resourceCulture);
            }
        }
        
        internal static string ParameterValueColumnName {
            get {
                return ResourceManager.GetString("ParameterValueColumnName", resourceCulture);
            }
        }
        
        internal static string PathColumnName {
            get {
                return ResourceManager.GetString("PathColumnName", resourceCulture);
            }
        }
        
        internal static string PeakAndValley_Name {
            get {
                return ResourceManager.GetString("PeakAndValley_Name", resourceCulture);
            }
        }
        
        internal static string PeakAndValley_OffsetChannel_LabelTitle {
            get {
                return ResourceManager.GetString("PeakAndValley_OffsetChannel_LabelTitle", resourceCulture);
            }
        }
        
        internal static string PeakAndValley_ValleyChannel_LabelTitle {
            get {
                return ResourceManager.GetString("PeakAndValley_ValleyChannel_LabelTitle", resourceCulture);
            }
        }
        
        internal static string PendingValue {
            get {
                return ResourceManager.GetString("PendingValue", resourceCulture);
            }
        }
        
        internal static string PriorityColumnName {
            get {
                return ResourceManager.GetString("PriorityColumnName", resourceCulture);
            }
        }
        
        internal static string ProjectStatus_NoLegacyProjectFunctionality {
            get {
                return ResourceManager.GetString("ProjectStatus_NoLegacyProjectFunctionality", resourceCulture);
            }
        }
        
        internal static string Properties {
            get {
                return ResourceManager.GetString("Properties", resourceCulture);
            }
        }
        
        internal static string RegisterWhileNoChannelMonitor {
            get {
                return ResourceManager.GetString("RegisterWhileNoChannelMonitor", resourceCulture);
            }
        }
        
        internal static string RegisterWhileNoChannelStreamMonitor {
            get {
                return ResourceManager.GetString("RegisterWhileNoChannelStreamMonitor", resourceCulture);
            }
        }
        
        internal static string RegisterWhileNoModelInterface {
            get {
                return ResourceManager.GetString("RegisterWhileNoModelInterface", resourceCulture);
            }
        }
        
        internal static string RegisterWhileNotConnected {
            get {
                return ResourceManager.GetString("RegisterWhileNotConnected", resourceCulture);
            }
        }
        
        internal static string RegisterWhileNoWaveformStreaming {
            get {
                return ResourceManager.GetString("RegisterWhileNoWaveformStreaming", resourceCulture);
            }
        }
        
        internal static string RenameSystemDefinitionDialog_MessageText {
            get {
                return ResourceManager.GetString("RenameSystemDefinitionDialog_MessageText", resourceCulture);
            }
        }
        
        internal static string RenameSystemDefinitionDialog_Title {
            get {
                return ResourceManager.GetString("RenameSystemDefinitionDialog_Title", resourceCulture);
            }
        }
        
        internal static string RunSequenceFilePermissionsText {
            get {
                return ResourceManager.GetString("RunSequenceFilePermissionsText", resourceCulture);
            }
        }
        
        internal static string RunSequenceFilePermissionsTitle {
            get {
                return ResourceManager.GetString("RunSequenceFilePermissionsTitle", resourceCulture);
            }
        }
        
        internal static string RunSequenceWhileDisconnected {
            get {
                return ResourceManager.GetString("RunSequenceWhileDisconnected", resourceCulture);
            }
        }
        
        internal static string Screen_ArrayControl_DimensionalityOrSizeMismatch {
            get {
                return ResourceManager.GetString("Screen_ArrayControl_DimensionalityOrSizeMismatch", resourceCulture);
            }
        }
        
        internal static string ScreenDocument_MenuDisplayName {
            get {
                return ResourceManager.GetString("ScreenDocument_MenuDisplayName", resourceCulture);
            }
        }
        
        internal static string ScreenDocumentEditorInfo_DocumentName {
            get {
                return ResourceManager.GetString("ScreenDocumentEditorInfo_DocumentName", resourceCulture);
            }
        }
        
        internal static string ScreenDocumentType_DefaultDocumentName {
            get {
                return ResourceManager.GetString("ScreenDocumentType_DefaultDocumentName", resourceCulture);
            }
        }
        
        internal static string ScreenModelNamespaceSchema_FeatureSetName {
            get {
                return ResourceManager.GetString("ScreenModelNamespaceSchema_FeatureSetName", resourceCulture);
            }
        }
        
        internal static string ScreenPalette_DisplayName {
            get {
                return ResourceManager.GetString("ScreenPalette_DisplayName", resourceCulture);
            }
        }
        
        internal static string ScreenSurfaceNamespaceSchema_FeatureSetName {
            get {
                return ResourceManager.GetString("ScreenSurfaceNamespaceSchema_FeatureSetName", resourceCulture);
            }
        }
        
        internal static string SelectorRenderProperties_DropDownPopupBackgroundImageName {
            get {
                return ResourceManager.GetString("SelectorRenderProperties_DropDownPopupBackgroundImageName", resourceCulture);
            }
        }
        
        internal static string SelectSystemDefinition_Title {
            get {
                return ResourceManager.GetString("SelectSystemDefinition_Title", resourceCulture);
            }
        }
        
        internal static string SelectSystemDefinitionWhenMissing_Title {
            get {
                return ResourceManager.GetString("SelectSystemDefinitionWhenMissing_Title", resourceCulture);
            }
        }
        
        internal static string SequenceCommands_SequenceConfigGroupCommandName {
            get {
                return ResourceManager.GetString("SequenceCommands_SequenceConfigGroupCommandName", resourceCulture);
            }
        }
        
        internal static string SequenceCommands_SequenceLabelCommand_LabelTitle {
            get {
                return ResourceManager.GetString("SequenceCommands_SequenceLabelCommand_LabelTitle", resourceCulture);
            }
        }
        
        internal static string SequenceControlModel_Name {
            get {
                return ResourceManager.GetString("SequenceControlModel_Name", resourceCulture);
            }
        }
        
        internal static string SequenceFileNotFound {
            get {
                return ResourceManager.GetString("SequenceFileNotFound", resourceCulture);
            }
        }
        
        internal static string SequenceNotFoundStopPause {
            get {
                return ResourceManager.GetString("SequenceNotFoundStopPause", resourceCulture);
            }
        }
        
        internal static string SequenceParametersMismatch {
            get {
                return ResourceManager.GetString("SequenceParametersMismatch", resourceCulture);
            }
        }
        
        internal static string SetChannelOnReadOnlyChannel {
            get {
                return ResourceManager.GetString("SetChannelOnReadOnlyChannel", resourceCulture);
            }
        }
        
        internal static string SetChannelWhileNotConnectedOrNullInterface {
            get {
                return ResourceManager.GetString("SetChannelWhileNotConnectedOrNullInterface", resourceCulture);
            }
        }
        
        internal static string SetOrClearFaultNullInterface {
            get {
                return ResourceManager.GetString("SetOrClearFaultNullInterface", resourceCulture);
            }
        }
        
        internal static string SetParameterWhileNotConnectedOrNullInterface {
            get {
                return ResourceManager.GetString("SetParameterWhileNotConnectedOrNullInterface", resourceCulture);
            }
        }
        
        internal static string SimpleNumericRibbonTabGroup_ContextualTabGroupName {
            get {
                return ResourceManager.GetString("SimpleNumericRibbonTabGroup_ContextualTabGroupName", resourceCulture);
            }
        }
        
        internal static string SimulationModel_FileChanged {
            get {
                return ResourceManager.GetString("SimulationModel_FileChanged", resourceCulture);
            }
        }
        
        internal static string SimulationModel_Name {
            get {
                return ResourceManager.GetString("SimulationModel_Name", resourceCulture);
            }
        }
        
        internal static string SlscMappingNode_Name {
            get {
                return ResourceManager.GetString("SlscMappingNode_Name", resourceCulture);
            }
        }
        
        internal static string SlscModuleCustomDevice_Name {
            get {
                return ResourceManager.GetString("SlscModuleCustomDevice_Name", resourceCulture);
            }
        }
        
        internal static string StringRibbonTabGroup_ContextualTabGroupName {
            get {
                return ResourceManager.GetString("StringRibbonTabGroup_ContextualTabGroupName", resourceCulture);
            }
        }
        
        internal static string SupportingDocumentsNamespaceSchema_FeatureSetName {
            get {
                return ResourceManager.GetString("SupportingDocumentsNamespaceSchema_FeatureSetName", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionCommands_ExportAliasesErrorMessage {
            get {
                return ResourceManager.GetString("SystemDefinitionCommands_ExportAliasesErrorMessage", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionCommands_ExportAliasesMenuLabel {
            get {
                return ResourceManager.GetString("SystemDefinitionCommands_ExportAliasesMenuLabel", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionCommands_ExportAliasesTitle {
            get {
                return ResourceManager.GetString("SystemDefinitionCommands_ExportAliasesTitle", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionCommands_ExportAliasMenuLabel {
            get {
                return ResourceManager.GetString("SystemDefinitionCommands_ExportAliasMenuLabel", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionCommands_ImportAliasesErrorMessage {
            get {
                return ResourceManager.GetString("SystemDefinitionCommands_ImportAliasesErrorMessage", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionCommands_ImportAliasesMenuLabel {
            get {
                return ResourceManager.GetString("SystemDefinitionCommands_ImportAliasesMenuLabel", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionCommands_ImportAliasesTitle {
            get {
                return ResourceManager.GetString("SystemDefinitionCommands_ImportAliasesTitle", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionCommands_ShowInMappingDiagramMenuLabel {
            get {
                return ResourceManager.GetString("SystemDefinitionCommands_ShowInMappingDiagramMenuLabel", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionDeleted {
            get {
                return ResourceManager.GetString("SystemDefinitionDeleted", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionDocument_ConnectedStatus {
            get {
                return ResourceManager.GetString("SystemDefinitionDocument_ConnectedStatus", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionDocument_ConnectingStatus {
            get {
                return ResourceManager.GetString("SystemDefinitionDocument_ConnectingStatus", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionDocument_DefaultDocumentName {
            get {
                return ResourceManager.GetString("SystemDefinitionDocument_DefaultDocumentName", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionDocument_DeployingStatus {
            get {
                return ResourceManager.GetString("SystemDefinitionDocument_DeployingStatus", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionDocument_DisplayName {
            get {
                return ResourceManager.GetString("SystemDefinitionDocument_DisplayName", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionDocument_EditorDisplayName {
            get {
                return ResourceManager.GetString("SystemDefinitionDocument_EditorDisplayName", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionDocument_MenuDisplayName {
            get {
                return ResourceManager.GetString("SystemDefinitionDocument_MenuDisplayName", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionDocument_UndeployingStatus {
            get {
                return ResourceManager.GetString("SystemDefinitionDocument_UndeployingStatus", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionNotSpecified {
            get {
                return ResourceManager.GetString("SystemDefinitionNotSpecified", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_Configuration_Description {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_Configuration_Description", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_Configuration_InitialValue {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_Configuration_InitialValue", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_Configuration_MultipleNewUserChannels_Title {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_Configuration_MultipleNewUserChannels_Title", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_Configuration_Name {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_Configuration_Name", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_Configuration_NewAlias_Title {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_Configuration_NewAlias_Title", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_Configuration_NewFolder_Title {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_Configuration_NewFolder_Title", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_Configuration_NewUserChannel_Title {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_Configuration_NewUserChannel_Title", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_Configuration_NumberOfChannels {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_Configuration_NumberOfChannels", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_Configuration_StartingIndex {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_Configuration_StartingIndex", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_Configuration_Units {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_Configuration_Units", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_ContextMenu_CreateAliasesFromSelection {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_ContextMenu_CreateAliasesFromSelection", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_ContextMenu_CreateAliasFromSelection {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_ContextMenu_CreateAliasFromSelection", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_ContextMenu_Delete {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_ContextMenu_Delete", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_ContextMenu_DeleteUnlinkedAliases {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_ContextMenu_DeleteUnlinkedAliases", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_ContextMenu_LocateInSystemExplorer {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_ContextMenu_LocateInSystemExplorer", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_ContextMenu_MultipleNewUserChannels {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_ContextMenu_MultipleNewUserChannels", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_ContextMenu_NewAlias {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_ContextMenu_NewAlias", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_ContextMenu_NewContent {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_ContextMenu_NewContent", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_ContextMenu_NewFolder {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_ContextMenu_NewFolder", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_ContextMenu_NewUserChannel {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_ContextMenu_NewUserChannel", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionPalette_CreateAliasesFromSelection_SelectParentTitle {
            get {
                return ResourceManager.GetString("SystemDefinitionPalette_CreateAliasesFromSelection_SelectParentTitle", resourceCulture);
            }
        }
        
        internal static string SystemDefinitionRenamed {
            get {
                return ResourceManager.GetString("SystemDefinitionRenamed", resourceCulture);
            }
        }
        
        internal static string SystemTableDocument_EditorDisplayName {
            get {
                return ResourceManager.GetString("SystemTableDocument_EditorDisplayName", resourceCulture);
            }
        }
        
        internal static string TabControl_Index {
            get {
                return ResourceManager.GetString("TabControl_Index", resourceCulture);
            }
        }
        
        internal static string TabControl_Label {
            get {
                return ResourceManager.GetString("TabControl_Label", resourceCulture);
            }
        }
        
        internal static string TabControlCommands_EditTabsDialogTitle {
            get {
                return ResourceManager.GetString("TabControlCommands_EditTabsDialogTitle", resourceCulture);
            }
        }
        
        internal static string TabControlCommands_ReorderTabsCommandName {
            get {
                return ResourceManager.GetString("TabControlCommands_ReorderTabsCommandName", resourceCulture);
            }
        }
        
        internal static string TabControlCommands_SelectTabPlacementCommandName {
            get {
                return ResourceManager.GetString("TabControlCommands_SelectTabPlacementCommandName", resourceCulture);
            }
        }
        
        internal static string TabControlCommands_SetTabPlacementBottomCommandName {
            get {
                return ResourceManager.GetString("TabControlCommands_SetTabPlacementBottomCommandName", resourceCulture);
            }
        }
        
        internal static string TabControlCommands_SetTabPlacementLeftCommandName {
            get {
                return ResourceManager.GetString("TabControlCommands_SetTabPlacementLeftCommandName", resourceCulture);
            }
        }
        
        internal static string TabControlCommands_SetTabPlacementRightCommandName {
            get {
                return ResourceManager.GetString("TabControlCommands_SetTabPlacementRightCommandName", resourceCulture);
            }
        }
        
        internal static string TabControlCommands_SetTabPlacementTopCommandName {
            get {
                return ResourceManager.GetString("TabControlCommands_SetTabPlacementTopCommandName", resourceCulture);
            }
        }
        
        internal static string TabControlCommands_ShowTabSelectorCommandName {
            get {
                return ResourceManager.GetString("TabControlCommands_ShowTabSelectorCommandName", resourceCulture);
            }
        }
        
        internal static string TabControlModel_AddIndex_IndexOutOfRange {
            get {
                return ResourceManager.GetString("TabControlModel_AddIndex_IndexOutOfRange", resourceCulture);
            }
        }
        
        internal static string TabControlRibbonTabGroup_ContextualTabGroupName {
            get {
                return ResourceManager.GetString("TabControlRibbonTabGroup_ContextualTabGroupName", resourceCulture);
            }
        }
        
        internal static string TabControlRibbonTabGroup_ContextualTabGroupName1 {
            get {
                return ResourceManager.GetString("TabControlRibbonTabGroup_ContextualTabGroupName1", resourceCulture);
            }
        }
        
        internal static string TabItemModel_Name {
            get {
                return ResourceManager.GetString("TabItemModel_Name", resourceCulture);
            }
        }
        
        internal static string TabItemsEditControl_Index {
            get {
                return ResourceManager.GetString("TabItemsEditControl_Index", resourceCulture);
            }
        }
        
        internal static string TabItemsEditControl_Label {
            get {
                return ResourceManager.GetString("TabItemsEditControl_Label", resourceCulture);
            }
        }
        
        internal static string TabItemsGroupName {
            get {
                return ResourceManager.GetString("TabItemsGroupName", resourceCulture);
            }
        }
        
        internal static string TabName {
            get {
                return ResourceManager.GetString("TabName", resourceCulture);
            }
        }
        
        internal static string TargetColumnName {
            get {
                return ResourceManager.GetString("TargetColumnName", resourceCulture);
            }
        }
        
        internal static string TargetCommands_RestartEngine_CommandLabel {
            get {
                return ResourceManager.GetString("TargetCommands_RestartEngine_CommandLabel", resourceCulture);
            }
        }
        
        internal static string TargetCommands_RestartEngine_Msg {
            get {
                return ResourceManager.GetString("TargetCommands_RestartEngine_Msg", resourceCulture);
            }
        }
        
        internal static string TargetCommands_RestartEngine_Title {
            get {
                return ResourceManager.GetString("TargetCommands_RestartEngine_Title", resourceCulture);
            }
        }
        
        internal static string TargetDefinitionDocument_DisplayName {
            get {
                return ResourceManager.GetString("TargetDefinitionDocument_DisplayName", resourceCulture);
            }
        }
        
        internal static string TargetDefinitionDocument_EditorDisplayName {
            get {
                return ResourceManager.GetString("TargetDefinitionDocument_EditorDisplayName", resourceCulture);
            }
        }
        
        internal static string TargetRunningConnectedToADifferentGatewayMessage {
            get {
                return ResourceManager.GetString("TargetRunningConnectedToADifferentGatewayMessage", resourceCulture);
            }
        }
        
        internal static string TextRibbonTabGroup_ContextualTabGroupName {
            get {
                return ResourceManager.GetString("TextRibbonTabGroup_ContextualTabGroupName", resourceCulture);
            }
        }
        
        internal static string TextRingRibbonTabGroup_ContextualTabGroupName {
            get {
                return ResourceManager.GetString("TextRingRibbonTabGroup_ContextualTabGroupName", resourceCulture);
            }
        }
        
        internal static string TransactionHistory_ResetParameters {
            get {
                return ResourceManager.GetString("TransactionHistory_ResetParameters", resourceCulture);
            }
        }
        
        internal static string UDPStreamingTimeout {
            get {
                return ResourceManager.GetString("UDPStreamingTimeout", resourceCulture);
            }
        }
        
        internal static string UnitsColumnName {
            get {
                return ResourceManager.GetString("UnitsColumnName", resourceCulture);
            }
        }
        
        internal static string Unmapped {
            get {
                return ResourceManager.GetString("Unmapped", resourceCulture);
            }
        }
        
        internal static string UnmappedAliasLinkedChannelPath {
            get {
                return ResourceManager.GetString("UnmappedAliasLinkedChannelPath", resourceCulture);
            }
        }
        
        internal static string UnmappedCalibrationsMessage {
            get {
                return ResourceManager.GetString("UnmappedCalibrationsMessage", resourceCulture);
            }
        }
        
        internal static string UnmappedCalibrationsTitle {
            get {
                return ResourceManager.GetString("UnmappedCalibrationsTitle", resourceCulture);
            }
        }
        
        internal static string UnregisterWhileNoChannelMonitor {
            get {
                return ResourceManager.GetString("UnregisterWhileNoChannelMonitor", resourceCulture);
            }
        }
        
        internal static string UnregisterWhileNoChannelStreamMonitor {
            get {
                return ResourceManager.GetString("UnregisterWhileNoChannelStreamMonitor", resourceCulture);
            }
        }
        
        internal static string UnregisterWhileNoModelInterface {
            get {
                return ResourceManager.GetString("UnregisterWhileNoModelInterface", resourceCulture);
            }
        }
        
        internal static string UnregisterWhileNoWaveformStreaming {
            get {
                return ResourceManager.GetString("UnregisterWhileNoWaveformStreaming", resourceCulture);
            }
        }
        
        internal static string UserChannelsMappingNode_Name {
            get {
                return ResourceManager.GetString("UserChannelsMappingNode_Name", resourceCulture);
            }
        }
        
        internal static string ValueColumnName {
            get {
                return ResourceManager.GetString("ValueColumnName", resourceCulture);
            }
        }
        
        internal static string Variable {
            get {
                return ResourceManager.GetString("Variable", resourceCulture);
            }
        }
        
        internal static string VeriStand_Error {
            get {
                return ResourceManager.GetString("VeriStand_Error", resourceCulture);
            }
        }
        
        internal static string VeriStand_FileSystemWatcher_Error {
            get {
                return ResourceManager.GetString("VeriStand_FileSystemWatcher_Error", resourceCulture);
            }
        }
        
        internal static string VeriStandActionType_Sequence {
            get {
                return ResourceManager.GetString("VeriStandActionType_Sequence", resourceCulture);
            }
        }
        
        internal static string VeriStandActionType_SequencePath {
            get {
                return ResourceManager.GetString("VeriStandActionType_SequencePath", resourceCulture);
            }
        }
        
        internal static string VeriStandApplicationCommands_VeriStandHelpMenuCommand {
            get {
                return ResourceManager.GetString("VeriStandApplicationCommands_VeriStandHelpMenuCommand", resourceCulture);
            }
        }
        
        internal static string VeriStandApplicationFeatureSet_DefaultProjectSaveDirectory {
            get {
                return ResourceManager.GetString("VeriStandApplicationFeatureSet_DefaultProjectSaveDirectory", resourceCulture);
            }
        }
        
        internal static string VeriStandChartModel_AxisLabel_AbsoluteTime {
            get {
                return ResourceManager.GetString("VeriStandChartModel_AxisLabel_AbsoluteTime", resourceCulture);
            }
        }
        
        internal static string VeriStandChartModel_AxisLabel_SystemTime {
            get {
                return ResourceManager.GetString("VeriStandChartModel_AxisLabel_SystemTime", resourceCulture);
            }
        }
        
        internal static string VeriStandChartModel_Name {
            get {
                return ResourceManager.GetString("VeriStandChartModel_Name", resourceCulture);
            }
        }
        
        internal static string VeriStandChartPlotModel_Name {
            get {
                return ResourceManager.GetString("VeriStandChartPlotModel_Name", resourceCulture);
            }
        }
        
        internal static string VeriStandCommands_ConfigureInSystemExplorer {
            get {
                return ResourceManager.GetString("VeriStandCommands_ConfigureInSystemExplorer", resourceCulture);
            }
        }
        
        internal static string VeriStandCommands_DeployCommand_Deploy {
            get {
                return ResourceManager.GetString("VeriStandCommands_DeployCommand_Deploy", resourceCulture);
            }
        }
        
        internal static string VeriStandCommands_DeployCommand_NotLicensed_Caption {
            get {
                return ResourceManager.GetString("VeriStandCommands_DeployCommand_NotLicensed_Caption", resourceCulture);
            }
        }
        
        internal static string VeriStandCommands_DeployCommand_NotLicensed_Message {
            get {
                return ResourceManager.GetString("VeriStandCommands_DeployCommand_NotLicensed_Message", resourceCulture);
            }
        }
        
        internal static string VeriStandCommands_DeployCommand_SaveDialogMessage {
            get {
                return ResourceManager.GetString("VeriStandCommands_DeployCommand_SaveDialogMessage", resourceCulture);
            }
        }
        
        internal static string VeriStandImageContextualTabGroup_ContextualTabGroupName {
            get {
                return ResourceManager.GetString("VeriStandImageContextualTabGroup_ContextualTabGroupName", resourceCulture);
            }
        }
        
        internal static string VeriStandNamespaceSchema_FeatureSetName {
            get {
                return ResourceManager.GetString("VeriStandNamespaceSchema_FeatureSetName", resourceCulture);
            }
        }
        
        internal static string VeriStandPreferencesPageName {
            get {
                return ResourceManager.GetString("VeriStandPreferencesPageName", resourceCulture);
            }
        }
        
        internal static string VeriStandScreen_NoDataSourceToolTip {
            get {
                return ResourceManager.GetString("VeriStandScreen_NoDataSourceToolTip", resourceCulture);
            }
        }
        
        internal static string VeriStandToolCommands_ConsoleViewerCommand_LabelTitle {
            get {
                return ResourceManager.GetString("VeriStandToolCommands_ConsoleViewerCommand_LabelTitle", resourceCulture);
            }
        }
        
        internal static string VeriStandToolCommands_TDMSDataViewerCommand_LabelTitle {
            get {
                return ResourceManager.GetString("VeriStandToolCommands_TDMSDataViewerCommand_LabelTitle", resourceCulture);
            }
        }
        
        internal static string VeriStandToolCommands_XNetBusMonitorCommand_LabelTitle {
            get {
                return ResourceManager.GetString("VeriStandToolCommands_XNetBusMonitorCommand_LabelTitle", resourceCulture);
            }
        }
        
        internal static string VSCanvasRibbonTabGroup_ContextualTabGroupName {
            get {
                return ResourceManager.GetString("VSCanvasRibbonTabGroup_ContextualTabGroupName", resourceCulture);
            }
        }
    }
}
