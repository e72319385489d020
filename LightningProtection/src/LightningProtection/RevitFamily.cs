namespace LightningProtection
{
    /// <summary>
    /// One family of the catalogue revitFamilies.json beside the add-in: the family (and its file
    /// RevitFamilies/&lt;Name&gt;.rfa), its category's name, the type comments of its types and the file
    /// name of its preview image in the same folder.
    /// </summary>
    public class RevitFamily
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string TypeComments { get; set; }
        public string ImageName { get; set; }
    }
}
