namespace FirstFloor.ModernUI.App.Tools
{
    /// <summary>
    /// The steps of reading a contact card by APDU (MainWindow.handleApduResult).
    /// </summary>
    public enum State
    {
        GETTING_PSE,
        READING_RECORD,
        READING_AID,
        GETTING_PROCESS_OPTION,
        READING_DATA
    }
}
