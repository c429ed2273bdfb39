/*
 * Categories a document can belong to, numbered in steps of ten.
 */
namespace RenraRo.DocumentParser.Constants
{
    public enum DocumentTypeEnum
    {
        Published = 10,
        StudyPlan = 20,
        Imported = 30,
    }
}
