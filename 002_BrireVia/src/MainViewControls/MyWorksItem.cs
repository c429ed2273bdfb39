using SOLVALIN.Workflow;
using System;
using System.Collections.Generic;

namespace BrireVia.MainViewControls
{
    /// <summary>
    /// A plain holder for one workflow item. Every setter stores its value as given, with no checks
    /// and no side effects, so callers must keep related values consistent.
    /// </summary>
    public class MyWorksItem : IWorkflowItem
    {
        /// <summary>
        /// Id запрошенной работы
        /// </summary>
        private int id;

        /// <summary>
        /// Флаг, указывающий, является ли запрошенная работа работой видео
        /// или текста
        /// </summary>
        private bool isTextMedia;

        /// <summary>
        /// Идентификатор типа работы
        /// </summary>
        private int typeId;

        /// <summary>
        /// Название части
        /// </summary>
        private string partTitle;

        /// <summary>
        /// Дата и время начала выполнения работы
        /// </summary>
        private DateTime? startDate;

        /// <summary>
        /// Флаг, указывающий, выполняется ли работа с нарушением сроков
        /// </summary>
        private bool overtimed;

        /// <summary>
        /// Объем текста в книжных страницах или в минутах
        /// </summary>
        private int? scopeFrom;

        /// <summary>
        /// Объем текста в знаках в тексте оригинала
        /// </summary>
        private int? scopeTo;

        /// <summary>
        /// Объем созданного текста в знаках
        /// </summary>
        private int? actualAmont;

        /// <summary>
        /// Процент выполнения работ
        /// </summary>
        private int? progress;

        /// <summary>
        /// Назначившее работу лицо
        /// </summary>
        private string authorName;

        /// <summary>
        /// Группа, в которой выполняется работа
        /// </summary>
        private string groupTitle;

        /// <summary>
        /// Роль исполнителя в настоящий момент
        /// </summary>
        private OwnerRolesEnum currentOwnerRoleState;

        /// <summary>
        /// Роль исполнителя ранее
        /// </summary>
        private OwnerRolesEnum previousOwnerRoleState;

        /// <summary>
        /// Название проекта
        /// </summary>
        private string projectTitle;

        /// <summary>
        /// Плановая дата окончания выполнения работы
        /// </summary>
        private DateTime? planFinishDate;

        /// <summary>
        /// Статус работы
        /// </summary>
        private string state;

        /// <summary>
        /// Лицо, выполняющее работу
        /// </summary>
        private string impName;

        /// <summary>
        /// Путь к картинке
        /// </summary>
        private string lockImg;

        /// <summary>
        /// История состояний работы
        /// </summary>
        private List<WorkflowHistoryItem> workflowHistoryList;

        /// <summary>
        /// Id запрошенной работы
        /// </summary>
        public int Id
        {
            // Id stays 0 until it is assigned, because nothing here sets it on creation.
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Флаг, указывающий, является ли запрошенная работа работой видео
        /// или текста
        /// </summary>
        public bool IsTextMedia
        {
            get
            {
                return this.isTextMedia;
            }
            set
            {
                this.isTextMedia = value;
            }
        }

        /// <summary>
        /// Идентификатор типа работы
        /// </summary>
        public int TypeId
        {
            get
            {
                return this.typeId;
            }
            set
            {
                this.typeId = value;
            }
        }

        /// <summary>
        /// Название части
        /// </summary>
        public string PartTitle
        {
            get
            {
                return this.partTitle;
            }
            set
            {
                this.partTitle = value;
            }
        }

        /// <summary>
        /// Дата и время начала выполнения работы
        /// </summary>
        public DateTime? StartDate
        {
            get
            {
                return this.startDate;
            }
            // Null means no start has been recorded, and nothing here requires it to be set before
            // PlanFinishDate.
            set
            {
                this.startDate = value;
            }
        }

        /// <summary>
        /// Флаг, указывающий, выполняется ли работа с нарушением сроков
        /// </summary>
        public bool Overtimed
        {
            get
            {
                return this.overtimed;
            }
            // Overtimed is a stored flag, not worked out from PlanFinishDate, so nothing here
            // keeps it in step with the dates.
            set
            {
                this.overtimed = value;
            }
        }

        /// <summary>
        /// Объем текста в книжных страницах или в минутах
        /// </summary>
        public int? ScopeFrom
        {
            get
            {
                return this.scopeFrom;
            }
            set
            {
                this.scopeFrom = value;
            }
        }

        /// <summary>
        /// ОбЪем текста в знаках в тексте оригинала
        /// </summary>
        public int? ScopeTo
        {
            get
            {
                return this.scopeTo;
            }
            // ScopeTo and ScopeFrom are independent nullable values, so either can be set without
            // the other.
            set
            {
                this.scopeTo = value;
            }
        }

        /// <summary>
        /// Объем созданного текста в знаках
        /// </summary>
        public int? ActualAmont
        {
            get
            {
                return this.actualAmont;
            }
            // ActualAmont is not compared with ScopeTo, so it may be null or larger than the
            // original volume.
            set
            {
                this.actualAmont = value;
            }
        }

        /// <summary>
        /// Процент выполнения работ
        /// </summary>
        public int? Progress
        {
            get
            {
                return this.progress;
            }
            // Progress is not limited to the range 0 to 100, and it may be null, so a display must
            // allow for both.
            set
            {
                this.progress = value;
            }
        }

        /// <summary>
        /// Назначившее работу лицо
        /// </summary>
        public string AuthorName
        {
            get
            {
                return this.authorName;
            }
            set
            {
                this.authorName = value;
            }
        }

        /// <summary>
        /// Группа, в которой выполняется работа
        /// </summary>
        public string GroupTitle
        {
            get
            {
                return this.groupTitle;
            }
            set
            {
                this.groupTitle = value;
            }
        }

        /// <summary>
        /// Роль исполнителя в настоящий момент
        /// </summary>
        public OwnerRolesEnum CurrentOwnerRoleState
        {
            get
            {
                return this.currentOwnerRoleState;
            }
            // Setting the current role does not move the old value into PreviousOwnerRoleState, so
            // a caller recording a role change must set both.
            set
            {
                this.currentOwnerRoleState = value;
            }
        }

        /// <summary>
        /// Роль исполнителя ранее
        /// </summary>
        public OwnerRolesEnum PreviousOwnerRoleState
        {
            get
            {
                return this.previousOwnerRoleState;
            }
            set
            {
                this.previousOwnerRoleState = value;
            }
        }

        /// <summary>
        /// Название проекта
        /// </summary>
        public string ProjectTitle
        {
            get
            {
                return this.projectTitle;
            }
            set
            {
                this.projectTitle = value;
            }
        }

        /// <summary>
        /// Плановая дата окончания выполнения работы
        /// </summary>
        public DateTime? PlanFinishDate
        {
            get
            {
                return this.planFinishDate;
            }
            // Nothing ties this date to StartDate, so a planned finish earlier than the start is
            // stored as given.
            set
            {
                this.planFinishDate = value;
            }
        }

        /// <summary>
        /// Статус работы
        /// </summary>
        public string State
        {
            get
            {
                return this.state;
            }
            set
            {
                this.state = value;
            }
        }

        /// <summary>
        /// Лицо, выполняющее работу
        /// </summary>
        public string ImpName
        {
            get
            {
                return this.impName;
            }
            set
            {
                this.impName = value;
            }
        }

        /// <summary>
        /// Путь к картинке
        /// </summary>
        public string LockImg
        {
            get
            {
                return this.lockImg;
            }
            set
            {
                this.lockImg = value;
            }
        }

        /// <summary>
        /// История состояний работы
        /// </summary>
        public List<WorkflowHistoryItem> WorkflowHistoryList
        {
            // Returns the stored list itself, so adding or removing entries through this property
            // changes this item's history. It stays null until a list is assigned, so readers must
            // handle null.
            get
            {
                return this.workflowHistoryList;
            }
            // The assigned list is kept by reference, not copied, so later changes the caller
            // makes to that list show up here too.
            set
            {
                this.workflowHistoryList = value;
            }
        }
    }
}
