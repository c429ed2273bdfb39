using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SOLVALIN.MultiVideo
{
    /// <summary>
    /// Коллекция работы с видео
    /// </summary>
    public class MultiVideoWorkCollection : ObservableCollection<MultiVideoWorkListDto>
    {
        /// <summary>
        /// Коллекция работы с видео
        /// </summary>
        public MultiVideoWorkCollection()
        {
        }

        /// <summary>
        /// Коллекция работы с видео
        /// </summary>
        public MultiVideoWorkCollection(IEnumerable<MultiVideoWorkListDto> dataList)
        {
            // Clear is a no-op on a new collection; items are added one by one, so each raises its
            // own change notification. A null list throws.
            this.Clear();
            foreach (var item in dataList)
            {
                this.Add(item);
            }

        }
    }
}
