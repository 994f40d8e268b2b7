using System.Windows;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Common;

namespace NationalInstruments.VeriStand.Application
{
	public enum ScreenInteractionChange
	{
		NoChange, // doesn't send the OperateScreen option to VeriStand
		Operate, // this has the same effect as passing --operate
		Edit // this has the same effect as passing --edit
	}

	/// <summary>
	/// Warn is the first member and so the default value, which means an unset field of this type
	/// gets the strictest handling.
	/// </summary>
	public enum UnmappedCalibrationHandling
	{
		Warn,     // This is the strictest
		Delete,   // deletes unmapped between the first two commas (VeriStand-generated projects have path,,stimulus)
		Ignore    // Ignore the calibrations with their current settings
	}

}
