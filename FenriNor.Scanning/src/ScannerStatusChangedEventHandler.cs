namespace FenriNor.Scanning
{
    /// <summary>
    /// The delegate used by ScannerStatusChangedevent.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ScanStatusChangedEventHandler(object sender, ScanStatusChangedEventArgs e);
}
