namespace TelvoNex
{
    /// <summary>
    /// Size and file details of an image, as ImgHelper reads them.
    /// </summary>
    public class ImageProperties
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
