namespace ZenvoVo.Reliance.Font
{
    /// <summary>
    /// A codepage the printer's font module can carry.
    /// </summary>
    public class FontDetails
    {
        public FontDetails(int id, string name, string comments)
        {
            Id = id;
            Name = name;
            Comments = comments;
        }

        public int Id { get; }

        public string Name { get; }

        public string Comments { get; }

        /// <summary>
        /// Where a picture of the codepage's characters is; set by the program that shows it.
        /// </summary>
        public string ProofPath { get; set; }
    }
}
