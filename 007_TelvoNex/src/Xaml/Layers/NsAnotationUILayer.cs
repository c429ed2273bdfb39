/*
 * Draws translucent highlight rectangles over the editor's visible content: keyword and comment
 * annotation ranges in text, and images whose Tag fails ImgHelper's size check against the
 * document media path. Each viewport update stores the update context and editor, then runs three
 * passes in order: inline images, floating images, then text spans. Each pass walks the visible
 * layout boxes and opens a new Path whenever the highlight color differs from the last one used.
 * It merges neighbouring boxes into one rectangle while they share a line segment and direction,
 * and otherwise flushes the rectangle into the Path's GeometryGroup. When the caret moves, the
 * layout is refreshed and the update is repeated with the last stored context.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Galvetix.Telerik.Extensions.Annotations;

using Telerik.Windows.Documents.Layout;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.UI;
using Telerik.Windows.Documents.UI.Layers;


namespace TelvoNex.Xaml.Layers
{
    /// <summary>
    /// The highlight choices are readonly and fixed at construction, so changing what is shown
    /// means building a new layer.
    /// </summary>
    public class NsAnotationUILayer : DecorationUILayerBase
    {
        /// <summary>
        /// Set from the presenter's owner on every viewport update and null until the first one;
        /// the caret handler treats null as nothing to redraw yet.
        /// </summary>
        IDocumentEditorPresenterContainer _editor;
        /// <summary>
        /// When a flag is off, its annotation or bad-image color is never chosen by the passes
        /// below.
        /// </summary>
        private readonly bool _showComments;
        private readonly bool _showKeywords;
        private readonly bool _showBadImages;
        private readonly string _documentMediaPath;

        /// <summary>
        /// Returns the same name whichever of the three highlight kinds are switched on.
        /// </summary>
        public override string Name
        {
            get { return "KeywordAnotationLayer"; }
        }

        /// <summary>
        /// Holds the context of the most recent update so the caret handler can repeat that update;
        /// it is set in the same method as _editor, just before it.
        /// </summary>
        public UILayerUpdateContext LastUpdateContext { get; private set; }

        /// <summary>
        /// Colors are ARGB. An alpha of 60 of 255 lets about 76% of the text beneath show through
        /// the keyword blue, 150 gives a half-strength orange for comments, and 250 makes bad
        /// images almost solid red.
        /// </summary>
        Color _keywordsColor => Color.FromArgb(60, 60, 60, 230);
        Color _commentsColor => Color.FromArgb(150, 255, 153, 51);
        Color _badImagesColor => Color.FromArgb(250, 255, 0, 0);

        /// <summary>
        /// Leaves every flag false and the media path null, so no image gets a color and text spans
        /// only show their own highlight color.
        /// </summary>
        public NsAnotationUILayer()
        {
        }


        /// <summary>
        /// Note the parameter order: bad images comes before comments and keywords, and
        /// CustomLayersBuilder passes its flags in that same order.
        /// </summary>
        public NsAnotationUILayer(string documentMediaPath, bool showBadImages, bool showComments, bool showKeywords)
        {
            _documentMediaPath = documentMediaPath;
            _showComments = showComments;
            _showKeywords = showKeywords;
            _showBadImages = showBadImages;
        }

        /// <summary>
        /// Builds a filled Path with no geometry yet; callers attach a GeometryGroup that keeps
        /// receiving rectangles after the Path is added. Hit testing is off, so mouse input reaches
        /// the editor content beneath the overlay.
        /// </summary>
        private Path CreateNewPath(Color highlightColor)
        {
            SolidColorBrush solidColorBrush = new SolidColorBrush(highlightColor);
            Path highlightPath = new Path();
            highlightPath.Fill = solidColorBrush;
            highlightPath.IsHitTestVisible = false;
            return highlightPath;
        }

        /// <summary>
        /// Keyword membership wins over comment membership. A span in neither range, or whose flag
        /// is off, falls back to its own highlight color, and callers draw nothing for that span
        /// when the color is Transparent.
        /// </summary>
        private Color GetHighlightColor(SpanLayoutBox spanBox)
        {
            if(_showKeywords && IsInAnnotation<KeywordAnnotationRangeStart>(spanBox.AssociatedSpan)) return _keywordsColor;
            if(_showComments && IsInAnnotation<CommentAnnotationRangeStart>(spanBox.AssociatedSpan)) return _commentsColor;
            return spanBox.AssociatedSpan.HighlightColor;
        }

        /// <summary>
        /// The passes run in this order, so image highlights are added before text highlights; each
        /// pass keeps its own Path and rectangle state.
        /// </summary>
        public override void UpdateUIViewPortOverride(UILayerUpdateContext context)
        {
            LastUpdateContext = context;
            _editor = context.Presenter.Owner;
            ValidateImageInlines();
            ValidateFloatingImageInlines();
            MarkAnnotations();
        }

        /// <summary>
        /// Highlights inline images that fail the size check. Images that pass are skipped
        /// entirely, so they neither flush nor extend the open rectangle. Two failing images on one
        /// line segment with the same direction therefore merge into one rectangle even when a
        /// passing image sits between them.
        /// </summary>
        private void ValidateImageInlines()
        {
            GeometryGroup geometryGroup = null;
            PathGeometry pathGeometry = null;
            // RectangleF.Empty marks that no rectangle is open; every flush resets it to Empty.
            RectangleF currentRectangle = RectangleF.Empty;
            ParagraphLineSegmentInfo segmentInfo = null;
            // Direction of the previous failing image, seeded from the first one so that the first
            // comparison matches.
            bool? isCurrentImageRtl = null;
            // Right edge of the first box in an open right-to-left rectangle; later boxes grow the
            // rectangle leftwards while this edge stays put.
            float width = 0.0f;
            // Color of the Path currently receiving rectangles, null until the first Path opens;
            // transparent boxes never change it.
            Color? nullable1 = null;

            foreach (ImageLayoutBox visibleLayoutBox in LastUpdateContext.GetVisibleLayoutBoxes<ImageLayoutBox>())
            {
                // Only the check's result for this media path and the image's Tag matters here.
                if (!ImgHelper.ValidateImageSizeByXamlTag(_documentMediaPath, visibleLayoutBox.AssociatedInlineImage.Tag))
                {
                    bool flag = false;
                    if (!isCurrentImageRtl.HasValue)
                        isCurrentImageRtl = new bool?(visibleLayoutBox.IsRtl);
                    // With bad-image display off every failing image gets Transparent, so nothing
                    // is drawn, although each visible image is still validated.
                    Color highlightColor = _showBadImages ? _badImagesColor : Colors.Transparent;
                    if (highlightColor != Colors.Transparent)
                    {
                        Color? nullable2 = nullable1;
                        Color color = highlightColor;
                        // Same as nullable1 != color for a Color?: it is true when no Path is open
                        // yet or the color changed. In that case any open rectangle is flushed
                        // into the old group before a fresh Path, group and geometry replace it.
                        // In this pass the color never varies, so this only fires for the first
                        // drawn image.
                        if ((nullable2.GetValueOrDefault() != color ? 1 : (!nullable2.HasValue ? 1 : 0)) != 0)
                        {
                            if (currentRectangle != RectangleF.Empty)
                                AddNextBlock(geometryGroup, ref pathGeometry, ref currentRectangle, true);
                            geometryGroup = new GeometryGroup();
                            pathGeometry = new PathGeometry();
                            currentRectangle = RectangleF.Empty;
                            Path element = CreateNewPath(highlightColor);
                            element.Data = geometryGroup;
                            // The Path joins the layer now while its group is still empty;
                            // rectangles flushed later land in this same group.
                            AddDecorationElement(element);
                            flag = true;
                            nullable1 = new Color?(highlightColor);
                        }
                    }
                    // Segments are compared by reference. Moving to a different line segment
                    // closes the open rectangle, so one rectangle never spans two segments.
                    if (!object.ReferenceEquals(visibleLayoutBox.LineSegmentInfo, segmentInfo))
                    {
                        if (currentRectangle != RectangleF.Empty)
                            AddNextBlock(geometryGroup, ref pathGeometry, ref currentRectangle, true);
                        segmentInfo = visibleLayoutBox.LineSegmentInfo;
                    }
                    if (highlightColor != Colors.Transparent)
                    {
                        bool isRtl = visibleLayoutBox.IsRtl;
                        bool? nullable2 = isCurrentImageRtl;
                        // True when this box keeps the previous box's direction (isCurrentImageRtl
                        // has a value by now) or a Path was just opened. The box then starts or
                        // extends the open rectangle; otherwise the rectangle is flushed and
                        // restarted.
                        if ((isRtl != nullable2.GetValueOrDefault() ? 0 : (nullable2.HasValue ? 1 : 0)) != 0 || flag)
                        {
                            // Pads the box by 20 units on every side before merging.
                            var boundingRectangle = IncreaseRectangleSize(visibleLayoutBox.ControlBoundingRectangle);
                            if (currentRectangle == RectangleF.Empty)
                            {
                                if (visibleLayoutBox.IsRtl)
                                    width = boundingRectangle.Right;
                                currentRectangle = boundingRectangle;
                                // Raises the top by the gap between the line's baseline offset and
                                // the box's own. For example, a line baseline of 30 and a box
                                // baseline of 12 on a padded Top of 100 give Y = 100 - 18 = 82.
                                currentRectangle.Y = boundingRectangle.Top - (visibleLayoutBox.LineInfo.BaselineOffset - visibleLayoutBox.BaselineOffset);
                            }
                            else if (!visibleLayoutBox.IsRtl)
                            {
                                // Left-to-right growth keeps X and stretches to the new box's
                                // right edge. An open X of 50 with a new box at X 100, width 30,
                                // gives Width 130 - 50 = 80.
                                currentRectangle.Width = boundingRectangle.X + boundingRectangle.Width - currentRectangle.X;
                            }
                            else
                            {
                                // Right-to-left growth moves X to the new box and measures back to
                                // the stored right edge. A stored width of 200 and a new box at X
                                // 150 give X 150 and Width 50.
                                currentRectangle.X = boundingRectangle.X;
                                currentRectangle.Width = width - boundingRectangle.X;
                            }
                        }
                        else
                        {
                            // The direction flipped on the same segment, so the open rectangle is
                            // flushed and a fresh one starts from this box alone.
                            if (currentRectangle != RectangleF.Empty)
                                AddNextBlock(geometryGroup, ref pathGeometry, ref currentRectangle, true);
                            var boundingRectangle = IncreaseRectangleSize(visibleLayoutBox.ControlBoundingRectangle);
                            if (visibleLayoutBox.IsRtl)
                                width = boundingRectangle.Right;
                            currentRectangle = boundingRectangle;
                            currentRectangle.Y = boundingRectangle.Top - (visibleLayoutBox.LineInfo.BaselineOffset - visibleLayoutBox.BaselineOffset);
                        }
                    }
                    else if (currentRectangle != RectangleF.Empty)
                        AddNextBlock(geometryGroup, ref pathGeometry, ref currentRectangle, true);
                    // Recorded after each failing image, so the next one is compared with its
                    // immediate predecessor.
                    isCurrentImageRtl = new bool?(visibleLayoutBox.IsRtl);
                }
            }
            if (!(currentRectangle != RectangleF.Empty))
                return;
            // Flushes the last open rectangle with the same enlargement as the flushes inside the
            // loop.
            AddNextBlock(geometryGroup, ref pathGeometry, ref currentRectangle, true);
        }

        /// <summary>
        /// Uses the same grouping as ValidateImageInlines, applied to visible floating blocks
        /// holding an image inline that fails the size check. A rectangle opened while the
        /// direction matches keeps its padded Top without the baseline shift. One restarted after a
        /// direction change gets the shift.
        /// </summary>
        private void ValidateFloatingImageInlines()
        {
            GeometryGroup geometryGroup = null;
            PathGeometry pathGeometry = null;
            RectangleF currentRectangle = RectangleF.Empty;
            ParagraphLineSegmentInfo segmentInfo = null;
            bool? isCurrentImageRtl = null;
            float width = 0.0f;
            Color? nullable1 = null;

            foreach (FloatingBlockLayoutBox visibleFloatingBlock in LastUpdateContext.GetVisibleFloatingBlocks())
            {
                // Blocks that are not FloatingImageBlock, or whose ImageInline is null, are
                // dropped before the check, so the check only sees blocks that have an image
                // inline.
                if ((visibleFloatingBlock.AssociatedFloatingBlock is FloatingImageBlock) && ((visibleFloatingBlock.AssociatedFloatingBlock as FloatingImageBlock)?.ImageInline != null) && !ImgHelper.ValidateImageSizeByXamlTag(_documentMediaPath, ((FloatingImageBlock)visibleFloatingBlock.AssociatedFloatingBlock).ImageInline.Tag))
                {
                    FloatingBlockLayoutBox blockLayoutBox = visibleFloatingBlock;
                    bool flag = false;
                    if (!isCurrentImageRtl.HasValue)
                        isCurrentImageRtl = new bool?(blockLayoutBox.IsRtl);
                    Color highlightColor = _showBadImages ? _badImagesColor : Colors.Transparent;
                    if (highlightColor != Colors.Transparent)
                    {
                        Color? nullable2 = nullable1;
                        Color color = highlightColor;
                        if ((nullable2.GetValueOrDefault() != color ? 1 : (!nullable2.HasValue ? 1 : 0)) != 0)
                        {
                            if (currentRectangle != RectangleF.Empty)
                                AddNextBlock(geometryGroup, ref pathGeometry, ref currentRectangle, true);
                            geometryGroup = new GeometryGroup();
                            pathGeometry = new PathGeometry();
                            currentRectangle = RectangleF.Empty;
                            Path element = CreateNewPath(highlightColor);
                            element.Data = geometryGroup;
                            AddDecorationElement(element);
                            flag = true;
                            nullable1 = new Color?(highlightColor);
                        }
                    }
                    if (!object.ReferenceEquals(blockLayoutBox.LineSegmentInfo, segmentInfo))
                    {
                        if (currentRectangle != RectangleF.Empty)
                            AddNextBlock(geometryGroup, ref pathGeometry, ref currentRectangle, true);
                        segmentInfo = blockLayoutBox.LineSegmentInfo;
                    }
                    if (highlightColor != Colors.Transparent)
                    {
                        bool isRtl = blockLayoutBox.IsRtl;
                        bool? nullable2 = isCurrentImageRtl;
                        if ((isRtl != nullable2.GetValueOrDefault() ? 0 : (nullable2.HasValue ? 1 : 0)) != 0 || flag)
                        {
                            var boundingRectangle = IncreaseRectangleSize(blockLayoutBox.ControlBoundingRectangle);
                            if (currentRectangle == RectangleF.Empty)
                            {
                                if (blockLayoutBox.IsRtl)
                                    width = boundingRectangle.Right;
                                currentRectangle = boundingRectangle;
                            }
                            else if (!blockLayoutBox.IsRtl)
                            {
                                currentRectangle.Width = boundingRectangle.X + boundingRectangle.Width - currentRectangle.X;
                            }
                            else
                            {
                                currentRectangle.X = boundingRectangle.X;
                                currentRectangle.Width = width - boundingRectangle.X;
                            }
                        }
                        else
                        {
                            if (currentRectangle != RectangleF.Empty)
                                AddNextBlock(geometryGroup, ref pathGeometry, ref currentRectangle, true);
                            var boundingRectangle = IncreaseRectangleSize(blockLayoutBox.ControlBoundingRectangle);
                            if (blockLayoutBox.IsRtl)
                                width = boundingRectangle.Right;
                            currentRectangle = boundingRectangle;
                            currentRectangle.Y = boundingRectangle.Top - (blockLayoutBox.LineInfo.BaselineOffset - blockLayoutBox.BaselineOffset);
                        }
                    }
                    else if (currentRectangle != RectangleF.Empty)
                        AddNextBlock(geometryGroup, ref pathGeometry, ref currentRectangle, true);
                    isCurrentImageRtl = new bool?(blockLayoutBox.IsRtl);
                }
            }
            if (!(currentRectangle != RectangleF.Empty))
                return;
            AddNextBlock(geometryGroup, ref pathGeometry, ref currentRectangle, true);
        }

        /// <summary>
        /// Highlights text spans. Unlike the image passes, every visible span is processed,
        /// rectangles are not padded, and each opened rectangle takes the full line height.
        /// </summary>
        private void MarkAnnotations()
        {
            GeometryGroup geometryGroup = null;
            PathGeometry pathGeometry = null;
            RectangleF currentRectangle = RectangleF.Empty;
            ParagraphLineSegmentInfo segmentInfo = null;
            bool? isCurrentBlockRtl = null;
            float width = 0.0f;
            Color? nullable1 = null;

            foreach (SpanLayoutBox visibleTextLayoutBox in LastUpdateContext.GetVisibleTextLayoutBoxes())
            {
                bool flag = false;
                if (!isCurrentBlockRtl.HasValue)
                    isCurrentBlockRtl = new bool?(visibleTextLayoutBox.IsRtl);
                // Transparent means the span is in no enabled annotation range and has no
                // highlight color of its own; such a span flushes the open rectangle instead of
                // extending it.
                Color highlightColor = GetHighlightColor(visibleTextLayoutBox);
                if (highlightColor != Colors.Transparent)
                {
                    Color? nullable2 = nullable1;
                    Color color = highlightColor;
                    // Colors vary per span here. Going from a keyword span to a comment span
                    // flushes and opens a second Path, and returning to the keyword color later
                    // opens a third.
                    if ((nullable2.GetValueOrDefault() != color ? 1 : (!nullable2.HasValue ? 1 : 0)) != 0)
                    {
                        if (currentRectangle != RectangleF.Empty)
                            AddNextBlock(geometryGroup, ref pathGeometry, ref currentRectangle);
                        geometryGroup = new GeometryGroup();
                        pathGeometry = new PathGeometry();
                        currentRectangle = RectangleF.Empty;
                        Path element = CreateNewPath(highlightColor);
                        element.Data = geometryGroup;
                        AddDecorationElement(element);
                        flag = true;
                        nullable1 = new Color?(highlightColor);
                    }
                }
                if (!object.ReferenceEquals(visibleTextLayoutBox.LineSegmentInfo, segmentInfo))
                {
                    if (currentRectangle != RectangleF.Empty)
                        AddNextBlock(geometryGroup, ref pathGeometry, ref currentRectangle);
                    segmentInfo = visibleTextLayoutBox.LineSegmentInfo;
                }
                if (highlightColor != Colors.Transparent)
                {
                    bool isRtl = visibleTextLayoutBox.IsRtl;
                    bool? nullable2 = isCurrentBlockRtl;
                    if ((isRtl != nullable2.GetValueOrDefault() ? 0 : (nullable2.HasValue ? 1 : 0)) != 0 || flag)
                    {
                        var boundingRectangle = visibleTextLayoutBox.ControlBoundingRectangle;
                        if (currentRectangle == RectangleF.Empty)
                        {
                            if (visibleTextLayoutBox.IsRtl)
                                width = boundingRectangle.Right;
                            currentRectangle = visibleTextLayoutBox.ControlBoundingRectangle;
                            currentRectangle.Y = boundingRectangle.Top - (visibleTextLayoutBox.LineInfo.BaselineOffset - visibleTextLayoutBox.BaselineOffset);
                            // Using the line height rather than the span height gives spans of
                            // different font sizes on one line one even band.
                            currentRectangle.Height = visibleTextLayoutBox.LineInfo.Height;
                        }
                        else if (!visibleTextLayoutBox.IsRtl)
                        {
                            currentRectangle.Width = boundingRectangle.X + boundingRectangle.Width - currentRectangle.X;
                        }
                        else
                        {
                            currentRectangle.X = boundingRectangle.X;
                            currentRectangle.Width = width - boundingRectangle.X;
                        }
                    }
                    else
                    {
                        if (currentRectangle != RectangleF.Empty)
                            AddNextBlock(geometryGroup, ref pathGeometry, ref currentRectangle);
                        currentRectangle = RectangleF.Empty;
                        var boundingRectangle = visibleTextLayoutBox.ControlBoundingRectangle;
                        if (visibleTextLayoutBox.IsRtl)
                            width = boundingRectangle.Right;
                        currentRectangle = visibleTextLayoutBox.ControlBoundingRectangle;
                        currentRectangle.Y = boundingRectangle.Top - (visibleTextLayoutBox.LineInfo.BaselineOffset - visibleTextLayoutBox.BaselineOffset);
                        currentRectangle.Height = visibleTextLayoutBox.LineInfo.Height;
                    }
                }
                else if (currentRectangle != RectangleF.Empty)
                    AddNextBlock(geometryGroup, ref pathGeometry, ref currentRectangle);
                isCurrentBlockRtl = new bool?(visibleTextLayoutBox.IsRtl);
            }
            if (!(currentRectangle != RectangleF.Empty))
                return;
            // Flushes the last open rectangle, unpadded like the other flushes in this pass.
            AddNextBlock(geometryGroup, ref pathGeometry, ref currentRectangle);
        }

        /// <summary>
        /// Pads by 20 units on every side: X 100, Y 50, W 30, H 30 becomes 80, 30, 70, 70.
        /// </summary>
        private RectangleF IncreaseRectangleSize(RectangleF rectangle)
        {
            rectangle.X = rectangle.X - 20;
            rectangle.Y = rectangle.Y - 20;
            rectangle.Height = rectangle.Height + 40;
            rectangle.Width = rectangle.Width + 40;
            return rectangle;
        }

        /// <summary>
        /// Turns the open rectangle into one closed figure in its own PathGeometry inside the
        /// group. It then resets both ref arguments so the caller continues with a fresh geometry
        /// and no open rectangle.
        /// </summary>
        static void AddNextBlock(
            GeometryGroup geometryGroup,
            ref PathGeometry pathGeometry,
            ref RectangleF currentRectangle, bool increaseSize = false)
        {
            var pathFigure = CreateRectangleFigure(currentRectangle, increaseSize);
            pathGeometry.Figures.Add(pathFigure);
            geometryGroup.Children.Add(pathGeometry);
            // Without a new geometry, the next flush would add figures to the geometry already
            // held by the group.
            pathGeometry = new PathGeometry();
            currentRectangle = RectangleF.Empty;
        }

        /// <summary>
        /// Traces the rectangle's corners as a closed, filled figure. With increaseSize the left
        /// and right edges move out by 20 and the top and bottom both move down by 20. Left 80, Top
        /// 30, Right 150, Bottom 100 becomes 60, 50, 170, 120: 40 wider, the same height, and 20
        /// lower.
        /// </summary>
        static PathFigure CreateRectangleFigure(RectangleF currentRectangle, bool increaseSize = false)
        {
            return new PathFigure()
            {
                IsClosed = true,
                IsFilled = true,
                StartPoint = new System.Windows.Point(!increaseSize ? currentRectangle.Left : currentRectangle.Left - 20, !increaseSize ? currentRectangle.Top   : currentRectangle.Top + 20),
                Segments = 
                {
                    new PolyLineSegment()
                    {
                        Points = 
                        {
                            new System.Windows.Point(!increaseSize ? currentRectangle.Left : currentRectangle.Left - 20, !increaseSize ? currentRectangle.Bottom : currentRectangle.Bottom + 20),
                            new System.Windows.Point(!increaseSize ? currentRectangle.Right : currentRectangle.Right + 20, !increaseSize ? currentRectangle.Bottom : currentRectangle.Bottom + 20),
                            new System.Windows.Point(!increaseSize ? currentRectangle.Right : currentRectangle.Right + 20, !increaseSize ? currentRectangle.Top : currentRectangle.Top + 20 )
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Asks the document whether the inline lies in a range whose start is of type T.
        /// </summary>
        internal bool IsInAnnotation<T>(Inline inline) where T : AnnotationRangeStart
        {
            return Document.IsInAnnotationRange<T>(inline, true);
        }

        /// <summary>
        /// Subscribes to caret moves on the newly attached document so the highlights are redrawn
        /// as the caret moves.
        /// </summary>
        protected override void OnDocumentChanged()
        {
            base.OnDocumentChanged();
            if (Document != null)
            {
                this.Document.CaretPosition.PositionChanged += new System.EventHandler(CaretPosition_PositionChanged);
            }
        }

        /// <summary>
        /// Runs while the old document is still attached and unsubscribes from it. A new delegate
        /// for the same method and target compares equal, so the earlier subscription is removed.
        /// </summary>
        protected override void OnDocumentChanging()
        {
            base.OnDocumentChanging();
            if (Document != null)
            {
                this.Document.CaretPosition.PositionChanged -= new System.EventHandler(CaretPosition_PositionChanged);
            }
        }

        /// <summary>
        /// Refreshes the editor layout and then repeats the last viewport update, so the highlights
        /// are drawn again after each caret move.
        /// </summary>
        void CaretPosition_PositionChanged(object sender, System.EventArgs e)
        {
            // No update has run yet, so there is neither an editor nor a context to repeat.
            if (this._editor == null)
                return;
            this._editor.UpdateEditorLayout();
            this.UpdateViewPort(LastUpdateContext);
        }
    }
}
