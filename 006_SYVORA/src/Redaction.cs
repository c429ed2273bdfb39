/*
 * A saved redaction row of a part: redaction_Nr, with Red_date and author_ID. The document
 * counters (words, letters, paragraphs, pages, tables, images, video, audio) are nullable, so a
 * missing count stays null rather than zero.
 */
namespace SYVORA
{
    using System;
    
    public class Redaction
    {
        public int ID { get; set; }
        public int part_id { get; set; }
        public int project_ID { get; set; }
        public int author_ID { get; set; }
        public int redaction_Nr { get; set; }
        public System.DateTime Red_date { get; set; }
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
