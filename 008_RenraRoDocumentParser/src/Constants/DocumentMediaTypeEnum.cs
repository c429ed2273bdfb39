/*
 * Kinds of media the parser assigns to attachments, numbered in steps of ten.
 */
namespace RenraRo.DocumentParser.Constants
{
    public enum DocumentMediaTypeEnum
    {
        Audio = 10,
        Video = 20,
        Image = 30,
        MultiVideo = 40,
        MisqFile = 50,
    }
}
