namespace Reliance.NET.UI.Models
{
    /// <summary>
    /// One STITO ticket layout as stored in a STITO settings file.
    /// </summary>
    public class StitoTemplate
    {
        public int TabIndex { get; set; }
        public string TabName { get; set; }
        public bool LayoutEnabled { get; set; }
        public string SentryKeyword { get; set; }
        public string Field1 { get; set; }
        public string Field2 { get; set; }
        public string Field3 { get; set; }
        public string Field4 { get; set; }
        public string Field5 { get; set; }
        public string Field6 { get; set; }
        public string Field7 { get; set; }
        public string Field8 { get; set; }
    }
}
