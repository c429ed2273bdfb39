namespace TelvoNex
{
    /// <summary>
    /// One file for the media upload: the arguments of SqlFsHelper.WriteMediaFile.
    /// </summary>
    public class UploadFileData
    {
        public string MediaType { get; set; }
        public int PartId { get; set; }
        public string FileToUploadPath { get; set; }
        public string FileName { get; set; }
    }
}
