/*
 * Holds one editable test question with its answers and decides whether it is complete enough to
 * accept. Content setters mark the question Edited, and most of them raise PropertyChanged,
 * including for IsValid, so bound views re-read the computed validity. Answers call TriggerIsValid
 * when they change, which raises the same IsValid notification. IsValid recomputes every check on
 * each read and leaves the reason for the first failing check in ErrorMessage.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using Galvetix.Base.Utils;

namespace SOLVALIN.WorkTest
{
    public class CLRTestQuestion : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }


        private string _name = string.Empty;
        /// <summary>
        /// Name and Description only change State. They raise no PropertyChanged, so bindings are
        /// not refreshed by these setters.
        /// </summary>
        public string Name
        {
            get { return this._name; }
            set 
            { 
                this._name = value;
                this.State = CLRTQState.Edited;
            }
        }

        private string _description = string.Empty;
        public string Description
        {
            get { return this._description; }
            set 
            { 
                this._description = value;
                this.State = CLRTQState.Edited;
            }
        }

        private decimal? _recommendedValue = null;
        public decimal? RecommendedValue
        {
            get { return this._recommendedValue; }
            set
            {
                this._recommendedValue = value;
                this.State = CLRTQState.Edited;
                OnPropertyChanged("RecommendedValue");
            }
        }

        private int? _imageID = null;
        public int? ImageID
        {
            get { return _imageID; }
            set
            {
                _imageID = value;
                this.State = CLRTQState.Edited;
                OnPropertyChanged("ImageID");
                OnPropertyChanged("IsValid");
            }
        }

        private int? _audioID = null;
        public int? AudioID
        {
            get { return _audioID; }
            set 
            {
                _audioID = value;
                this.State = CLRTQState.Edited;
                OnPropertyChanged("AudioID");
                OnPropertyChanged("IsValid");
            }
        }

        private int? _videoID = null;
        public int? VideoID
        {
            get { return _videoID; }
            set 
            { 
                _videoID = value;
                this.State = CLRTQState.Edited;
                OnPropertyChanged("VideoID");
                OnPropertyChanged("IsValid");
            }
        }


        private CLRTestQuestionTypeEnum _questionTypeID = CLRTestQuestionTypeEnum.FreeTextAnswer;
        public CLRTestQuestionTypeEnum QuestionTypeID
        {
            get { return _questionTypeID; }
            set 
            {
                _questionTypeID = value;
                // Clearing both flags on every answer drops correctness marks that belonged to the
                // previous type. Each flag that was true fires that answer's change callback,
                // which marks the answer Edited and re-notifies IsValid before this setter's own
                // notifications run.
                foreach (CLRTestAnswer item in this.Answers)
                {
                    item.IsCorrectRadio = false;
                    item.IsCorrectCheck = false;
                }
                this.State = CLRTQState.Edited;
                OnPropertyChanged("QuestionTypeID");
                OnPropertyChanged("IsValid");
            }
        }

        private string _question = string.Empty;
        public string Question
        {
            get { return _question; }
            set 
            { 
                _question = value;
                this.State = CLRTQState.Edited;
                OnPropertyChanged("Question");
                OnPropertyChanged("IsValid");
            }
        }

        private int _number;
        /// <summary>
        /// Raises no notification, so a bound NumberString is not refreshed when Number changes.
        /// </summary>
        public int Number
        {
            get { return this._number; }
            set { this._number = value; }
        }

        /// <summary>
        /// Pads single-digit numbers with a leading zero: 7 gives "Nr. 07" and 12 gives "Nr. 12".
        /// The setter discards any value assigned to it.
        /// </summary>
        public string NumberString
        {
            get
            {
                if (Number < 10) return string.Format("Nr. 0{0}", this.Number);
                else return string.Format("Nr. {0}", this.Number);
            }
            set { }
        }

        private int _id = 0;
        public int ID
        {
            get { return _id; }
            set { this._id = value; }
        }

        public bool IsVisible
        {
            get
            {
                return this.State != CLRTQState.Deleted;
            }
        }

        /// <summary>
        /// Written only by IsValid, and only on failure. After a successful check it still holds
        /// the previous message, so read it only right after IsValid returns false.
        /// </summary>
        public string ErrorMessage;

        public bool IsValid
        {
            get
            {
                // The question counts as non-empty if it has text or any media id that passes
                // IdHasValue, so an image-only question has valid content.
                bool questionIsNotEmpty = !string.IsNullOrEmpty(_question) ||
                    this._videoID.IdHasValue() ||
                    this._audioID.IdHasValue() ||
                    this._imageID.IdHasValue();
                if (!questionIsNotEmpty)
                {
                    ErrorMessage = string.Format("Klausimas: {0}. Teste negali būti tuščių klausimų.", this.NumberString);
                    return false;
                }

                // At least one answer is required for every type, FreeTextAnswer included.
                if (this.Answers.Count == 0)
                {
                    ErrorMessage = string.Format("Klausimas {0} privalo turėti atsakymus.", this.NumberString);
                    return false;
                }

                int correct = 0;
                // Stops at the first answer that has neither text nor media, so only that first
                // empty answer is reported. Correct marks are counted from the flag that matches
                // the type: checkboxes for MultipleAnswers and radio for SingleAnswer. The other
                // types count nothing.
                foreach (CLRTestAnswer answer in this.Answers)
                {
                    if (string.IsNullOrEmpty(answer.Text) &&
                        !answer.VideoID.IdHasValue() &&
                        !answer.AudioID.IdHasValue() &&
                        !answer.ImageID.IdHasValue())
                    {
                        ErrorMessage = string.Format("Klausimas: {0}. Negali būti tuščių atsakymų.", this.NumberString);
                        return false;
                    }
                    switch (QuestionTypeID)
                    {
                        case CLRTestQuestionTypeEnum.MultipleAnswers:
                            if (answer.IsCorrectCheck)
                                correct++;
                            break;
                        case CLRTestQuestionTypeEnum.SingleAnswer:
                            if (answer.IsCorrectRadio)
                                correct++;
                            break;
                        case CLRTestQuestionTypeEnum.OrderedAnswer:
                            break;
                        case CLRTestQuestionTypeEnum.FreeTextAnswer:
                            break;
                    }
                }

                // MultipleAnswers needs at least two checked answers, so one checked answer fails.
                // SingleAnswer needs exactly one radio mark, OrderedAnswer has no extra rule, and
                // FreeTextAnswer allows at most one answer, which together with the empty check
                // means exactly one. Example: SingleAnswer with three answers, two of them marked
                // radio, gives correct = 2 and fails.
                switch (QuestionTypeID)
                {
                    case CLRTestQuestionTypeEnum.MultipleAnswers:
                        if (correct <= 1)
                        {
                            ErrorMessage = string.Format("Klausimas: {0}. Būtina pažymėti bent du teisingus atsakymus.", this.NumberString);
                            return false;
                        }
                            
                        break;
                    case CLRTestQuestionTypeEnum.SingleAnswer:
                        if (correct != 1)
                        {
                            ErrorMessage = string.Format("Klausimas: {0}. Būtina pažymėti vieną teisingą atsakymą.", this.NumberString);
                            return false;
                        }
                            
                        break;
                    case CLRTestQuestionTypeEnum.OrderedAnswer:
                        break;
                    case CLRTestQuestionTypeEnum.FreeTextAnswer:
                        if (this.Answers.Count > 1)
                        {
                            ErrorMessage = string.Format("Klausimas {0} gali turėti tik vieną atsakymą.", this.NumberString);
                            return false;
                        }
                        break;
                }


               
                return true;
            }
            // The assigned value is discarded. Setting IsValid only raises the notification so
            // bindings re-query the getter, the same as TriggerIsValid.
            set
            {
                OnPropertyChanged("IsValid");
            }
        }

        /// <summary>
        /// Called from the answers' change handling, so the question's validity display follows
        /// edits made to its answers.
        /// </summary>
        public void TriggerIsValid()
        {
            OnPropertyChanged("IsValid");
        }

        private CLRTQState _state;
        /// <summary>
        /// Changes raise no PropertyChanged, so a binding to IsVisible does not update when State
        /// is set.
        /// </summary>
        public CLRTQState State
        {
            get { return this._state; }
            set { this._state = value; }
        }


        private ObservableCollection<CLRTestAnswer> _answers;
        /// <summary>
        /// Replacing the collection raises no notification, and each answer keeps the Question
        /// reference it was constructed with.
        /// </summary>
        public ObservableCollection<CLRTestAnswer> Answers
        {
            get { return this._answers; }
            set { this._answers = value; }
        }

        /// <summary>
        /// Starts with an empty answer collection, so IsValid fails until answers are added.
        /// </summary>
        public CLRTestQuestion()
        {
            this.Answers = new ObservableCollection<CLRTestAnswer>();
        }
    }
}
