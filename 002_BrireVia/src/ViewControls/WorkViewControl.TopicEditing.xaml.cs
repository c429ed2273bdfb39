/*
 * Manages the topic tree of a document shown in a rich text box, where each topic's heading is
 * found through a paragraph or span tagged "topic_" plus the topic GUID. SetPosibleTopicNumbers
 * works out which numbers a new topic may take relative to the selected one, and InsertNewTopic
 * places the topic's paragraph in the document. Editing writes the new number and header back to
 * the model and rewrites the tagged span text. Deleting removes the document paragraphs first,
 * then the model entry, then renumbers the remaining subtopics. All of these share
 * _document.PartsTopics, radRichTextBox.Document and _documentEditor.
 */
namespace BrireVia.ViewControls
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;

  using Galvetix.Base.Utils;
  using Forms;
  using TelvoNex;
  using Classes;
  using System.Collections.ObjectModel;
  using Telerik.Windows.Documents.Model;
  using Galvetix.Telerik.Extensions.Extensions;

  public partial class WorkViewControl : TelvoNex.Helpers.Base.NsUserControlBase, TelvoNex.Helpers.Base.IViewControl
  {
    /// <summary>
    /// Returns the options offered for a new topic as (code, number text, depth) entries: a sibling
    /// number, a child number and the "(nenumeruota aukščiau)"/"(nenumeruota žemiau)" entries.
    /// Which ones appear depends on whether the selected topic is first at the top level and
    /// whether it lies on the chain of last topics.
    /// </summary>
    private List<DocumentTopicEditDto> SetPosibleTopicNumbers(List<SOLVALIN.xDocControl.xDocPartTopic> topics, SOLVALIN.xDocControl.xDocPartTopic selectedTopic)
    {
      // Unnumbered entries take the depth of the list's first topic, while numbered siblings use
      // the selected topic's own depth. An empty list throws here.
      int level = topics.First().DepthLevel;
      List<DocumentTopicEditDto> resultingTopicNumbers = new List<DocumentTopicEditDto>();

      var isLastTopic = this.IsSelectedTopicLast(topics, selectedTopic);
      var isFirstTopic = this.IsSelectedTopicFirst(topics, selectedTopic);

      // Both flags are true only when the selected topic is the first top-level topic and also the
      // last of its level along the last-topic chain.
      if (isLastTopic && isFirstTopic)
      {
        if (!selectedTopic.Number.IsNullOrEmpty())
        {
          List<string> splitedNumber = selectedTopic.Number.Split('.').ToList();
          string lastNum = splitedNumber.Last();
          // A last segment that is not an integer throws here; only the middle-topic branch
          // catches this.
          int num = int.Parse(lastNum);
          num++;
          // Example: "3.2" splits into ["3","2"], num becomes 3, the prefix is rebuilt as "3.",
          // and the sibling offered is "3.3".
          if (splitedNumber.Count > 1)
          {
            splitedNumber.RemoveLast();
            string nn = splitedNumber.Aggregate("", (current, number) => current + (number + "."));
            resultingTopicNumbers.Add(new DocumentTopicEditDto(1, String.Format("{0}{1}", nn, num), selectedTopic.DepthLevel));
          }
          else
          {
            // A single-segment "1" gives num 2, so the option to add an unnumbered topic above is
            // also offered.
            if (num == 2)
            {
              resultingTopicNumbers.Add(new DocumentTopicEditDto(-1, "(nenumeruota aukščiau)", level));
            }
            resultingTopicNumbers.Add(new DocumentTopicEditDto(1, String.Format("{0}", num), selectedTopic.DepthLevel));
            resultingTopicNumbers.Add(new DocumentTopicEditDto(1, "(nenumeruota žemiau)", level));
          }
          // The child option appends the next child index. Example: "3" with two subtopics gives
          // "3.3" one level deeper.
          resultingTopicNumbers.Add(new DocumentTopicEditDto(2, String.Format("{0}.{1}", selectedTopic.Number, selectedTopic.PartsTopics.Count() + 1), selectedTopic.DepthLevel + 1));
        }
        else
        {
          resultingTopicNumbers.Add(new DocumentTopicEditDto(-1, "(nenumeruota aukščiau)", level));
          resultingTopicNumbers.Add(new DocumentTopicEditDto(1, "(nenumeruota žemiau)", level));
        }
        return resultingTopicNumbers;
      }
      else if (isLastTopic)
      {
        // An unnumbered last topic can only be followed by another unnumbered topic.
        if (selectedTopic.Number.IsNullOrEmpty())
        {
          resultingTopicNumbers.Add(new DocumentTopicEditDto(1, "(nenumeruota žemiau)", level));
          return resultingTopicNumbers;
        }

        List<string> splitedNumber = selectedTopic.Number.Split('.').ToList();
        string lastNum = splitedNumber.Last();
        int num = int.Parse(lastNum);
        num++;
        if (splitedNumber.Count > 1)
        {
          splitedNumber.RemoveLast();
          string nn = splitedNumber.Aggregate("", (current, number) => current + (number + "."));
          resultingTopicNumbers.Add(new DocumentTopicEditDto(1, String.Format("{0}{1}", nn, num), selectedTopic.DepthLevel));
        }
        else
        {
          resultingTopicNumbers.Add(new DocumentTopicEditDto(1, String.Format("{0}", num), selectedTopic.DepthLevel));
        }

        // For a last topic, the options are coded 1 for the next sibling, 2 for a new child and 3
        // for unnumbered below.
        resultingTopicNumbers.Add(new DocumentTopicEditDto(2, String.Format("{0}.{1}", selectedTopic.Number, selectedTopic.PartsTopics.Count() + 1), selectedTopic.DepthLevel + 1));
        resultingTopicNumbers.Add(new DocumentTopicEditDto(3, "(nenumeruota žemiau)", level));
        return resultingTopicNumbers;
      }
      else if (isFirstTopic)
      {
        // The first topic gets an "unnumbered above" option only when it has no number or a
        // single-segment number. It never gets a sibling number.
        if (!selectedTopic.Number.IsNullOrEmpty())
        {
          List<string> splitedNumber = selectedTopic.Number.Split('.').ToList();
          if (splitedNumber.Count == 1)
          {
            resultingTopicNumbers.Add(new DocumentTopicEditDto(-1, "(nenumeruota aukščiau)", level));
          }
        }
        else
        {
          resultingTopicNumbers.Add(new DocumentTopicEditDto(-1, "(nenumeruota aukščiau)", level));
        }

        if (selectedTopic.Number.IsNullOrEmpty())
        {
          resultingTopicNumbers.Add(new DocumentTopicEditDto(1, "(nenumeruota žemiau)", level));
        }
        else
        {
          resultingTopicNumbers.Add(new DocumentTopicEditDto(1, String.Format("{0}.{1}", selectedTopic.Number, selectedTopic.PartsTopics.Count() + 1), selectedTopic.DepthLevel + 1));
        }
        return resultingTopicNumbers;
      }
      else if (selectedTopic.Number.IsNullOrEmpty())
      {
        resultingTopicNumbers.Add(new DocumentTopicEditDto(1, "(nenumeruota žemiau)", level));
        return resultingTopicNumbers;
      }
      else
      {
        // A sibling number, coded 0, is offered only when the topic ends some level. A parse
        // failure skips it silently, leaving just the child option.
        if (this.IsSelectedTopicLastInLevel(topics, selectedTopic))
        {
          try
          {
            List<string> splitedNumber = selectedTopic.Number.Split('.').ToList();
            string lastNum = splitedNumber.Last();
            int num = int.Parse(lastNum);
            num++;
            if (splitedNumber.Count > 1)
            {
              splitedNumber.RemoveLast();
              string nn = splitedNumber.Aggregate("", (current, number) => current + (number + "."));
              resultingTopicNumbers.Add(new DocumentTopicEditDto(0, String.Format("{0}{1}", nn, num), selectedTopic.DepthLevel));
            }
            else
            {
              resultingTopicNumbers.Add(new DocumentTopicEditDto(0, String.Format("{0}", num), selectedTopic.DepthLevel));
            }
          }
          catch (Exception)
          {
          }
        }

        resultingTopicNumbers.Add(new DocumentTopicEditDto(1, String.Format("{0}.{1}", selectedTopic.Number, selectedTopic.PartsTopics.Count() + 1), selectedTopic.DepthLevel + 1));
        return resultingTopicNumbers;
      }
    }

    /// <summary>
    /// Follows the last child at each level down to a topic with no children. The selected topic
    /// must have at least one child, or Last() throws.
    /// </summary>
    private SOLVALIN.xDocControl.xDocPartTopic GetLastChildOfTopic(SOLVALIN.xDocControl.xDocPartTopic selectedTopic)
    {
      if (selectedTopic.PartsTopics.Last().PartsTopics.Any())
      {
        return GetLastChildOfTopic(selectedTopic.PartsTopics.Last());
      }
      else
        return selectedTopic.PartsTopics.Last();
    }

    /// <summary>
    /// Depth-first search that is true when the selected topic is the last item of the top list or
    /// of any nested child list at any depth.
    /// </summary>
    private bool IsSelectedTopicLastInLevel(List<SOLVALIN.xDocControl.xDocPartTopic> topics, SOLVALIN.xDocControl.xDocPartTopic selectedTopic)
    {
      if (topics == null)
        return false;
      // Reference equality is used, so the selected topic must be the same instance that is held
      // in the tree.
      if (topics.Last() == selectedTopic)
        return true;

      foreach (var topic in topics)
      {
        if (topic.PartsTopics != null && topic.PartsTopics.Any())
        {
          if (IsSelectedTopicLastInLevel(topic.PartsTopics.ToList(), selectedTopic))
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Walks only down the chain of last topics. Example: for A, B(B1, B2), B and B2 give true but
    /// B1 gives false.
    /// </summary>
    private bool IsSelectedTopicLast(List<SOLVALIN.xDocControl.xDocPartTopic> topics, SOLVALIN.xDocControl.xDocPartTopic selectedTopic)
    {
      if (topics == null)
        return false;
      if (topics.Last() == selectedTopic)
        return true;
      if (topics.Last().PartsTopics != null && topics.Last().PartsTopics.Any())
        return IsSelectedTopicLast(topics.Last().PartsTopics.ToList(), selectedTopic);
      return false;
    }

    /// <summary>
    /// Checks only the first item of the given list and does not recurse, so only a first top-level
    /// topic qualifies.
    /// </summary>
    private bool IsSelectedTopicFirst(List<SOLVALIN.xDocControl.xDocPartTopic> topics, SOLVALIN.xDocControl.xDocPartTopic selectedTopic)
    {
      if (topics == null)
        return false;
      if (topics.First() == selectedTopic)
        return true;
      return false;
    }

    private void InsertNewTopic(string parentTag, SOLVALIN.xDocControl.xDocPartTopic selectedTopic, SOLVALIN.xDocControl.xDocPartTopic newTopic, DocumentTopicEditDto selectedNumber)
    {
      // Appends at the end of the document when the selected topic is on the last-topic chain but
      // not first. It also appends when the selected topic is first, ends a level and the chosen
      // option's Id is positive. Otherwise the paragraph is inserted before the parent's tagged
      // paragraph.
      if ((IsSelectedTopicLast(_document.PartsTopics.ToList(), selectedTopic) && !IsSelectedTopicFirst(_document.PartsTopics.ToList(), selectedTopic)) || (IsSelectedTopicFirst(_document.PartsTopics.ToList(), selectedTopic) && IsSelectedTopicLastInLevel(_document.PartsTopics.ToList(), selectedTopic) && selectedNumber.Id > 0))
      {
        // If the document has no section or the last section has no blocks, nothing is inserted.
        var section = radRichTextBox.Document.Sections.LastOrDefault();
        if (section != null)
        {
          var block = section.Blocks.LastOrDefault();
          if (block != null)
          {
            _documentEditor.InsertTopicParagraphAfter(block, section, newTopic.DepthLevel - 1, newTopic.Number, newTopic.TopicHeader, newTopic.GUID.ToString());
          }
        }
      }
      else
      {
        //ieškome paragrafo su tėviniu topiku, prieš jį įterpsime naują topiką
        string cTag = String.Format("topic_{0}", parentTag);
        // Holds the tag, without its "topic_" prefix, of the latest topic paragraph seen before
        // the target. It stays empty when none precede it and is passed to the edit paragraphs.
        string eTag = "";
        bool foundTopLevel = false;
        foreach (var section in radRichTextBox.Document.Sections)
        {
          if (foundTopLevel)
            break;
          // count and previous reset per section, so a match at a section's start is inserted
          // directly before the match.
          int count = 0;
          Block previous = null;
          foreach (var block in section.Blocks)
          {
            var p = block as Paragraph;
            if (p != null && !p.Tag.IsNullOrEmpty() && p.Tag == cTag)
            {
              //jeigu ne pirmas paragrafas šioje sekcijoje, įterpiame prieš ankstesnį paragrafą
              if (count > 0)
              {
                // If the preceding paragraph contains the end of a read-only range, it is rebuilt
                // so the new topic can be placed after that range.
                var readOnlyEnd = previous != null ? previous.EnumerateChildrenOfType<ReadOnlyRangeEnd>().LastOrDefault() : null;
                if (readOnlyEnd != null && previous is Telerik.Windows.Documents.Model.Paragraph)
                {

                  // Read-only checking is turned off so the protected paragraph can be removed and
                  // re-added, and turned on again before the topic paragraph is inserted.
                  _documentEditor.RespectReadOnlyRanges = false;
                  var para1 = previous.CreateDeepCopy() as Paragraph;
                  if (para1 == null) return;
                  section.Blocks.Remove(previous);
                  Paragraph para2 = new Paragraph();
                  Paragraph para3 = new Paragraph();
                  bool endNote = false;
                  //ankstesnis paragrafas padalinamas į du: iki tik skaitomos srities pabaigos ir likusią dalį
                  foreach (var inline in para1.Inlines)
                  {
                    var shallowCopy = inline.CreateDeepCopy() as Inline;
                    if (shallowCopy is Span && ((shallowCopy as Span)).Text.IsNullOrEmpty())
                      ((shallowCopy as Span)).Text = " ";

                    if (!endNote)
                      para2.Inlines.Add(shallowCopy);
                    else
                      para3.Inlines.Add(shallowCopy);

                    // The test runs after the inline is added, so the ReadOnlyRangeEnd itself
                    // stays in para2 and only later inlines go to para3.
                    if (inline is ReadOnlyRangeEnd)
                    {
                      endNote = true;
                    }
                  }
                  // Final order before the target is para2, two edit paragraphs, the new topic,
                  // para3, then the target block.
                  section.Blocks.AddBefore(block, para2);
                  _documentEditor.InsertEditParagraphBefore(block, section, eTag);
                  _documentEditor.InsertEditParagraphBefore(block, section, eTag);
                  section.Blocks.AddBefore(block, para3);
                  _documentEditor.RespectReadOnlyRanges = true;
                  _documentEditor.InsertTopicParagraphBefore(para3, section, newTopic.DepthLevel - 1, newTopic.Number, newTopic.TopicHeader, newTopic.GUID.ToString());

                }
                else
                {
                  _documentEditor.InsertTopicParagraphBefore(previous, section, newTopic.DepthLevel - 1, newTopic.Number, newTopic.TopicHeader, newTopic.GUID.ToString());
                }
              }
              else
              {
                _documentEditor.InsertTopicParagraphBefore(block, section, newTopic.DepthLevel - 1, newTopic.Number, newTopic.TopicHeader, newTopic.GUID.ToString());
              }
              // Only the first paragraph with the parent's tag is used. If none exists, nothing is
              // inserted, but the layout refresh and save flag below still run.
              foundTopLevel = true;
              break;
            }

            //sužinome ankstesnio topiko paragrafo tag'ą
            if (p != null && !p.Tag.IsNullOrEmpty() && p.Tag.StartsWith("topic_"))
              eTag = p.Tag.Replace("topic_", "");

            count++;
            previous = block;
          }

        }

      }
      radRichTextBox.UpdateEditorLayout();
      _needToSave = true;
    }

    /// <summary>
    /// Returns the GUID that follows parentTag in pre-order over the whole tree. If parentTag is
    /// last or missing, it returns parentTag itself. Example: for A(A1), B, the next of A is A1.
    /// </summary>
    private string GetNextElement(string parentTag)
    {
      string resultTag = parentTag;
      // Both flat lists are recreated on every call, because GetTopicsInFlatList only appends.
      _flatTopicItems = new List<string>();
      _flatTopicItems2 = new List<string>();
      GetTopicsInFlatList(_document.PartsTopics);
      if (_flatTopicItems.Contains(parentTag))
      {
        int index = _flatTopicItems.IndexOf(parentTag);
        if (index != _flatTopicItems.Count() - 1)
        {
          var a = _flatTopicItems[index + 1];
          resultTag = a;
        }
      }
      return resultTag;
    }

    /// <summary>
    /// Pre-order walk that fills _flatTopicItems with GUIDs and _flatTopicItems2 with numbers in
    /// parallel. Both lists must already be created.
    /// </summary>
    private void GetTopicsInFlatList(ObservableCollection<SOLVALIN.xDocControl.xDocPartTopic> topics)
    {
      foreach (var t in topics)
      {
        _flatTopicItems.Add(t.GUID.ToString());
        _flatTopicItems2.Add(t.Number);
        if (t.PartsTopics.Any())
        {
          GetTopicsInFlatList(t.PartsTopics);
        }
      }
    }

    private void topicEditBtn_Click(object sender, RoutedEventArgs e)
    {
      var selectedTopic = topicTree.SelectedItem as SOLVALIN.xDocControl.xDocPartTopic;
      if (selectedTopic != null)
      {
        // The dialog edits a copy holding only Number and TopicHeader, so closing it without
        // saving leaves the selected topic unchanged.
        var editedTopic = new SOLVALIN.xDocControl.xDocPartTopic()
        {
          Number = selectedTopic.Number,
          TopicHeader = selectedTopic.TopicHeader
        };
        var selectedTopicNumber = new List<DocumentTopicEditDto> { new DocumentTopicEditDto(1, editedTopic.Number, editedTopic.DepthLevel - 1) };
        var topicEditForm = new AddEditNewTopicPart(editedTopic, selectedTopicNumber, true);
        topicEditForm.ShowDialog();

        if (topicEditForm.NeedToSave)
        {
          // Values are copied back only when the dialog reports NeedToSave. The document span then
          // shows the text "Number Header".
          selectedTopic.Number = editedTopic.Number;
          selectedTopic.TopicHeader = editedTopic.TopicHeader;
          var tagText = String.Format("{0} {1}", selectedTopic.Number, selectedTopic.TopicHeader);
          UpdateTopicTextInDoc(selectedTopic.GUID.ToString(), tagText);
          radRichTextBox.UpdateEditorLayout();
        }
      }
    }

    private void topicDeleteBtn_Click(object sender, RoutedEventArgs e)
    {
      var selectedTopic = topicTree.SelectedItem as SOLVALIN.xDocControl.xDocPartTopic;
      if (selectedTopic != null)
      {


        // Only direct children of the document itself are refused. Subtopics at any depth can be
        // deleted.
        if (_document.PartsTopics.Contains(selectedTopic))
        {
          MessageBox.Show("Pasirinktos temos pašalinti negalima.", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
          return;
        }
        try
        {
          // Protected ranges are disabled so the paragraphs of read-only or non-deletable topics
          // can be removed.
          _documentEditor.RespectReadOnlyRanges = false;
          _documentEditor.RespectNonDeletableRanges = false;
          var listToDelete = new ObservableCollection<SOLVALIN.xDocControl.xDocPartTopic> { selectedTopic };
          // Document paragraphs are removed before the model entry because the walk needs the
          // selected topic's subtopics to still be attached.
          DeleteTopicsFromDoc(listToDelete);
          //iterate parent topic and delete sub topics
          foreach (var topic in _document.PartsTopics)
          {
            // Each top-level subtree is searched, and the topic is removed from whichever parent
            // list holds it.
            DeleteTopicFromMeta(selectedTopic, topic);
          }
          // Renumbering runs after removal so that the following siblings close the gap.
          UpdateNumbering();

          radRichTextBox.UpdateEditorLayout();
          _documentEditor.RespectReadOnlyRanges = true;
          _documentEditor.RespectNonDeletableRanges = true;
        }
        catch (Exception ex)
        {
          Log.WriteLog(LogLevel.Error, "BrireVia.ViewControls.topicDeleteBtn_Click()", String.Format("{0}", ex.Message), null);
        }
      }
    }

    /// <summary>
    /// Top-level numbers are kept as they are, and every topic below them is renumbered from its
    /// parent. Example: under "2", children "2.1" and "2.3" become "2.1" and "2.2", and "2.3.1"
    /// becomes "2.2.1".
    /// </summary>
    private void UpdateNumbering()
    {
      foreach (var topic in _document.PartsTopics)
      {
        UpdateNumber(topic.Number, topic.PartsTopics);
      }
    }

    private void UpdateNumber(string parentNumber, IEnumerable<SOLVALIN.xDocControl.xDocPartTopic> topics)
    {
      int count = 1;
      foreach (var topic in topics)
      {
        var number = String.Format("{0}.{1}", parentNumber, count);
        // Only topics whose number changed get their document text rewritten, but recursion into
        // subtopics always runs.
        if (topic.Number != number)
        {
          topic.Number = number;
          var tagText = String.Format("{0} {1}", topic.Number, topic.TopicHeader);
          UpdateTopicTextInDoc(topic.GUID.ToString(), tagText);
        }
        if (topic.PartsTopics.Any())
        {
          UpdateNumber(number, topic.PartsTopics);
        }
        count++;
      }
    }

    /// <summary>
    /// Scans every paragraph and replaces the text of the first inline tagged "topic_" plus the
    /// GUID, if that inline is a Span. Every paragraph holding such a span is updated.
    /// </summary>
    private void UpdateTopicTextInDoc(string tag, string text)
    {
      foreach (var section in radRichTextBox.Document.Sections)
      {
        foreach (var block in section.Blocks)
        {
          var p = block as Telerik.Windows.Documents.Model.Paragraph;
          if (p != null)
          {
            var topicTag = String.Format("topic_{0}", tag);
            var span = p.Inlines.FirstOrDefault((i) => i.Tag == topicTag);
            if (span != null)
            {
              var a = span as Span;
              if (a != null)
              {
                if (a.Tag == topicTag)
                  a.Text = text;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Removes each topic's paragraph and then, recursively, those of all its subtopics.
    /// </summary>
    private void DeleteTopicsFromDoc(IEnumerable<SOLVALIN.xDocControl.xDocPartTopic> topics)
    {
      foreach (var topic in topics)
      {
        DeleteTopicFromDoc(topic.GUID.ToString());

        if (topic.PartsTopics.Any())
        {
          DeleteTopicsFromDoc(topic.PartsTopics);
        }
      }
    }

    /// <summary>
    /// Rekursiškai trinam norimą topiką iš kolekcijos
    /// </summary>
    private void DeleteTopicFromMeta(SOLVALIN.xDocControl.xDocPartTopic delTopic, SOLVALIN.xDocControl.xDocPartTopic topic)
    {
      // Removes the topic only from the first parent list found to contain it. Otherwise it
      // descends into each child.
      if (topic.PartsTopics.Contains(delTopic))
      {
        topic.PartsTopics.Remove(delTopic);
      }
      else
      {
        foreach (var t in topic.PartsTopics)
        {
          DeleteTopicFromMeta(delTopic, t);
        }
      }
    }
  }
}
