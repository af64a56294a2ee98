namespace Belveza.FileImporter4ELO
{
    /// <summary>
    /// A document mask of the archive, as ELOIXHelper.GetMaskNames lists them
    /// </summary>
    public class ELODocMask
    {
        public string Name { set; get; }

        public int Id { set; get; }
    }
}
