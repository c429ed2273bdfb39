/*
 * Holds one answer option for a test question, tied to it both by TestQuestionID and by the
 * TestQuestion reference.
 */
namespace SYVORA
{
    using System;
    
public partial class TestAnswer
{

    public int ID { get; set; }

    public int TestQuestionID { get; set; }

    public string AnswerText { get; set; }

    /// <summary>
    /// Nullable, so an answer can be left unmarked rather than only true or false.
    /// </summary>
    public Nullable<bool> IsCorrect { get; set; }

    public Nullable<short> AnswerOrder { get; set; }

    public Nullable<int> ImageID { get; set; }

    public Nullable<int> AudioID { get; set; }

    public Nullable<int> VideoID { get; set; }



    public virtual TestQuestion TestQuestion { get; set; }

}
}
