/*
 * Edits the questions and answers of one test work in a local store (SmartLdbContext) and can
 * upload them to a server store (SYVORA.SmartDbContext). LoadData turns stored rows into
 * CLRTestQuestion and CLRTestAnswer view models bound to the lists, and each edit handler changes
 * those models, their New, Edited, Deleted or Unchanged state, and the _needToSave flag. DoSave
 * validates every question, writes the changes and the deletions queued in _questionsDel and
 * _answersDel in one SaveChanges, then reloads so that new rows carry their IDs. Upload and the
 * editable close path call DoSave first and read _isValid right after it to decide whether to go
 * on. CreateTab builds the ribbon tab whose buttons drive all of this.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using TELNOTIA;
using BrireVia.CustomControls;
using BrireVia.Forms;
using SOLVALIN;
using SOLVALIN.MediaWork;
using SOLVALIN.WorkTest;
using Telerik.Windows.Controls;
using SYVORA;
using TelvoNex;
using SystemInfo = TelvoNex.SystemInfo;
using TelvoNex.Helpers.Base;
using Telerik.Windows.Controls.RibbonView;
using ViewMediaDataType = SOLVALIN.MediaWork.ViewMediaDataType;

namespace BrireVia.ViewControls
{
    public partial class WorkTest : NsUserControlBase, IViewControl
    {
        /// <summary>
        /// Set through ControlId and also stored on the tab's Tag. Global uses it to remove and
        /// close this view.
        /// </summary>
        private string _controlId;
        /// <summary>
        /// Built once by CreateTab. TabControl recomputes its header on every read.
        /// </summary>
        private readonly RadRibbonTab _tab = new RadRibbonTab();
        /// <summary>
        /// The work being edited. Its ID finds the local work row in LoadData, and its PartID keys
        /// the questions (WorkID), the media dialog and the server part.
        /// </summary>
        private readonly TELNOTIA.Work _test;
        /// <summary>
        /// Removed answers that already had a stored row (nonzero ID), waiting to be deleted by the
        /// next DoSave. Answers with ID 0 were never stored, so they are simply dropped.
        /// </summary>
        private List<CLRTestAnswer> _answersDel = new List<CLRTestAnswer>();
        /// <summary>
        /// Result of the latest DoSave. It is false after a validation failure or an exception, and
        /// callers check it straight after calling DoSave.
        /// </summary>
        private bool _isValid;
        /// <summary>
        /// View models bound to questionsList. LoadData replaces this instance and rebinds, so
        /// nothing should keep a reference to an old instance.
        /// </summary>
        private ObservableCollection<CLRTestQuestion> _questions = new ObservableCollection<CLRTestQuestion>();
        /// <summary>
        /// Removed questions with stored rows. DoSave deletes their answers and then the question
        /// row, and replaces the collection after a successful save.
        /// </summary>
        private ObservableCollection<CLRTestQuestion> _questionsDel = new ObservableCollection<CLRTestQuestion>();
       
        /// <summary>
        /// Question type names shown by questionTypeCombo, keyed by the enum stored in
        /// QuestionTypeID.
        /// </summary>
        private readonly Dictionary<CLRTestQuestionTypeEnum, string> _testQuestionTypes = Global.GetTestQuestionTypes();
        /// <summary>
        /// In read-only mode CreateTab disables the editing buttons, save-all requests are ignored,
        /// and closing takes a separate path.
        /// </summary>
        private readonly bool _readOnly;

        private readonly RadRibbonGroup _questionBtnGroup = new RadRibbonGroup();
        private readonly RadRibbonGroup _answerBtnGroup = new RadRibbonGroup();
        private readonly RadRibbonGroup _actionBtnGroup = new RadRibbonGroup();

        /// <summary>
        /// These five buttons are fields because the Enable and Disable helpers toggle them by
        /// selection. Save, upload and close are locals in CreateTab.
        /// </summary>
        private readonly NsRadRibbonButton _addQBtn = new NsRadRibbonButton();
        private readonly NsRadRibbonButton _remQBtn = new NsRadRibbonButton();
        private readonly NsRadRibbonButton _addMediaQBtn = new NsRadRibbonButton();
        private readonly NsRadRibbonButton _addABtn = new NsRadRibbonButton();
        private readonly NsRadRibbonButton _addMediaABtn = new NsRadRibbonButton();


        /// <summary>
        /// Set by every edit handler and cleared only at the end of a DoSave that completes.
        /// NeedToSave exposes it.
        /// </summary>
        private bool _needToSave = false;

        public WorkTest(TELNOTIA.Work test, bool isReadOnly)
        {
            this.InitializeComponent();
            // Hidden until a question is selected; questionsList_SelectionChanged shows it.
            this.controlsGroup.Visibility = Visibility.Hidden;
            _test = test;
            _readOnly = isReadOnly;
            CreateTab();
            // Runs after CreateTab, so the question and answer buttons start disabled whatever
            // CreateTab set, until a selection enables them.
            DisableQuestionBtns();
            DisableAnswerBtns();

            // Reads the local store and binds the question list.
            this.LoadData();
            this.questionTypeCombo.ItemsSource = _testQuestionTypes;
            this.treeNodeLbl.Content = test.TreeNodeName;
            // The recommended value is limited to 0 to 100 with two decimal places.
            this.recValue.NumberDecimalDigits = 2;
            this.recValue.Minimum = 0;
            this.recValue.Maximum = 100;
            // Unsubscribed only on the editable close path; other exits leave this handler
            // attached.
            Global.SaveAllUnsavedEvent += Global_SaveAllUnsavedEvent;

            TelvoNex.HelpProvider.Help.SetKeyword(this, "testai");
        }

        /// <summary>
        /// Answers a global save-all request. In read-only mode nothing is written; otherwise a
        /// failed validation shows its message box as in a normal save.
        /// </summary>
        private void Global_SaveAllUnsavedEvent()
        {
            if (!_readOnly)
                this.DoSave();
        }

        /// <summary>
        /// Rebuilds _questions from the local store. It finds the work by _test.ID, takes the
        /// questions whose WorkID equals that work's PartID, attaches their answers in AnswerOrder,
        /// numbers the questions 1, 2, 3... in query order, and binds the result. If the work row
        /// is missing, the list is bound empty.
        /// </summary>
        private void LoadData()
        {
            _questions = new ObservableCollection<CLRTestQuestion>();
            // A new context on every call, so the view models hold copied values and no tracked
            // entities.
            TELNOTIA.SmartLdbContext sLdbContext = new SmartLdbContext();
            TELNOTIA.Work work = sLdbContext.Works.FirstOrDefault(t => t.ID == _test.ID);

            if (work != null)
            {
                // Questions are keyed by the work's PartID, the same value DoSave writes into
                // WorkID.
                List<TELNOTIA.TestQuestion> questionsLdb = sLdbContext.TestQuestions.Where(t => t.WorkID == work.PartID).ToList();
                int number = 1;
                foreach (TELNOTIA.TestQuestion q in questionsLdb)
                {
                    // QuestionType is nullable. Reading Value on a row with no type throws
                    // InvalidOperationException, and the load stops there.
                    var question = new CLRTestQuestion
                    {
                        ID = q.ID,
                        Name = q.Name,
                        Description = q.Description,
                        QuestionTypeID = (CLRTestQuestionTypeEnum)q.QuestionType.Value,
                        Question = q.QuestionText,
                        RecommendedValue = q.RecommendedValue,
                        ImageID = q.ImageID,
                        AudioID = q.AudioID,
                        VideoID = q.VideoID,
                        State = CLRTQState.Unchanged
                    };
                    // Answers come back sorted by their stored order, so the answer list shows
                    // them in that order.
                    List<TestQAnswer> answersDb =
                        sLdbContext.TestQAnswers.Where(t => t.QID == q.ID).OrderBy(t => t.AnswerOrder).ToList();

                    foreach (var answer in answersDb)
                    {
                        // The stored IsCorrect flag is copied to both the check and the radio
                        // property, and null reads as false. On save, only the property matching
                        // the question type is written back.
                        var ansEl = new CLRTestAnswer(question)
                        {
                            ID = answer.ID,
                            Text = answer.AnswerText,
                            ImageID = answer.ImageID,
                            AudioID = answer.AudioID,
                            VideoID = answer.VideoID,
                            IsCorrectCheck = answer.IsCorrect.HasValue && answer.IsCorrect.Value,
                            IsCorrectRadio = answer.IsCorrect.HasValue && answer.IsCorrect.Value,
                            Order = (short) (answer.AnswerOrder.HasValue ? answer.AnswerOrder.Value : 0),
                        };
                        // The state is set after all values are assigned, so a freshly loaded
                        // answer counts as stored and unchanged.
                        ansEl.SetState(CLRTAState.Unchanged);
                        question.Answers.Add(ansEl);
                    }
                    // For example, three stored questions get Number 1, 2 and 3. addQBtn_Click and
                    // remQBtn_Click keep this numbering contiguous.
                    question.Number = number;
                    _questions.Add(question);
                    number++;
                }
            }
            // Binding the new instance is what makes the list show the reloaded data.
            this.questionsList.ItemsSource = _questions;
        }

        private void CreateTab()
        {
            Log.WriteLog(LogLevel.Trace, "BrireVia.ViewControls.WorkTest.CreateTab()",
                                "Creating test buttons");
            var actionButtonGroup = new RadRibbonGroup
                {
                    Header = "Veiksmai",
                };
            _questionBtnGroup.Header = "Klausimai";
            _addQBtn.Text = "Pridėti";
            _addQBtn.ToolTip = "Pridėti naują klausimą į testą";
            // Each button has a normal and a hover image, both loaded from relative pack URIs
            // inside the BrireVia assembly.
            _addQBtn.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkTest/prideti_klausima_.png", UriKind.Relative));
            _addQBtn.HoverLargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkTest/prideti_klausima.png", UriKind.Relative));
            _addQBtn.Size = ButtonSize.Large;
            _addQBtn.Click += addQBtn_Click;
            // In read-only mode every editing button is disabled here.
            if (_readOnly)
                _addQBtn.IsEnabled = false;
            _questionBtnGroup.Items.Add(_addQBtn);
            _remQBtn.Text = "Panaikinti";
            _remQBtn.ToolTip = "Ištrinti pasirinktą klausimą iš testo";
            _remQBtn.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkTest/panaikinti_klausima_.png", UriKind.Relative));
            _remQBtn.HoverLargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkTest/panaikinti_klausima.png", UriKind.Relative));
            _remQBtn.Size = ButtonSize.Large;
            _remQBtn.Click += remQBtn_Click;
            if (_readOnly)
                _remQBtn.IsEnabled = false;
            _questionBtnGroup.Items.Add(_remQBtn);
            _addMediaQBtn.Text = "Pridėti media";
            _addMediaQBtn.ToolTip = "Pridėti prie klausimo paveiksliuką, audio ar video iš galerijos";
            _addMediaQBtn.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkTest/prideti_media_prie_klausimo_.png", UriKind.Relative));
            _addMediaQBtn.HoverLargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkTest/prideti_media_prie_klausimo.png", UriKind.Relative));
            _addMediaQBtn.Size = ButtonSize.Large;
            // When offline, no Click handler is attached at all, so the button does nothing even
            // if EnableQuestionBtns turns it on later.
            if (Global.IsOffline)
                _addMediaQBtn.IsEnabled = false;
            else
                _addMediaQBtn.Click += addMediaQBtn_Click;
            if (_readOnly)
                _addMediaQBtn.IsEnabled = false;
            _questionBtnGroup.Items.Add(_addMediaQBtn);
            _tab.Items.Add(_questionBtnGroup);

            _answerBtnGroup.Header = "Atsakymai";
            _addABtn.Text = "Pridėti";
            _addABtn.ToolTip = "Pridėti atsakymą prie pasirinkto klausimo";
            _addABtn.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkTest/prideti_atsakyma_.png", UriKind.Relative));
            _addABtn.HoverLargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkTest/prideti_atsakyma.png", UriKind.Relative));
            _addABtn.Size = ButtonSize.Large;
            _addABtn.Click += addABtn_Click;
            if (_readOnly)
                _addABtn.IsEnabled = false;
            _answerBtnGroup.Items.Add(_addABtn);
            _addMediaABtn.Text = "Pridėti media";
            _addMediaABtn.ToolTip = "Pridėti prie pasirinkto atsakymo paveiksliuką, audio ar video iš galerijos";
            _addMediaABtn.LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkTest/prideti_media_prie_atsakymo_.png", UriKind.Relative));
            _addMediaABtn.HoverLargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkTest/prideti_media_prie_atsakymo.png", UriKind.Relative));
            _addMediaABtn.Size = ButtonSize.Large;
            // Same offline rule as the question media button: no handler is attached while
            // offline.
            if (Global.IsOffline)
                _addMediaABtn.IsEnabled = false;
            else
                _addMediaABtn.Click += addMediaABtn_Click;
            if (_readOnly)
                _addMediaABtn.IsEnabled = false;
            _answerBtnGroup.Items.Add(_addMediaABtn);
            _tab.Items.Add(_answerBtnGroup);

            _actionBtnGroup.Header = "Veiksmai";
            var saveBtn = new NsRadRibbonButton
            {
                Text = "Saugoti",
                ToolTip = "Išsaugoti padarytus pakeitimus",
                LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkTest/saugoti_.png", UriKind.Relative)),
                HoverLargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkTest/saugoti.png", UriKind.Relative)),
                Size = ButtonSize.Large,
            };
            saveBtn.Click += saveBtn_Click;
            if (_readOnly)
                saveBtn.IsEnabled = false;
            _actionBtnGroup.Items.Add(saveBtn);
            var uploadBtn = new NsRadRibbonButton
            {
                Text = "Įkelti į serverį",
                ToolTip = "Įkelti sudarytą testą į serverį",
                LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkTest/ikelti_.png", UriKind.Relative)),
                HoverLargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkTest/ikelti.png", UriKind.Relative)),
                Size = ButtonSize.Large,
            };
            // Upload needs the server, so while offline it is disabled and never wired.
            if (Global.IsOffline)
                uploadBtn.IsEnabled = false;
            else
                uploadBtn.Click += uploadBtn_Click;
            if (_readOnly)
                uploadBtn.IsEnabled = false;
            _actionBtnGroup.Items.Add(uploadBtn);
            // Close stays enabled in read-only mode, because closeBtn_Click is also how a
            // read-only view ends.
            var closeBtn = new NsRadRibbonButton
                {
                    Text = "Uždaryti",
                    ToolTip = "Uždaryti testą, pasirenkant jo išsaugojimo variantą",
                    LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkTest/uzdaryti_.png", UriKind.Relative)),
                    HoverLargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/BrireVia;component/Images/Theme/WorkTest/uzdaryti.png", UriKind.Relative)),
                    Size = ButtonSize.Large,
                };
            closeBtn.Click += closeBtn_Click;
            _actionBtnGroup.Items.Add(closeBtn);
            _tab.Items.Add(_actionBtnGroup);
        }

        /// <summary>
        /// Attaches a gallery item to the answer that was selected before the dialog opened. The
        /// dialog is modal. After it closes, IsSelected says whether a choice was made, and the
        /// media Type picks which of ImageID, AudioID or VideoID is overwritten; the other two keep
        /// their values. Any other type, or no selected answer, discards the choice.
        /// </summary>
        private void addMediaABtn_Click(object sender, RoutedEventArgs e)
        {
            CLRTestAnswer testAnswerCurrent = answersListBox.SelectedItem as CLRTestAnswer;

            var msForm = new MediaSelectionForm(_test.PartID);
            // The handler closes the form when an item is chosen for insertion, which ends
            // ShowDialog.
            msForm.MediaInsertSelectedEvent += MediaSelectionForm_MediaInsertSelected;
            msForm.ShowDialog();
            if (msForm.IsSelected)
            {
                var selectedMedia = msForm.SelectedMedia;
                if (testAnswerCurrent != null)
                {
                    switch (selectedMedia.Type)
                    {
                        case ViewMediaDataType.Image:
                            testAnswerCurrent.ImageID = selectedMedia.Id;
                            break;
                        case ViewMediaDataType.Audio:
                            testAnswerCurrent.AudioID = selectedMedia.Id;
                            break;
                        case ViewMediaDataType.Video:
                            testAnswerCurrent.VideoID = selectedMedia.Id;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Shared by both media dialogs.
        /// </summary>
        private void MediaSelectionForm_MediaInsertSelected(MediaSelectionForm form)
        {
            form.Close();
        }

        /// <summary>
        /// Same flow as the answer version, except the target question is read from the selection
        /// after the dialog closes.
        /// </summary>
        private void addMediaQBtn_Click(object sender, RoutedEventArgs e)
        {
            MediaSelectionForm msForm = new MediaSelectionForm(_test.PartID);
            msForm.MediaInsertSelectedEvent += MediaSelectionForm_MediaInsertSelected;
            msForm.ShowDialog();
            if (msForm.IsSelected)
            {
                var selectedMedia = msForm.SelectedMedia;
                var testQuestionCurrent = questionsList.SelectedItem as CLRTestQuestion;
                if (testQuestionCurrent != null)
                {
                    switch (selectedMedia.Type)
                    {
                        case ViewMediaDataType.Image:
                            testQuestionCurrent.ImageID = selectedMedia.Id;
                            break;
                        case ViewMediaDataType.Audio:
                            testQuestionCurrent.AudioID = selectedMedia.Id;
                            break;
                        case ViewMediaDataType.Video:
                            testQuestionCurrent.VideoID = selectedMedia.Id;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds an empty answer to the selected question and does nothing when no question is
        /// selected. A FreeTextAnswer question may hold only one answer, so a second one is refused
        /// with an error box.
        /// </summary>
        private void addABtn_Click(object sender, RoutedEventArgs e)
        {
            CLRTestQuestion testQuestionCurrent = questionsList.SelectedItem as CLRTestQuestion;
            if (testQuestionCurrent != null)
            {
                if (testQuestionCurrent.Answers == null)
                    testQuestionCurrent.Answers = new ObservableCollection<CLRTestAnswer>();

                if(testQuestionCurrent.Answers.Any() && testQuestionCurrent.QuestionTypeID == CLRTestQuestionTypeEnum.FreeTextAnswer)
                {
                    MessageBox.Show(string.Format("Klausimas {0} gali turėti tik vieną atsakymą.", testQuestionCurrent.NumberString),
                        "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Created as New with ID 0, so DoSave inserts it.
                var answerEl = new CLRTestAnswer(testQuestionCurrent);
                answerEl.SetState(CLRTAState.New);
                if (testQuestionCurrent.Answers.Any())
                {
                    // The new order is the highest existing order plus one. For example, orders 1,
                    // 2 and 5 give the new answer order 6.
                    answerEl.Order = (short)(testQuestionCurrent.Answers.OrderBy(t => t.Order).Last().Order + 1);
                }
                else
                {
                    answerEl.Order = 1;
                }

                testQuestionCurrent.Answers.Add(answerEl);
                _needToSave = true;
            }
        }

        /// <summary>
        /// Publishes the test. It saves locally first and stops if that fails. Then it replaces
        /// every server question of the part with copies of the local questions and answers,
        /// removes those local rows, unlocks the part and records a workflow entry. The server is
        /// saved before the local store, so a server failure leaves the local copy in place. Any
        /// exception is only logged, and the view stays open.
        /// </summary>
        private void uploadBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DoSave();
                if (!_isValid)
                    return;

                var sLdbContext = new SmartLdbContext();
                var smartContext = new SYVORA.SmartDbContext(false);
                // The work is found by PartID. If no local work or server part exists, the
                // dereferences below throw, and the catch logs the error with nothing saved.
                var db = new
                {
                    lWork = sLdbContext.Works.FirstOrDefault(t => t.PartID == _test.PartID)
                };
                PriemonePart part = smartContext.PriemoneParts.FirstOrDefault(t => t.ID == db.lWork.PartID);
                // Copied to a list first, so the removals do not change the collection being
                // iterated.
                var questions = part.TestQuestions.ToList();
                foreach(SYVORA.TestQuestion q in questions)
                {
                    smartContext.TestQuestions.Remove(q);
                }
                // The local questions just written by DoSave, found by the same WorkID key
                // LoadData uses.
                var lQuestions = sLdbContext.TestQuestions.Where(t => t.WorkID == db.lWork.PartID).ToList();
                foreach (TELNOTIA.TestQuestion qItem in lQuestions)
                {
                    // The new server question has no ID, and the server store assigns one when it
                    // is saved.
                    var question = new SYVORA.TestQuestion()
                    {
                        AudioID = qItem.AudioID,
                        Description = qItem.Description,
                        ImageID = qItem.ImageID,
                        Name = qItem.Name,
                        QuestionText = qItem.QuestionText,
                        QuestionType = qItem.QuestionType.Value,
                        RecommendedValue = qItem.RecommendedValue,
                        VideoID = qItem.VideoID,

                    };
                    // Answers are copied with their stored order and IsCorrect flag unchanged.
                    var lAnswers = sLdbContext.TestQAnswers.Where(t => t.QID == qItem.ID).ToList();
                    foreach (var lAnswer in lAnswers)
                    {
                        var answer = new TestAnswer()
                        {
                            AnswerOrder = lAnswer.AnswerOrder,
                            AnswerText = lAnswer.AnswerText,
                            AudioID = lAnswer.AudioID,
                            ImageID = lAnswer.ImageID,
                            IsCorrect = lAnswer.IsCorrect,
                            VideoID = lAnswer.VideoID,
                        };
                        question.TestAnswers.Add(answer);
                        // Local removals are staged only here and committed by the local
                        // SaveChanges after the server save.
                        sLdbContext.TestQAnswers.Remove(lAnswer);
                    }
                    part.TestQuestions.Add(question);
                    sLdbContext.TestQuestions.Remove(qItem);
                }
                // Clearing LockedBy releases the server copy for editing.
                part.LockedBy = null;
                // InRole and ToRole are the same, so the entry records the upload without passing
                // the work to another role.
                var history = new WorkflowHistory
                {
                    PartID = db.lWork.PartID,
                    UserID = SystemInfo.NsUserInfo.Id,
                    InRole = db.lWork.CurrentOwnerRole,
                    ToRole = db.lWork.CurrentOwnerRole,
                    Comments = "Pakeitimų įkėlimas",
                    ActionDateTime = DateTime.Now,
                    Approve = true
                };
                smartContext.WorkflowHistories.Add(history);

                smartContext.SaveChanges();
                sLdbContext.SaveChanges();
                // After both saves the works list is refreshed, and the view is unregistered and
                // closed.
                Global.RefreshWorksList();
                Global.RemoveDocFromList(this._controlId);
                Global.CloseViewControl(this._controlId);
                MessageBox.Show("Dokumentas išsaugotas ir įkeltas į serverį", "Pranešimas", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the user gets no message box.
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.WorkTest.uploadBtn_Click()", string.Format("{0}", ex.Message));
            }
            
        }

        /// <summary>
        /// The confirmation appears only when DoSave validated and wrote everything. A validation
        /// failure has already shown its own message, and a thrown error is only logged.
        /// </summary>
        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DoSave();
            if (_isValid)
            {
                MessageBox.Show("Dokumento pakeitimai išsaugoti kompiuteryje", "Pranešimas", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Removes the selected question after a Yes answer. Questions with a stored ID are queued
        /// for deletion, and the rest are renumbered. Errors are logged and rethrown.
        /// </summary>
        private void remQBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Trace, "BrireVia.ViewControls.WorkTest.remQPBtn_Click(...)",
                                "Deleting question");
            try
            {
                CLRTestQuestion testQuestionCurrent = questionsList.SelectedItem as CLRTestQuestion;
                if (testQuestionCurrent != null)
                {
                    MessageBoxResult msgBox = MessageBox.Show(string.Format("Ar tikrai norite ištrinti klausimą {0}?", testQuestionCurrent.NumberString),
                                                              "Dėmesio", MessageBoxButton.YesNo,
                                                              MessageBoxImage.Warning);
                    if (msgBox == MessageBoxResult.Yes)
                    {
                        _questions.Remove(testQuestionCurrent);
                        // Marked Deleted even when it is not queued, so anything else holding it
                        // sees it as removed.
                        testQuestionCurrent.State = CLRTQState.Deleted;
                        // ID 0 means the question was never saved, so there is no row to delete.
                        if (testQuestionCurrent.ID != 0)
                            _questionsDel.Add(testQuestionCurrent);
                        // For example, removing question 2 from 1, 2, 3, 4 turns the old numbers
                        // 1, 3, 4 into 1, 2, 3.
                        int number = 1;
                        foreach (CLRTestQuestion q in _questions)
                        {
                            q.Number = number;
                            number++;
                        }

                        // Clearing and resetting ItemsSource makes the list rebuild its items from
                        // the renumbered collection.
                        questionsList.ItemsSource = null;
                        questionsList.ItemsSource = _questions;

                        _needToSave = true;
                        // After the rebind nothing is selected, so the question editing panel is
                        // hidden again.
                        controlsGroup.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Trace, "BrireVia.ViewControls.ProjectViewControl.deleteLPBtn_Click(...)",
                                     "User declined to delete question");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.WorkTest.addQBtn_Click(...)",
                                    "Error deleting question", ex);
                throw;
            }
        }

        /// <summary>
        /// Appends a question with placeholder name and description, the SingleAnswer type and ID
        /// 0, then selects it. Errors are logged and rethrown.
        /// </summary>
        private void addQBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLog(LogLevel.Trace, "BrireVia.ViewControls.WorkTest.addQBtn_Click(...)",
                                "Creating new question");
            try
            {
                var question = new CLRTestQuestion
                                   {
                                       ID = 0,
                                       Name = "Pavadinimas",
                                       Description = "Aprašymas",
                                       QuestionTypeID = CLRTestQuestionTypeEnum.SingleAnswer,
                                       Question = String.Empty,
                                       ImageID = null,
                                       AudioID = null,
                                       VideoID = null,
                                       State = CLRTQState.New
                                   };

                // Because numbering stays contiguous, last plus one equals the count plus one. For
                // example, with three questions the new one is 4.
                if (_questions.Any())
                    question.Number = (_questions.Last().Number + 1);
                else
                    question.Number = 1;

                _questions.Add(question);
                _needToSave = true;

                // Selecting it raises questionsList_SelectionChanged, which shows the editing
                // panel and enables the question buttons.
                questionsList.SelectedItem = question;
            }
            catch (Exception ex)
            {
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.WorkTest.addQBtn_Click(...)",
                                    "Error creating new question", ex);
                throw;
            }
        }

        /// <summary>
        /// Read-only views log a finished review on the server and delete their local copy.
        /// Editable views ask through CloseWorkForm whether to save, discard or leave the copy
        /// local. Only the discard path unlocks the server part and deletes the local rows; the
        /// save and leave-local paths keep both the local copy and the server lock.
        /// </summary>
        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            if(this._readOnly)
            {
                Global.RemoveDocFromList(this._controlId);
                var localContext = new SmartLdbContext();
                var smartContext = new SYVORA.SmartDbContext(false);
                // If the server part is missing, no history entry is written, but the local copy
                // is still deleted.
                PriemonePart part = smartContext.PriemoneParts.FirstOrDefault(t => t.ID == _test.PartID);
                if (part != null)
                {
                    var history = new WorkflowHistory()
                    {
                        PartID = part.ID,
                        UserID = SystemInfo.NsUserInfo.Id,
                        InRole = part.CurrentOwnerRole,
                        ToRole = part.CurrentOwnerRole,
                        Comments = "Peržiūra baigta",
                        ActionDateTime = DateTime.Now,
                        Approve = true
                    };
                    smartContext.WorkflowHistories.Add(history);
                    smartContext.SaveChanges();
                }
                
                // The local work is removed and saved before its questions are queried. The query
                // still works because the PartID is read from the removed entity already in
                // memory.
                var localItem = new
                {
                    localItem = localContext.Works.FirstOrDefault(t => t.PartID == _test.PartID)
                };
                if(localItem.localItem != null)
                {
                    localContext.Works.Remove(localItem.localItem);
                    localContext.SaveChanges();
                    // Each question's answers are removed before the question itself, and the
                    // store is saved after each question.
                    var localQuestions = localContext.TestQuestions.Where(t => t.WorkID == localItem.localItem.PartID).ToList();
                    foreach (var q in localQuestions)
                    {
                        List<TestQAnswer> localAnswers = localContext.TestQAnswers.Where(t => t.QID == q.ID).ToList();
                        foreach(var a in localAnswers)
                        {
                            TestQAnswer answer = a;
                            localContext.TestQAnswers.Remove(answer);
                        }
                        localContext.TestQuestions.Remove(q);
                        localContext.SaveChanges();
                    }
                }

                Global.CloseViewControl(this._controlId);
            }
            else
            {
                // The dialog is modal. Approved says the user confirmed, and State says how the
                // close should treat the changes.
                var closeForm = new CloseWorkForm();
                closeForm.ShowDialog();
                if(closeForm.Approved)
                {
                    // A save that fails leaves the view open, registered and subscribed.
                    if (closeForm.State == SaveState.Save)
                    {
                        this.DoSave();
                        if (!_isValid)
                            return;
                    }
                    Global.RemoveDocFromList(this._controlId);
                    // A closed test must not write its discarded edits on a later save-all.
                    Global.SaveAllUnsavedEvent -= Global_SaveAllUnsavedEvent;
                    // By this point Save has already been written by DoSave.
                    switch(closeForm.State)
                    {
                        case SaveState.DoNotSave:
                            var smartContext = new SYVORA.SmartDbContext(false);
                            PriemonePart part = smartContext.PriemoneParts.FirstOrDefault(t => t.ID == _test.PartID);
                            if (part != null)
                            {
                                // Discarding edits releases the server lock, so the server version
                                // can be edited again.
                                part.LockedBy = null;
                                var history = new WorkflowHistory
                                {
                                    PartID = part.ID,
                                    UserID = SystemInfo.NsUserInfo.Id,
                                    InRole = part.CurrentOwnerRole,
                                    ToRole = part.CurrentOwnerRole,
                                    Comments = "Redagavimas užbaigtas nesaugojant pakeitimų",
                                    ActionDateTime = DateTime.Now,
                                    Approve = true
                                };
                                smartContext.WorkflowHistories.Add(history);
                                smartContext.SaveChanges();
                                smartContext.SaveChanges();
                            }
                            // The local copy is deleted the same way as in the read-only branch,
                            // removing the work, then each question's answers, then the question.
                            var localContext = new SmartLdbContext();
                            var localItem = new
                            {
                                localItem = localContext.Works.FirstOrDefault(t => t.PartID == _test.PartID)
                            };
                            if (localItem.localItem != null)
                            {
                                localContext.Works.Remove(localItem.localItem);
                                localContext.SaveChanges();
                                var localQuestions = localContext.TestQuestions.Where(t => t.WorkID == localItem.localItem.PartID).ToList();
                                foreach (var q in localQuestions)
                                {
                                    List<TestQAnswer> localAnswers = localContext.TestQAnswers.Where(t => t.QID == q.ID).ToList();
                                    foreach (var a in localAnswers)
                                    {
                                        TestQAnswer answer = a;
                                        localContext.TestQAnswers.Remove(answer);
                                    }
                                    localContext.TestQuestions.Remove(q);
                                    localContext.SaveChanges();
                                }
                            }
                            Global.CloseViewControl(this._controlId);
                            MessageBox.Show("Dokumento pakeitimai neišsaugoti. Serverio versija atrakinta redagavimui", "Pranešimas", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                        case SaveState.Save:
                            // Saved above, before the view was released.
                            Global.CloseViewControl(this._controlId);
                            MessageBox.Show("Dokumentas išsaugotas Jūsų kompiuteryje. Serverio versija užrakinta. Dokumentą redagavimui atsidarysite tik šitame kompiuteryje", "Pranešimas", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                        // Nothing is saved here. Edits made since the last save are dropped with
                        // the view, while the local store keeps its last saved state.
                        case SaveState.LeaveLocal:
                            Global.CloseViewControl(this._controlId);
                            MessageBox.Show("Dokumentas lieka Jūsų kompiuteryje. Serverio versija užrakinta. Dokumentą redagavimui atsidarysite tik šitame kompiuteryje", "Pranešimas", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                    }
                }
                // Runs whether or not the dialog was approved.
                Global.RefreshWorksList();
            }
        }

        /// <summary>
        /// The setter also tags the ribbon tab, so the tab can be matched back to this view.
        /// </summary>
        public string ControlId
        {
            get { return _controlId; }
            set
            {
                _controlId = value;
                _tab.Tag = value;
            }
        }

        /// <summary>
        /// The header is rebuilt on every read. Read-only mode appends its suffix to the title.
        /// </summary>
        public RadRibbonTab TabControl
        {
            get
            {
                _tab.Header = _test != null ? _test.part_title : "[Naujas testas]";
                if(_readOnly)
                    _tab.Header += "(tik skaitymas)";
                return _tab;
            }
        }

        /// <summary>
        /// True after any edit and false after a DoSave that completed.
        /// </summary>
        public bool NeedToSave
        {
            get { return _needToSave; }
        }

        /// <summary>
        /// Validates all questions, then writes to the local store: new questions and answers are
        /// inserted, edited ones updated, and queued deletions removed. A single SaveChanges
        /// commits everything. On any exception the queues and _needToSave stay as they were and
        /// _isValid is false.
        /// </summary>
        public void DoSave()
        {
            try
            {
               var sLdbContext = new SmartLdbContext();
                // validation test
                foreach (CLRTestQuestion item in _questions)
                {
                    // The first invalid question stops the whole save. Its ErrorMessage is shown,
                    // and the list is rebound so the displayed state updates.
                    if (!item.IsValid)
                    {
                        MessageBox.Show(item.ErrorMessage, "Klaida", MessageBoxButton.OK, MessageBoxImage.Warning);
                        questionsList.ItemsSource = null;
                        questionsList.ItemsSource = _questions;
                        _isValid = false;
                        return;
                    }
                }
                // A write that throws sets it back to false in the catch below.
                _isValid = true;
                // The stored rows for every question with an ID are loaded in one query and
                // matched in memory below.
                var dbIds = new
                {
                    dbQuestionsIds = _questions.Where(p => p.ID > 0).Select(p => p.ID).ToList()
                };
                List<TELNOTIA.TestQuestion> dbQuestions = sLdbContext.TestQuestions.Where(p => dbIds.dbQuestionsIds.Contains(p.ID)).ToList();

                foreach (CLRTestQuestion item in _questions)
                {
                    TELNOTIA.TestQuestion qItem;
                    // An ID of 0 with state New or Edited means the question has no row yet.
                    if (item.ID == 0 && (item.State == CLRTQState.Edited || item.State == CLRTQState.New))
                    {
                        // WorkID is the work's PartID, which is the key LoadData reads back.
                        qItem = new TELNOTIA.TestQuestion
                        {
                            WorkID = _test.PartID,
                            Name = item.Name,
                            Description = item.Description,
                            QuestionText = item.Question,
                            QuestionType = (short?)item.QuestionTypeID,
                            RecommendedValue = item.RecommendedValue,
                            ImageID = item.ImageID,
                            AudioID = item.AudioID,
                            VideoID = item.VideoID
                        };
                        sLdbContext.TestQuestions.Add(qItem);
                        // Its ID is known once the list is reloaded after SaveChanges.
                        item.State = CLRTQState.Unchanged;
                    }
                    else
                    {
                        // Only an Edited question is written. An Unchanged one is left as stored,
                        // but its answers are still processed below.
                        qItem = dbQuestions.FirstOrDefault(t => t.ID == item.ID);
                        if (item.State == CLRTQState.Edited && qItem != null)
                        {
                            qItem.WorkID = _test.PartID;
                            qItem.Name = item.Name;
                            qItem.Description = item.Description;
                            qItem.QuestionText = item.Question;
                            qItem.QuestionType = (short?) item.QuestionTypeID;
                            qItem.RecommendedValue = item.RecommendedValue;
                            qItem.ImageID = item.ImageID;
                            qItem.AudioID = item.AudioID;
                            qItem.VideoID = item.VideoID;
                        }
                    }

                    // The stored answer rows of this question are loaded in one query per
                    // question.
                    var dbAnswersIds = new
                    {
                        dbAnswersIds = item.Answers.Where(p => p.ID > 0).Select(p => p.ID).ToList()
                    };
                    List<TestQAnswer> dbAnswers = sLdbContext.TestQAnswers.Where(p => dbAnswersIds.dbAnswersIds.Contains(p.ID)).ToList();

                    foreach (CLRTestAnswer answer in item.Answers)
                    {
                        // An ID of 0 with state New or Edited means the answer has no row yet.
                        if (answer.ID == 0 && (answer.GetState() == CLRTAState.Edited || answer.GetState() == CLRTAState.New))
                        {
                            // The answer is added through qItem.TestQAnswers, which links it even
                            // to a question inserted earlier in this same save that has no ID yet.
                            var aEl = new TestQAnswer
                            {
                                AnswerText = answer.Text
                            };
                            // Which flag counts depends on the type: the radio for SingleAnswer,
                            // the checkbox for MultipleAnswers, and false for any other type. For
                            // example, a FreeTextAnswer answer is always stored as not correct.
                            if (item.QuestionTypeID == CLRTestQuestionTypeEnum.SingleAnswer)
                                aEl.IsCorrect = answer.IsCorrectRadio;
                            else if (item.QuestionTypeID == CLRTestQuestionTypeEnum.MultipleAnswers)
                                aEl.IsCorrect = answer.IsCorrectCheck;
                            else
                                aEl.IsCorrect = false;
                            aEl.AnswerOrder = answer.Order;
                            aEl.ImageID = answer.ImageID;
                            aEl.AudioID = answer.AudioID;
                            aEl.VideoID = answer.VideoID;
                            qItem.TestQAnswers.Add(aEl);
                            answer.SetState(CLRTAState.Unchanged);
                        }
                        else
                        {
                            // Only Edited answers with a matching stored row are updated; the same
                            // type rule decides IsCorrect.
                            if (answer.GetState() == CLRTAState.Edited)
                            {
                                TestQAnswer aDbEl = dbAnswers.FirstOrDefault(t => t.ID == answer.ID);
                                if (aDbEl != null)
                                {
                                    aDbEl.AnswerText = answer.Text;
                                    if (item.QuestionTypeID == CLRTestQuestionTypeEnum.SingleAnswer)
                                        aDbEl.IsCorrect = answer.IsCorrectRadio;
                                    else if (item.QuestionTypeID == CLRTestQuestionTypeEnum.MultipleAnswers)
                                        aDbEl.IsCorrect = answer.IsCorrectCheck;
                                    else
                                        aDbEl.IsCorrect = false;
                                    aDbEl.AnswerOrder = answer.Order;
                                    aDbEl.ImageID = answer.ImageID;
                                    aDbEl.AudioID = answer.AudioID;
                                    aDbEl.VideoID = answer.VideoID;
                                }
                            }
                        }
                    }

                    // Each queued answer is looked up by ID, and its row is removed if found.
                    foreach (CLRTestAnswer answer in _answersDel)
                    {
                        TestQAnswer aEl = sLdbContext.TestQAnswers.FirstOrDefault(t => t.ID == answer.ID);
                        if (aEl != null)
                        {
                            sLdbContext.TestQAnswers.Remove(aEl);
                        }
                        answer.SetState(CLRTAState.Unchanged); 
                    }
                }

                // For a deleted question, its answers' rows are removed first and then the
                // question row. Questions whose row is not found are skipped.
                foreach (var delQuest in _questionsDel)
                {
                    TELNOTIA.TestQuestion sQuestion = sLdbContext.TestQuestions.FirstOrDefault(t => t.ID == delQuest.ID);
                    if (sQuestion != null)
                    {
                        foreach (var delAnsw in delQuest.Answers)
                        {
                            TestQAnswer aEl = sLdbContext.TestQAnswers.FirstOrDefault(t => t.ID == delAnsw.ID);
                            if (aEl != null)
                                sLdbContext.TestQAnswers.Remove(aEl);
                        }

                        sLdbContext.TestQuestions.Remove(sQuestion);
                    }
                }  
                // One commit for all inserts, updates and deletions above.
                sLdbContext.SaveChanges();

                // The queues are cleared only after the commit succeeds, so a failed save keeps
                // them for the next attempt.
                _questionsDel = new ObservableCollection<CLRTestQuestion>();
                _answersDel = new List<CLRTestAnswer>();
                // Reloaded so that the rows inserted above carry their new IDs; a later save then
                // updates them instead of inserting them again.
                this.LoadData();

                _needToSave = false;
            }
            catch (Exception ex)
            {
                _isValid = false;
                Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.WorkTest.DoSave()", string.Format("{0}",ex.Message));
            }
            
        }

        /// <summary>
        /// Any type change counts as an unsaved edit.
        /// </summary>
        private void questionTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _needToSave = true;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            _needToSave = true;
        }

        /// <summary>
        /// Besides marking the change, this handler keeps SingleAnswer questions at one correct
        /// answer.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            _needToSave = true;
            // Each answer's radio button sits in its own panel, so checking one answer clears the
            // others of the same question here.
            var answer = ((FrameworkElement)sender).DataContext as CLRTestAnswer;
            // The sibling answers are taken from the selected question, so the sender must be an
            // answer of that question.
            var question = questionsList.SelectedItem as CLRTestQuestion;
            foreach (CLRTestAnswer other in question.Answers.Where(t => t != answer))
                other.IsCorrectRadio = false;
        }

        /// <summary>
        /// Removes the clicked answer from the selected question. Answers with a stored ID are
        /// queued for deletion, and the rest are renumbered. TriggerIsValid then lets the question
        /// revalidate with fewer answers.
        /// </summary>
        private void remAnswer_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as RadButton;
            var answer = ((FrameworkElement)btn).DataContext as CLRTestAnswer;
            var question = questionsList.SelectedItem as CLRTestQuestion;

            answer.SetState(CLRTAState.Deleted);
            question.Answers.Remove(answer);
            if (answer.ID != 0)
                _answersDel.Add(answer);
            // After a removal the remaining answers are renumbered 1, 2, 3... in their current
            // order, e.g. orders 1, 3, 4 become 1, 2, 3. SkipUpdateOnOrderChange stops
            // RadNumericUpDown_ValueChanged from treating these assignments as user swaps; it is set
            // only where the order changes, as only those raise ValueChanged to clear it.
            short skaiciavimas = 1;
            foreach (CLRTestAnswer a in question.Answers.OrderBy(t => t.Order))
            {
                a.SkipUpdateOnOrderChange = a.Order != skaiciavimas;
                a.Order = skaiciavimas;
                skaiciavimas++;
            }
            question.TriggerIsValid();
        }

        /// <summary>
        /// Turns a one-step change of an answer's order into a swap. The answer that held the new
        /// value takes the old value. If no answer holds the new value, the change is undone. For
        /// example, with A at 1 and B at 2, raising A to 2 sets B to 1; raising B to 3 puts B back
        /// at 2. Jumps of more than one are left as they are.
        /// </summary>
        private void RadNumericUpDown_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            var numericUpDown = sender as RadNumericUpDown;
            var currentAnswer = ((FrameworkElement)numericUpDown).DataContext as CLRTestAnswer;
            var question = questionsList.SelectedItem as CLRTestQuestion;
            // The flag is consumed on the first ValueChanged after it is set, so a programmatic
            // assignment is not treated as a user move.
            if (currentAnswer.SkipUpdateOnOrderChange)
            {
                currentAnswer.SkipUpdateOnOrderChange = false;
                return;
            }
            if (e.NewValue - e.OldValue == 1 || e.NewValue - e.OldValue == -1)
            {
                var prevAnswer = question.Answers.FirstOrDefault(t => t.Order == e.NewValue && t != currentAnswer);
                if (prevAnswer != null)
                {
                    // The skip flag is set before the assignment, so the swapped answer's own
                    // ValueChanged does not start a second swap.
                    prevAnswer.SkipUpdateOnOrderChange = true;
                    prevAnswer.Order = (short)e.OldValue;
                }
                else
                {
                    currentAnswer.SkipUpdateOnOrderChange = true;
                    currentAnswer.Order = (short)e.OldValue;
                }
            }

        }

        /// <summary>
        /// Clears the selected question's ImageID, not an answer's.
        /// </summary>
        private void aRemoveImage_Click(object sender, RoutedEventArgs e)
        {
            var question = questionsList.SelectedItem as CLRTestQuestion;
            if (question != null)
            {
                question.ImageID = null;
            }
        }

        /// <summary>
        /// Opens the selected question's image, if it has one.
        /// </summary>
        private void qAssignedImage_Click(object sender, RoutedEventArgs e)
        {
            var question = questionsList.SelectedItem as CLRTestQuestion;
            if (question != null)
            {
                OpenMedia(question.ImageID);
            }
        }

        /// <summary>
        /// Shows a stored media file. A null ID returns at once. Otherwise the file name is looked
        /// up in the server PartsMedias table, and a non-modal download form is opened for a path
        /// in the temporary subfolder. An ID with no row does nothing.
        /// </summary>
        private void OpenMedia(int? id)
        {
            if(!id.HasValue)
                return;
            var db = new SmartDbContext(false);
            var q = from m in db.PartsMedias
                    where m.ID == id
                    select new { Id = m.ID, m.FileName };
            var media = q.FirstOrDefault();
           if(media != null)
           {
               String folder = Global.GetSubTmpFolder();
               // The path joins the temporary subfolder and the stored file name with a backslash.
               String filePath = string.Format("{0}\\{1}", folder, media.FileName);
               var dwnInfo = new SingleMediaDownloadForm(filePath, media.Id, false) { ShowActivated = true };
               dwnInfo.Show();
           }
        }

        /// <summary>
        /// Opens the selected question's audio, if it has one.
        /// </summary>
        private void qAssignedAudio_Click(object sender, RoutedEventArgs e)
        {
            var question = questionsList.SelectedItem as CLRTestQuestion;
            if (question != null)
            {
                OpenMedia(question.AudioID);
            }
        }

        /// <summary>
        /// Clears the selected question's AudioID.
        /// </summary>
        private void aRemoveAudio_Click(object sender, RoutedEventArgs e)
        {
            var question = questionsList.SelectedItem as CLRTestQuestion;
            if (question != null)
            {
                question.AudioID = null;
            }
        }

        /// <summary>
        /// Opens the selected question's video, if it has one.
        /// </summary>
        private void qAssignedVideo_Click(object sender, RoutedEventArgs e)
        {
            var question = questionsList.SelectedItem as CLRTestQuestion;
            if (question != null)
            {
                OpenMedia(question.VideoID);
            }
        }

        /// <summary>
        /// Clears the selected question's VideoID.
        /// </summary>
        private void aRemoveVideo_Click(object sender, RoutedEventArgs e)
        {
            var question = questionsList.SelectedItem as CLRTestQuestion;
            if (question != null)
            {
                question.VideoID = null;
            }
        }

        /// <summary>
        /// The answer buttons read the answer from the button's DataContext, so they act on the row
        /// clicked, whatever is selected in the list.
        /// </summary>
        private void ansImageBtn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                var answer = btn.DataContext as CLRTestAnswer;
                if (answer != null)
                {
                    OpenMedia(answer.ImageID);
                }
            }
        }

        /// <summary>
        /// Clears the ImageID of the answer on the clicked row.
        /// </summary>
        private void ansImageRemoveBtn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                var answer = btn.DataContext as CLRTestAnswer;
                if (answer != null)
                {
                    answer.ImageID = null;
                }
            }
        }

        /// <summary>
        /// Opens the audio of the answer on the clicked row, if it has one.
        /// </summary>
        private void ansAudioBtn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                var answer = btn.DataContext as CLRTestAnswer;
                if (answer != null)
                {
                    OpenMedia(answer.AudioID);
                }
            }
        }

        /// <summary>
        /// Clears the AudioID of the answer on the clicked row.
        /// </summary>
        private void ansAudioRemoveBtn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                var answer = btn.DataContext as CLRTestAnswer;
                if (answer != null)
                {
                    answer.AudioID = null;
                }
            }
        }

        /// <summary>
        /// Opens the video of the answer on the clicked row, if it has one.
        /// </summary>
        private void ansVideoBtn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                var answer = btn.DataContext as CLRTestAnswer;
                if (answer != null)
                {
                    OpenMedia(answer.VideoID);
                }
            }
        }

        /// <summary>
        /// Clears the VideoID of the answer on the clicked row.
        /// </summary>
        private void ansVideoRemoveBtn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                var answer = btn.DataContext as CLRTestAnswer;
                if (answer != null)
                {
                    answer.VideoID = null;
                }
            }
        }

        /// <summary>
        /// Shows the editing panel and enables the question buttons when a question is selected,
        /// and disables them when not. The panel is hidden again only by remQBtn_Click.
        /// </summary>
        private void questionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (questionsList.SelectedItem != null)
            {
                controlsGroup.Visibility = Visibility.Visible;
                EnableQuestionBtns();
            }
            else
            {
                DisableQuestionBtns();
            }
            // Clearing the answer selection keeps the answer media button from acting on an answer
            // of the previously selected question.
            answersListBox.SelectedItem = null;
        }

        /// <summary>
        /// The answer media button is enabled only while an answer is selected.
        /// </summary>
        private void answersListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (answersListBox.SelectedItem != null)
            {
                EnableAnswerBtns();
            }
            else
            {
                DisableAnswerBtns();
            }
        }

        /// <summary>
        /// Focusing an answer's text box selects that answer, so the answer media button applies to
        /// the answer being typed in.
        /// </summary>
        private void answerTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            object iel = ((TextBox)sender).DataContext;
            answersListBox.SelectedItem = iel;
            EnableAnswerBtns();
        }

        /// <summary>
        /// These three buttons act on the selected question.
        /// </summary>
        private void EnableQuestionBtns()
        {
            _addMediaQBtn.IsEnabled = true;
            _remQBtn.IsEnabled = true;
            _addABtn.IsEnabled = true;
        }

        private void DisableQuestionBtns()
        {
            _addMediaQBtn.IsEnabled = false;
            _remQBtn.IsEnabled = false;
            _addABtn.IsEnabled = false;
        }

        /// <summary>
        /// Only the answer media button depends on the answer selection.
        /// </summary>
        private void EnableAnswerBtns()
        {
            _addMediaABtn.IsEnabled = true;
        }

        private void DisableAnswerBtns()
        {
            _addMediaABtn.IsEnabled = false;
        }

        /// <summary>
        /// Copies the typed text into the question on every key release, so the value reaches the
        /// question before the control commits its own value. Text that does not parse as a decimal
        /// under the current culture leaves the previous value.
        /// </summary>
        private void recValue_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var question = questionsList.SelectedItem as CLRTestQuestion;
            decimal value;
            if(question != null && decimal.TryParse((sender as RadNumericUpDown).ContentText, out value))
                question.RecommendedValue = value;
        }
    }
}
