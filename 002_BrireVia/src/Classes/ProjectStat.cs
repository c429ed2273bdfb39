/*
 * Holds one project's figures: an id, a title, an Auth string, planned and current volume, a
 * completion percentage, and a list of its parts as ProjectPartStat. Values are stored unchecked
 * and the percentage is never derived from the volumes here. Code that walks Details and each
 * part's DetailsSec recursively must guard against a reference cycle itself.
 */
using System.Collections.Generic;

namespace BrireVia.Classes
{
    public class ProjectStat
    {
        private int _projectId;
        private string _title;
        private string _auth;
        private int _planVolume;
        private int _currentVolume;
        private decimal _completedPercentage;
        /// <summary>
        /// Null until assigned; an empty project should get an empty list if readers enumerate it
        /// without checks.
        /// </summary>
        private List<ProjectPartStat> _details;

        public int ProjectId
        {
            get => _projectId;
            set => _projectId = value;
        }

        public string Title
        {
            get => _title;
            set => _title = value;
        }

        public string Auth
        {
            get => _auth;
            set => _auth = value;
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

        public List<ProjectPartStat> Details
        {
            get => _details;
            set => _details = value;
        }
    }
}
