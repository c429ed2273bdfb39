/*
 * Holds the figures for one project part: an id, a title, planned and current volume, a completion
 * percentage, and a list of ProjectStat entries. ProjectStat in turn lists ProjectPartStat
 * entries, so the two types nest into each other; nothing stops a cycle, and both lists stay null
 * until assigned.
 */
using System.Collections.Generic;

namespace BrireVia.Classes
{
    public class ProjectPartStat
    {
        private int _partId;
        private string _title;
        /// <summary>
        /// Exposed under the name DetailsSec; readers must handle null, since no list is created
        /// here.
        /// </summary>
        private List<ProjectStat> _projectStat;
        private int _planVolume;
        private int _currentVolume;
        private decimal _completedPercentage;

        public int PartId
        {
            get => _partId;
            set => _partId = value;
        }

        public string Title
        {
            get => _title;
            set => _title = value;
        }

        public List<ProjectStat> DetailsSec
        {
            get => _projectStat;
            set => _projectStat = value;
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
