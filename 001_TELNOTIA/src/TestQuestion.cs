/*
 * A plain data holder for one test question, which owns a collection of TestQAnswer objects. Most
 * scalar fields are nullable, so each can be left unset.
 */
namespace TELNOTIA
{
    using System;
    using System.Collections.Generic;
    
    public class TestQuestion
    {
        public Nullable<int> WorkID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string QuestionText { get; set; }
        public Nullable<short> QuestionType { get; set; }
        public int ID { get; set; }
        public Nullable<int> ImageID { get; set; }
        public Nullable<int> AudioID { get; set; }
        public Nullable<int> VideoID { get; set; }
        public Nullable<decimal> RecommendedValue { get; set; }
    
        /// <summary>
        /// Declared virtual, so a subclass may override how the answers are supplied.
        /// </summary>
        public virtual ICollection<TestQAnswer> TestQAnswers { get; set; }

        /// <summary>
        /// The constructor fills TestQAnswers, so a new question can take answers without a null
        /// check.
        /// </summary>
        public TestQuestion()
        {
            // A HashSet keeps only one copy of each answer object, and this class sets no order on
            // it.
            this.TestQAnswers = new HashSet<TestQAnswer>();
        }
    }
}
