/*
 * Holds one work's progress figures: an id, three text labels, a planned and a current volume, and
 * a completion percentage. Nothing here derives the percentage from the volumes, so whoever fills
 * the object must keep the three consistent. Setters accept any value, including null strings and
 * negative numbers.
 */
namespace BrireVia.Classes
{
    public class AuthorWorkStat
    {
        private int _workId;
        private string _title;
        private string _darboPavadinimas;
        private string _priemPavadinimas;
        /// <summary>
        /// Planned and current volume share the same unit; the percentage is set separately, never
        /// computed here.
        /// </summary>
        private int _planVolume;
        private int _currentVolume;
        private decimal _completedPercentage;

        public int WorkId
        {
            get => _workId;
            set => _workId = value;
        }

        public string Title
        {
            get => _title;
            set => _title = value;
        }

        public string DarboPavadinimas
        {
            get => _darboPavadinimas;
            set => _darboPavadinimas = value;
        }

        public string PriemPavadinimas
        {
            get => _priemPavadinimas;
            set => _priemPavadinimas = value;
        }

        public int PlanVolume
        {
            get => _planVolume;
            set => _planVolume = value;
        }

        public int CurrentVolume
        {
            get => _currentVolume;
            set => _currentVolume = value;
        }

        public decimal CompletedPercentage
        {
            get => _completedPercentage;
            set => _completedPercentage = value;
        }
    }
}
