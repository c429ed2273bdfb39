using SOLVALIN.MediaWork;

namespace BrireVia.Forms
{
    /// <summary>
    /// The media item picked in MediaSelectionForm: its PartsMedia id, kind and title.
    /// </summary>
    public struct SelectedMediaStr
    {
        public int Id { get; set; }
        public ViewMediaDataType Type { get; set; }
        public string Name { get; set; }
    }
}
