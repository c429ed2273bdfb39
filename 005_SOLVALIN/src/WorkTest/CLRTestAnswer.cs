/*
 * Represents one editable answer of a test question for WPF binding. The two correctness flags,
 * the text and the order are dependency properties. Their shared change callback marks the answer
 * Edited and asks the owning question to re-announce IsValid. The three media ids are plain fields
 * whose setters do the same work by hand and also raise PropertyChanged. Edit state is not stored
 * on the instance: it lives in a static dictionary keyed by a per-instance GUID string, which
 * SetState writes and GetState and IsVisible read.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using Galvetix.Base.Utils;


namespace SOLVALIN.WorkTest
{
    public class CLRTestAnswer : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// WPF calls SetChanged only when the effective value actually changes. Assigning the
        /// current value, such as false to an unset flag, neither marks the answer Edited nor
        /// notifies the question.
        /// </summary>
        public static readonly DependencyProperty IsCorrectRadioProperty = DependencyProperty.Register("IsCorrectRadio", typeof(bool), typeof(CLRTestAnswer), new PropertyMetadata(false, SetChanged));
        public static readonly DependencyProperty IsCorrectCheckProperty = DependencyProperty.Register("IsCorrectCheck", typeof(bool), typeof(CLRTestAnswer), new PropertyMetadata(false, SetChanged));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(CLRTestAnswer), new PropertyMetadata(string.Empty, SetChanged));
        public static readonly DependencyProperty OrderProperty = DependencyProperty.Register("Order", typeof(short), typeof(CLRTestAnswer), new PropertyMetadata((short)0, SetChanged));

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Static because metadata callbacks are static, so it reaches the instance through d.
        /// Unlike the media setters, it does not test Question for null before notifying it.
        /// </summary>
        private static void SetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetStateStatic(CLRTAState.Edited, ((CLRTestAnswer)d)._internalId);
            CLRTestAnswer.TriggerQuestionIsValid(((CLRTestAnswer)d).Question);
        }

        private static void TriggerQuestionIsValid( CLRTestQuestion question)
        {
            question.TriggerIsValid();
        }

        /// <summary>
        /// Receives a fresh GUID string in the constructor, so each answer gets its own key in
        /// DsStates even when several answers share the same ID.
        /// </summary>
        private readonly string _internalId = string.Empty;
        /// <summary>
        /// Shared by all instances. Entries are only added or overwritten, never removed.
        /// </summary>
        private static readonly Dictionary<string, CLRTAState> DsStates = new Dictionary<string, CLRTAState>();

        /// <summary>
        /// Overwrites the entry for intID or adds it, so repeated edits keep exactly one entry per
        /// answer.
        /// </summary>
        private static void SetStateStatic(CLRTAState state, string intID)
        {
            if (DsStates.ContainsKey(intID))
                DsStates[intID] = state;
            else
                DsStates.Add(intID, state);
        }

        private int? _imageID = null;
        /// <summary>
        /// Media ids bypass the dependency-property callback, so each setter repeats its work: mark
        /// the answer Edited, then notify the question if one is attached.
        /// </summary>
        public int? ImageID
        {
            get { return _imageID; }
            set
            {
                _imageID = value;
                OnPropertyChanged("ImageID");
                SetState(CLRTAState.Edited);
                if (Question != null) TriggerQuestionIsValid(Question);
            }
        }

        private int? _audioID = null;
        public int? AudioID
        {
            get { return _audioID; }
            set 
            { 
                _audioID = value;
                SetState(CLRTAState.Edited);
                if (Question != null) TriggerQuestionIsValid(Question);
                OnPropertyChanged("AudioID");
            }
        }

        private int? _videoID = null;
        public int? VideoID
        {
            get { return _videoID; }
            set 
            { 
                _videoID = value;
                SetState(CLRTAState.Edited);
                if (Question != null) TriggerQuestionIsValid(Question);
                OnPropertyChanged("VideoID");
            }
        }

        public bool SkipUpdateOnOrderChange { get; set; }

        /// <summary>
        /// These wrappers only forward to GetValue and SetValue. Bindings set dependency properties
        /// directly without calling these setters, so any extra change logic has to live in
        /// SetChanged.
        /// </summary>
        public bool IsCorrectRadio
        {
            get
            {
                return (bool)GetValue(IsCorrectRadioProperty);
            }
            set
            {
                SetValue(IsCorrectRadioProperty, value);
            }
        }

        public bool IsCorrectCheck
        {
            get
            {
                return (bool)GetValue(IsCorrectCheckProperty);
            }
            set
            {
                SetValue(IsCorrectCheckProperty, value);
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public short Order
        {
            get
            {
                return (short)GetValue(OrderProperty);
            }
            set
            {
                SetValue(OrderProperty, value);
            }
        }

        /// <summary>
        /// True unless the recorded state is Deleted, so an answer marked Deleted reports false.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                bool isCorecctAnswer = GetState() == CLRTAState.Deleted;
                return !isCorecctAnswer;
            }
        }

        public void SetState(CLRTAState state)
        {
            if (DsStates.ContainsKey(this._internalId))
                DsStates[this._internalId] = state;
            else
                DsStates.Add(this._internalId, state);
        }

        /// <summary>
        /// Uses the dictionary indexer, so a state must already be recorded by SetState or by a
        /// property change. Otherwise it throws KeyNotFoundException, and IsVisible has the same
        /// requirement.
        /// </summary>
        public CLRTAState GetState()
        {
            return DsStates[this._internalId];
        }

        private int _id = 0;
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        private CLRTestQuestion _question = null;
        public CLRTestQuestion Question
        {
            get { return this._question; }
            set { this._question = value; }
        }


        /// <summary>
        /// Creates the state key before attaching the question. No initial state is recorded here.
        /// </summary>
        public CLRTestAnswer(CLRTestQuestion question)
        {
            _internalId = Guid.NewGuid().ToString();
            Question = question;
        }
    }
}
