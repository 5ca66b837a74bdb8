namespace FirstFloor.ModernUI.App
{
    public static class TagList
    {
        /// <summary>
        /// The template of onReturnEmvReport whose value is itself TLV (a constructed private tag).
        /// </summary>
        public const string EMV_REPORT_TEMPLATE = "E1";
    }
}
