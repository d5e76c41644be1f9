namespace FenriNor.Scanning
{
    /// <summary>
    /// The delegate used by ScannerDataReceived event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ScanDataReceivedEventHandler(object sender, ScanDataReceivedEventArgs e);
}
