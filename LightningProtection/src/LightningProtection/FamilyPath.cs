namespace LightningProtection
{
    /// <summary>
    /// A family file to load: the family's name and the full path of its .rfa file.
    /// </summary>
    public class FamilyPath
    {
        public string Name { get; set; }
        public string Path { get; set; }
    }
}
