/*
 * Kinds of metadata a document part can carry, numbered in steps of ten.
 */
namespace RenraRo.DocumentParser.Constants
{
    public enum DocumentPartMetadataTypeEnum
    {
        Comment = 10,
        LastReadPlace = 20,
    }
}
