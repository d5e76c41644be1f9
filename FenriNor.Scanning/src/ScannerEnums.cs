/*
 * Order matters in ScannerStatus: ScanManager treats Ready, Busy and Scanning, everything from
 * Ready upward, as active.
 */
namespace FenriNor.Scanning
{
	public enum ScannerConnectionType
	{
		None,
		Card,
		BlueTooth,
		Integrated
	}

	public enum ScannerStatus
	{
		NotAvailable,
		Disconnected,
		Connecting,
		Ready,
		Busy,
		Scanning
	}

	public enum ScannerType	
	{
		None,
		Barcode,
		RFID,
		GPSID
	}
}
