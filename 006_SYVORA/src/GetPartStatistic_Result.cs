namespace SYVORA
{
    using System;
    
    /// <summary>
    /// One saved redaction of a part: who saved it, when, and the document counters at that time.
    /// </summary>
    public class GetPartStatistic_Result
    {
        public int redaction_Nr { get; set; }
        public System.DateTime Red_date { get; set; }
        public string Full_name { get; set; }
        public Nullable<int> words_count { get; set; }
        public Nullable<int> Letters_Count { get; set; }
        public Nullable<int> par_count { get; set; }
        public Nullable<int> pages_count { get; set; }
        public Nullable<int> tables_count { get; set; }
        public Nullable<int> images_count { get; set; }
        public Nullable<int> video_count { get; set; }
        public Nullable<int> audio_count { get; set; }
    }
}
