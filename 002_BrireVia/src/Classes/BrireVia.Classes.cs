/*
 * Holds plain data shapes: an author record with plan and current volumes, a percentage and a list
 * of detail entries; a lookup entry extended with a depth level; and an observable collection that
 * wraps media data items.
 */
namespace BrireVia.Classes
{
    using Galvetix.Base.Dto;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class AuthorStat
    {
        public int AuthorId { get; set; }
        public string AuthorName { get; set; }
        public int PlanVolume { get; set; }
        public int CurrentVolume { get; set; }
        public decimal CompletedPercentage { get; set; }
        public List<AuthorWorkStat> Details { get; set; }
    }

    public class DocumentTopicEditDto : LookupDto
    {
        public DocumentTopicEditDto(int id, string name, int depth)
            : base(id, name)
        {
            this.DepthLevel = depth;
        }

        public int DepthLevel { get; set; }
    }

    public class PhotoCollection : ObservableCollection<MediaItem>
    {
        public PhotoCollection(IEnumerable<ViewMediaData> dataList)
        {
            this.Clear();

            // Items are wrapped in input order; a null sequence throws once the loop starts
            // enumerating it.
            foreach (var item in dataList)
            {
                this.Add(new MediaItem(item));
            }
        }
    }
}
