namespace FirstFloor.ModernUI.App.Tools
{
    /// <summary>
    /// One BER-TLV item. tag and value are hex as read; length is the value's byte count in hex
    /// ("07"), or in decimal for the items of a DOL (see TLVParser.parseWithoutValue).
    /// </summary>
    public class TLV
    {
        public string tag;
        public string length;
        public string value;
    }
}
