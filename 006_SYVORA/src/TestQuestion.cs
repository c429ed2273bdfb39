/*
 * Holds one test question for a part, with its text, type, optional recommended value and media
 * ids, plus the set of its answers.
 */
namespace SYVORA
{
    using System;
    using System.Collections.Generic;
    
public partial class TestQuestion
{

    public TestQuestion()
    {

        // Starts with an empty set so answers can be added to a new question without a null check;
        // a set stores the same instance only once.
        this.TestAnswers = new HashSet<TestAnswer>();

    }


    public int ID { get; set; }

    public int PartID { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string QuestionText { get; set; }

    public short QuestionType { get; set; }

    public Nullable<decimal> RecommendedValue { get; set; }

    public Nullable<int> ImageID { get; set; }

    public Nullable<int> AudioID { get; set; }

    public Nullable<int> VideoID { get; set; }



    public virtual PriemonePart PriemonePart { get; set; }

    public virtual ICollection<TestAnswer> TestAnswers { get; set; }

}
}
