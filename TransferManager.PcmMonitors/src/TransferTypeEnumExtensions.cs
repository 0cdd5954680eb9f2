/*
 * Maps each transfer type to a localized display string from the project resources, so callers can
 * write type.ToDisplayString().
 */
using Elretra.Pcmover.ClientEngine;

namespace TransferManager.PcmMonitors
{
    public static class TransferTypeEnumExtensions
	{
		public static string ToDisplayString(this PcmoverTransferState.TransferTypeEnum type)
		{
			switch (type)
			{
				case PcmoverTransferState.TransferTypeEnum.File:
					return Properties.Resources.TransferTypeFile;
				case PcmoverTransferState.TransferTypeEnum.Image:
					return Properties.Resources.TransferTypeImage;
				case PcmoverTransferState.TransferTypeEnum.PCToPC:
					return Properties.Resources.TransferTypePCToPC;
				case PcmoverTransferState.TransferTypeEnum.Profile:
					return Properties.Resources.TransferTypeProfile;
				case PcmoverTransferState.TransferTypeEnum.Undo:
					return Properties.Resources.TransferTypeUndo;
				// NotStarted shows the resource text for an unknown type, while Connect and any
				// value not listed show an empty string.
				case PcmoverTransferState.TransferTypeEnum.NotStarted:
					return Properties.Resources.TransferTypeUnknown;
				case PcmoverTransferState.TransferTypeEnum.Connect:
				default:
					return "";
			}

		}
	}
}
