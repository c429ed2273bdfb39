using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Documents.Model;
using Galvetix.Telerik.Extensions.Annotations;

namespace Galvetix.Telerik.Extensions.Extensions
{
    public static class RadDocumentExtensions
    {
        /// <summary>
        /// With an empty selection, both positions are copies of the caret. Otherwise the last
        /// selected range is used, widened to the enclosing T annotation if one is found. Widening
        /// changes the document selection.
        /// </summary>
        public static void GetAnnotationStartEndPosition<T>(this RadDocument doc, out DocumentPosition startPosition, out DocumentPosition endPosition) where T : AnnotationRangeStart
        {
            if (doc.Selection.IsEmpty)
            {
                startPosition = new DocumentPosition(doc.CaretPosition, true);
                endPosition = new DocumentPosition(doc.CaretPosition, true);
                return;
            }

            var selectedRange = doc.Selection.Ranges.Last;
            var selectedAnnotation = doc.GetParentOfType<T>();
            if (selectedAnnotation != null)
            {
                doc.Selection.SelectAnnotationRange(selectedAnnotation);
                selectedRange = doc.Selection.Ranges.Last;
            }

            startPosition = new DocumentPosition(selectedRange.StartPosition, true);
            endPosition = new DocumentPosition(selectedRange.EndPosition, true);
        }


        /// <summary>
        /// The innermost T annotation that encloses the start of the last selected range (or the caret when nothing
        /// is selected), or null when there is none.
        /// </summary>
        public static T GetParentOfType<T>(this RadDocument doc) where T : AnnotationRangeStart
        {
            var position = doc.Selection.Ranges.Any() ? doc.Selection.Ranges.Last.StartPosition : doc.CaretPosition;
            return doc.GetContainingAnnotationRanges<T>(position.GetCurrentInline(), false).FirstOrDefault();
        }

        /// <summary>
        /// Every descendant of the element that is a T, at any depth, in document order.
        /// </summary>
        public static IEnumerable<T> AllChildrenOfType<T>(this DocumentElement element) where T : DocumentElement
        {
            return element.EnumerateChildrenOfType<T>();
        }

        /// <summary>
        /// Extends the selection (or the caret position) so that it starts at the start of a word
        /// and ends at the end of a word.
        /// </summary>
        public static void FixSelectionToWholeWords(this RadDocument doc)
        {
            DocumentPosition selectionStart, selectionEnd;

            // If no range exists, the caret is used as a zero-length selection.
            if (doc.Selection.Ranges.Any())
            {
                selectionStart = doc.Selection.Ranges.First.StartPosition;
                selectionEnd = doc.Selection.Ranges.Last.EndPosition;
            }
            else
            {
                selectionEnd = new DocumentPosition(doc.CaretPosition);
                selectionStart = new DocumentPosition(selectionEnd);
            }

            selectionStart.MoveToCurrentWordStart();
            var selectionSecond = new DocumentPosition(selectionEnd);
            // Moves back to the previous word and then to its end. If that end is not past
            // selectionEnd, the selection ends inside or before a word, so it is stretched to the
            // current word's end. If it is past, selectionEnd already sits on a word boundary.
            selectionSecond.MoveToPreviousWordStart();
            selectionSecond.MoveToCurrentWordEnd();
            if (1 > selectionSecond.CompareTo(selectionEnd))
            {
                selectionEnd.MoveToCurrentWordEnd();
            }


            // This replaces the selection with a single range from the widened start to the
            // widened end.
            doc.Selection.SetSelectionStart(selectionStart);
            doc.Selection.AddSelectionEnd(selectionEnd);
        }

        public static T GetAnnotationByName<T>(this RadDocument doc, string tag) where T : AnnotationRangeStart
        {
            // Layout must be current before enumerating. Returns the first match by Tag, or null
            // when no annotation matches.
            doc.EnsureDocumentMeasuredAndArranged();
            T found = null;

            foreach (var ann in doc.EnumerateChildrenOfType<T>())
            {
                if (ann.Tag == tag)
                {
                    found = ann;
                    break;
                }
            }

            return found;
        }

        public static void GoToAnnotation<T>(this RadDocument doc, string name) where T : AnnotationRangeStart
        {
            var annotation = doc.GetAnnotationByName<T>(name);
            if (annotation == null) return;
            doc.GoToAnnotation(annotation);
        }

        /// <summary>
        /// Exceptions are swallowed, so a failed move leaves the caret wherever it stopped.
        /// </summary>
        public static void GoToAnnotation<T>(this RadDocument doc, T annotationStart) where T : AnnotationRangeStart
        {
            //Moving to End - which is required in order to doDirection to not fail after this
            try
            {
                if (annotationStart == null) return;
                // The caret first moves to the end marker, then to the start. The existing note
                // says later navigation fails without this.
                doc.CaretPosition.MoveToStartOfDocumentElement(annotationStart.End);

                //This line actually moves to correct position
                doc.CaretPosition.MoveToStartOfDocumentElement(annotationStart);
                // This steps past the start marker into the annotated content.
                doc.CaretPosition.MoveToNext();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Checks whether a selection contains ONLY a specific element type. 
        /// e.g: selection contains text, paragraphs that contain "sample" text, bookmarks etc. 
        /// This function checks whether these elements are only of a specific type.
        /// </summary>
        public static bool DoesSelectionContainsOnly<T>(this RadDocument doc) where T : DocumentElement
        {
            // The check runs on a copy of the selection, so the live document is not touched.
            var newDoc = new DocumentFragment(doc.Selection).ToDocument();
            return newDoc.DoesDocumentContainsOnly<T>();
        }

        public static bool DoesDocumentContainsOnly<T>(this RadDocument doc) where T : DocumentElement
        {
            // Only paragraphs are inspected, so other blocks such as tables are ignored. An empty
            // selection counts as true, because All over nothing is true.
            return doc.Sections.SelectMany(section => section.Blocks).OfType<Paragraph>().All(block => block.Children.All(ElementContainsOnly<T>));
        }

        public static bool DoesSelectionContains<T>(this RadDocument doc) where T : DocumentElement
        {
            var newDoc = new DocumentFragment(doc.Selection).ToDocument();
            return newDoc.DoesDocumentContains<T>();
        }

        public static bool DoesDocumentContains<T>(this RadDocument doc) where T : DocumentElement
        {
            return doc.Children.Any(ElementContains<T>);
        }

        public static bool ElementContains<T>(this DocumentElement element) where T : DocumentElement
        {
            if (element == null) return false;
            if (element is T) return true;
            if (element.Children.Any())
            {
                return element.Children.Any(ElementContains<T>);
            }
            return false;
        }

        /// <summary>
        /// Requires the element and all of its descendants to be T. A null element returns false.
        /// </summary>
        public static bool ElementContainsOnly<T>(this DocumentElement element) where T : DocumentElement
        {
            if (element == null) return false;

            if (element is T)
            {
                if (element.Children.All(ElementContainsOnly<T>))
                    return true;
            }
            return false;
        }
    }
}
