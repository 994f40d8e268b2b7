/*
 * Supplies display messages for exceptions: VeriStand and data-conversion exceptions return their
 * own Message, and any other exception returns null.
 */
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Restricted.DataTypes;
using System;
using VeriStandException = NationalInstruments.VeriStand.DataTypes.VeriStandException;

namespace NationalInstruments.VeriStand.Application
{
    internal class VeriStandExceptionMessageProvider : IExceptionMessageProvider
    {
        public string GetMessage(Exception exception)
        {
            if (exception is VeriStandException)
            {
                return exception.Message;
            }
            if (exception is ConvertDataException)
            {
                return exception.Message;
            }
            return null;
        }
    }
}
