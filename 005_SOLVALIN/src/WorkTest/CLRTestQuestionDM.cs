/*
 * Question change state and answer types; the answer types start at 1, so zero names no type.
 */
namespace SOLVALIN.WorkTest
{
    public enum CLRTQState
    {
        New = 0,
        Edited = 1,
        Deleted = 2,
        Unchanged = 3
    }

    public enum CLRTestQuestionTypeEnum
    {
        SingleAnswer = 1,
        MultipleAnswers = 2,
        OrderedAnswer = 3,
        FreeTextAnswer = 4
    }
}
