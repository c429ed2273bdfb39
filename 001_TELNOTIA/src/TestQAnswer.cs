/*
 * A plain data holder for one answer to a test question; it has no behaviour. Everything except ID
 * is nullable, so each can be unset.
 */
namespace TELNOTIA
{
    using System;
    
    public class TestQAnswer
    {
        public int ID { get; set; }
        public Nullable<int> QID { get; set; }
        public string AnswerText { get; set; }
        public Nullable<bool> IsCorrect { get; set; }
        public Nullable<short> AnswerOrder { get; set; }
        public Nullable<int> ImageID { get; set; }
        public Nullable<int> AudioID { get; set; }
        public Nullable<int> VideoID { get; set; }
    }
}
