/*
 * Kinds of media a meta image can stand for, including a link; Image is zero.
 */
namespace SOLVALIN.MediaWork
{
    public enum MetaImageType
    {
        Image,
        Audio,
        Video,
        Presentation,
        Other,
        Link
    }
}
