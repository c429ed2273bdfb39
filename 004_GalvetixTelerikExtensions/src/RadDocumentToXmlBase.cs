/*
 * Converts a Telerik RadDocument into an XmlDocument whose root holds one "part" element per
 * topic; each part carries its body as an HTML string in a CDATA section inside an "html" element,
 * followed by an "ns_attributes" element that lists the part's media and keywords. ParseToXml
 * walks the sections and their blocks. Paragraphs go through list numbering and then an inline
 * type switch, while tables are built as an element tree and appended to the current HTML buffer
 * as text. A span tagged "topic_…" closes the current part and opens the next one. The handlers
 * share the running CDATA buffer, the open-tag tracking list, the current part's media and keyword
 * collections, and the IsNewPatargraph flag. The topic tree and the media lookup come from two
 * virtual methods that throw in this class, so a derived class supplies them.
 */
namespace Galvetix.Telerik.Extensions
{
	#region using ...

	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Globalization;
	using System.Linq;
	using System.Net;
	using System.Windows;
	using System.Xml;

	using global::Telerik.Windows.Documents.FormatProviders.Txt;
	using global::Telerik.Windows.Documents.Layout;
	using global::Telerik.Windows.Documents.Lists;
	using global::Telerik.Windows.Documents.Model;
	using global::Telerik.Windows.Documents.Model.Notes;

	using Galvetix.Base.Utils;
	using Galvetix.Telerik.Extensions.DataObjects;
	using Galvetix.Telerik.Extensions.Extensions;

	using Annotations;

	using BaselineAlignment = global::Telerik.Windows.Documents.Model.BaselineAlignment;

	#endregion

	/// <summary>
	/// Keeps all conversion state in fields, so a single instance runs one conversion at a time.
	/// ToXml() without an argument reads _radDocument and _radDocumentEditor as they stand, so both
	/// must be set before it is called.
	/// </summary>
	public class RadDocumentToXmlBase
	{
		#region Members ...

		/// <summary>
		/// Recreated by every ParseToXml call; all elements, attributes and CDATA nodes are created
		/// from it.
		/// </summary>
		protected XmlDocument _xmlDocument;
		protected RadDocument _radDocument;
		/// <summary>
		/// Besides clearing tracked changes, its document selection is used by HandleKeywordStart
		/// to read a keyword's covered text.
		/// </summary>
		protected RadDocumentEditor _radDocumentEditor;

		/// <summary>
		/// Topic hierarchy from BuildTopicTree; it is searched by GUID to fill each part's name,
		/// parent, number and depth.
		/// </summary>
		protected List<RadDocumentPartTopicDto> _topocTree;
		/// <summary>
		/// Inline tags that have been opened but not yet closed. An end handler closes the most
		/// recently added entry of its own tag type, so ends of one kind never close tags of
		/// another kind.
		/// </summary>
		protected List<RadDocumentOpenTagsTrackingItemDto> _ottiList;

		#endregion

		#region Public methos ...

		/// <summary>
		/// Uses the document and editor already held in the fields and clears tracked changes
		/// before the conversion runs.
		/// </summary>
		public XmlDocument ToXml()
		{
			_radDocumentEditor.ClearTrackChanges();
			var result = ParseToXml();
			return result;
		}

		/// <summary>
		/// Replaces both the document and its editor, then converts. Later keyword handling selects
		/// ranges through this new editor.
		/// </summary>
		public XmlDocument ToXml(RadDocument radDoc)
		{
			_radDocument = radDoc;
			_radDocumentEditor = new RadDocumentEditor(_radDocument);
			_radDocumentEditor.ClearTrackChanges();
			var result = ParseToXml();
			return result;
		}

		/// <summary>
		/// ParseToXml never adds a declaration node, so prefixing one here does not produce a
		/// second declaration. The prefix has no encoding attribute.
		/// </summary>
		public string ToXmlString(XmlDocument xDoc)
		{
			return "<?xml version=\"1.0\"?>" + xDoc.OuterXml;
		}

		#endregion

		#region Via Svyazi

		/// <summary>
		/// Must return the topic tree whose GUIDs match the text after "topic_" in span tags. It is
		/// called at the start of each conversion, so this base version makes every conversion
		/// throw.
		/// </summary>
		protected virtual List<RadDocumentPartTopicDto> BuildTopicTree()
		{
			throw new NotImplementedException("BuildTopicTree not implemented");
		}

		/// <summary>
		/// Returning null makes GetMediaHtmlText skip the image entirely: no holder span and no
		/// media entry in ns_attributes.
		/// </summary>
		protected virtual RadDocumentMediaItemDto GetMediaEntity(ImageInline image)
		{
			throw new NotImplementedException("GetMediaEntity not implemented");
		}

		#endregion

		#region Current Part Data ...

		/// <summary>
		/// Set to the id attribute of the part most recently built by AppendNewXmlTopic.
		/// </summary>
		private string CurrentPart { get; set; }

		/// <summary>
		/// Collects the media placed in the current part and is reset with every new part. The
		/// count of items gives the next media's 1-based Index.
		/// </summary>
		private List<RadDocumentMediaItemDto> CurrentPartMedias { get; set; }

		/// <summary>
		/// Maps keyword tag to covered text for the current part. Because it is keyed by tag, a
		/// repeated tag keeps a single entry.
		/// </summary>
		private Dictionary<string, string> CurrentPartKeywords { get; set; }

		/// <summary>
		/// When true, the next span or media first opens a new paragraph div.
		/// </summary>
		private bool IsNewPatargraph { get; set; }

		#endregion

		#region ParseSection

		/// <summary>
		/// Runs the conversion in order: topic tree, fresh state, every section, then flushes the
		/// last open part. part and cdata are carried by ref across sections, so a part can span
		/// several sections. Content met before the first topic span has no part to go into and is
		/// discarded by CreateNewTopic or left out here.
		/// </summary>
		protected XmlDocument ParseToXml()
		{
			_topocTree = BuildTopicTree();
			_ottiList = new List<RadDocumentOpenTagsTrackingItemDto>();
			CurrentPartMedias = new List<RadDocumentMediaItemDto>();
			CurrentPartKeywords = new Dictionary<string, string>();
			_xmlDocument = new XmlDocument();

			XmlElement root = _xmlDocument.CreateElement("root");
			IsNewPatargraph = true;

			// List id mapped to (level mapped to current item number). It is shared by all
			// sections and table cells, so numbering of one list continues wherever its paragraphs
			// appear.
			var lists = new Dictionary<int, Dictionary<int, int>>();
			XmlElement part = null;
			XmlCDataSection cdata = null;

			foreach (var section in _radDocument.Sections)
			{
				HandleSection(section, _xmlDocument, root, ref cdata, ref part, ref lists);
			}

			// append last cdata, if any

			if (part != null)
			{
				// A part with no body text gets neither an html element nor ns_attributes, so its
				// media and keywords are not written.
				if (cdata != null)
				{
					var html = _xmlDocument.CreateElement("html");
					html.AppendChild(cdata);

					part.AppendChild(html);

					part = AppendNsAtributes(_xmlDocument, part);
				}

				root.AppendChild(part);
			}

			// The root is attached only after every part has been added to it.
			_xmlDocument.AppendChild(root);

			return _xmlDocument;
		}

		/// <summary>
		/// Only paragraphs and tables are converted; other block types are skipped. The neighbours
		/// used for list continuity come from the same section, so a list is treated as ending at a
		/// section boundary.
		/// </summary>
		private void HandleSection(Section section, XmlDocument xDoc, XmlElement root, ref XmlCDataSection cdata, ref XmlElement part, ref Dictionary<int, Dictionary<int, int>> lists)
		{
			var blocks = section.Blocks.AsQueryable().ToList();

			// Block blocks separate handled
			foreach (var block in blocks)
			{
				if (block is Paragraph)
				{
					// The copied list gives the position, and ElementAtOrDefault returns null for
					// index -1 or for an index past the end, so the first and last blocks get null
					// neighbours.
					var ind = blocks.IndexOf(block);
					var prev = section.Blocks.ElementAtOrDefault(ind - 1);
					var next = section.Blocks.ElementAtOrDefault(ind + 1);

					this.HandleParagraphSection(xDoc, root, block, prev, next, ref cdata, ref part, ref lists);
				}
				else if (block is Table)
				{
					HandleTableSection(xDoc, root, block, ref cdata, ref lists);
				}
			}
		}

		/// <summary>
		/// Produces a paragraph's HTML in three steps: list counter and list opening markup, the
		/// inlines, then closing markup. The previous and next list levels and ids, with -1 meaning
		/// "not a list paragraph", decide whether a list or item is opened or closed. Counter
		/// example for list 5 with levels 0,0,1,0 and starting index 1: {0:1}, then {0:2}, then
		/// {0:2,1:1}, then {0:3} with level 1 removed, so a returning deeper level starts counting
		/// again.
		/// </summary>
		private void HandleParagraphSection(XmlDocument xDoc, XmlElement root, Block block, Block prevBlock, Block nextBlock, ref XmlCDataSection cdata, ref XmlElement part, ref Dictionary<int, Dictionary<int, int>> lists, bool isTableParagraph = false)
		{
			if(!(block is Paragraph))
				throw new Exception("Block is not typeof Paragraph");

			int llvl = -1;
			ListStyle listStyle = null;
			int lId = -1;
			int nlId = -1;
			int plId = -1;
			int nLvl = -1;
			int pLvl = -1;
			var par = block as Paragraph;

			if (par.IsInList)
			{
				lId = par.ListId;
				var list = this._radDocument.ListManager.GetDocumentListById(lId);

				listStyle = list.Style;
				llvl = par.ListLevel;

				nLvl = nextBlock is Paragraph && ((Paragraph)nextBlock).IsInList
					? ((Paragraph)nextBlock).ListLevel
					: -1;

				pLvl = prevBlock is Paragraph && ((Paragraph)prevBlock).IsInList
					? ((Paragraph)prevBlock).ListLevel
					: -1;

				nlId = nextBlock is Paragraph && ((Paragraph)nextBlock).IsInList
					? ((Paragraph)nextBlock).ListId
					: -1;

				plId = prevBlock is Paragraph && ((Paragraph)prevBlock).IsInList
					? ((Paragraph)prevBlock).ListId
					: -1;

				if (lists.ContainsKey(lId))
				{
					if (lists[lId].ContainsKey(llvl))
					{
						// Advancing an item at this level removes all deeper levels, so their next
						// use starts again from the level's starting index.
						lists[lId][llvl] = lists[lId][llvl] + 1;
						var listClear = lists[lId].Where(p => p.Key > llvl).ToList();

						if (listClear.Any())
						{
							foreach (var i in listClear)
							{
								lists[lId].Remove(i.Key);
							}
						}
					}
					else
					{
						// Uses the level style's StartingIndex when the style defines levels,
						// otherwise 0.
						var startVal = listStyle.Levels.Any() ? listStyle.Levels[llvl].StartingIndex : 0;
						lists[lId].Add(llvl, startVal);
					}
				}
				else
				{
					var startVal = listStyle.Levels.Any() ? listStyle.Levels[llvl].StartingIndex : 0;
					lists.Add(lId, new Dictionary<int, int> { { llvl, startVal } });
				}

				// List markup is written only when the style has a level entry; otherwise the
				// paragraph's inlines are emitted without list tags.
				if (listStyle.Levels.Any() && listStyle.Levels[llvl] != null)
					cdata = AddListElementStart(xDoc, cdata, lists[lId], listStyle.Levels[llvl],
						par, isTableParagraph, llvl, pLvl, nLvl, lId, nlId, plId);
			}

			this.HandleParagraphInlines(xDoc, root, par, ref cdata, ref part, isTableParagraph);

			// With nothing in the buffer there is nothing to close, so the list and paragraph end
			// steps are skipped and IsNewPatargraph keeps its value.
			if (cdata == null || cdata.Value.IsNullOrEmpty()) return;

			if (par.IsInList)
			{
				cdata = AddListElementEnd(xDoc, cdata, lists[lId], listStyle.Levels[llvl],
					par, llvl, pLvl, nLvl, lId, nlId, plId);

				// True when the next paragraph is shallower or is not a list item. The extra div
				// end closes the wrapper div that CreateListSectionStart opened before the nested
				// list, and the "</li>" closes the parent item. For bullet levels 0,1,0, the
				// level-1 paragraph ends with "</div></li></ul></div></li>".
				if (llvl > nLvl || nlId == -1 || (nlId > -1 && nLvl < llvl))
				{
					cdata.Value += CreateParagraphEnd(xDoc, null);
					IsNewPatargraph = true;

					if (llvl >= nLvl && nLvl != -1)
						cdata.Value += string.Format("</li>");
				}

			}
			else
			{
				// A paragraph with no inlines writes no div end; the flag is still set so the next
				// content opens a fresh div.
				if (!par.Inlines.IsNullOrEmpty())
					cdata.Value += CreateParagraphEnd(xDoc, null);

				IsNewPatargraph = true;
			}
		}

		/// <summary>
		/// Filters inlines by their layout boxes before dispatch. Any inline that begins or ends
		/// with a carriage-return symbol is skipped, and so is any inline that both begins and ends
		/// with a tab symbol. Everything else goes to HandleParagraphInlineByType.
		/// </summary>
		private void HandleParagraphInlines(XmlDocument xDoc, XmlElement root, Paragraph paragraph, ref XmlCDataSection cdata, ref XmlElement part, bool isTableParagraph = false)
		{
			foreach (var inline in paragraph.Inlines)
			{
				if (inline.FirstLayoutBox.IsFormattingSymbol)
				{
					var box = (FormattingSymbolLayoutBox)inline.FirstLayoutBox;

					if (box.FormattingSymbol == FormattingSymbols.CarriageReturn)
					{
						continue;
					}
				}

				if (inline.LastLayoutBox.IsFormattingSymbol)
				{
					var box = (FormattingSymbolLayoutBox)inline.LastLayoutBox;

					if (box.FormattingSymbol == FormattingSymbols.CarriageReturn)
					{
						continue;
					}
				}

				if (inline.FirstLayoutBox.IsFormattingSymbol && inline.LastLayoutBox.IsFormattingSymbol)
				{
					var firstBox = (FormattingSymbolLayoutBox)inline.FirstLayoutBox;
					var lastBox = (FormattingSymbolLayoutBox)inline.LastLayoutBox;

					if (firstBox.FormattingSymbol == FormattingSymbols.Tab && lastBox.FormattingSymbol == FormattingSymbols.Tab)
					{
						continue;
					}
				}

				this.HandleParagraphInlineByType(xDoc, root, paragraph, inline, ref cdata, ref part, isTableParagraph);
			}
		}

		/// <summary>
		/// C# does not allow ref parameters inside lambdas, so cdata and part are copied into
		/// locals for the TypeSwitch cases and written back afterwards.
		/// </summary>
		private void HandleParagraphInlineByType(XmlDocument xDoc, XmlElement root, Paragraph paragraph, Inline inline,
			ref XmlCDataSection cdata, ref XmlElement part, bool isTableParagraph = false)
		{
			var cdTmp = cdata;
			var pTmp = part;
			TypeSwitch.Do(
				inline,
				new TypeSwitch.CaseInfo[]
				{
					TypeSwitch.Case<Span>(() => this.HandleSpan(xDoc, root, paragraph, inline, ref cdTmp, ref pTmp)),
					TypeSwitch.Case<HyperlinkRangeStart>(
						() => this.HandleHyperlinkStart(xDoc, root, paragraph, inline, ref cdTmp, ref pTmp)),
					TypeSwitch.Case<HyperlinkRangeEnd>(
						() => this.HandleHyperlinkEnd(xDoc, root, paragraph, inline, ref cdTmp, ref pTmp)),
					TypeSwitch.Case<BookmarkRangeStart>(
						() => this.HandleBookmarkStart(xDoc, root, paragraph, inline, ref cdTmp, ref pTmp)),
					TypeSwitch.Case<BookmarkRangeEnd>(() =>
						this.HandleBookmarkEnd(xDoc, root, paragraph, inline, ref cdTmp, ref pTmp)),
					TypeSwitch.Case<KeywordAnnotationRangeStart>(() =>
						this.HandleKeywordStart(xDoc, root, paragraph, inline, ref cdTmp, ref pTmp)),
					TypeSwitch.Case<KeywordAnnotationRangeEnd>(() =>
						this.HandleKeywordEnd(xDoc, root, paragraph, inline, ref cdTmp, ref pTmp)),
					TypeSwitch.Case<FootnoteRangeStart>(
						() => this.HandleFootnoteStart(xDoc, root, paragraph, inline, ref cdTmp, ref pTmp)),
					TypeSwitch.Case<FootnoteRangeEnd>(
						() => this.HandleFootnoteEnd(xDoc, root, paragraph, inline, ref cdTmp, ref pTmp)),
					TypeSwitch.Case<ImageInline>(() => this.AppendMediaHtmlHolder(xDoc, ref cdTmp, inline, isTableParagraph)),
					TypeSwitch.Case<FloatingImageBlock>(() =>
					{
						// A floating image is rendered through its inner ImageInline, just like an
						// inline image. Images in table cells get an explicit size because addSize
						// is isTableParagraph.
						var floatImg = inline as FloatingImageBlock;
						var image = floatImg.ImageInline;
						this.AppendMediaHtmlHolder(xDoc, ref cdTmp, image, isTableParagraph);
					})
				});

			cdata = cdTmp;
			part = pTmp;
		}

		/// <summary>
		/// A span whose tag starts with "topic_" only marks a part boundary; its own text is not
		/// written into any part.
		/// </summary>
		private void HandleSpan(XmlDocument xDoc, XmlElement root, Paragraph paragraph, Inline inline, ref XmlCDataSection cdata, ref XmlElement part)
		{
			var span = inline as Span;

			if (span.Tag != null && span.Tag.StartsWith("topic_"))
			{
				CreateNewTopic(xDoc, root, span, ref cdata, ref part);
			}
			else
			{
				cdata = AppendSpanHtml(xDoc, cdata, paragraph, span);
			}
		}

		/// <summary>
		/// Opens a link tag and records it in _ottiList so the matching end can close it. If the
		/// buffer ends with a closed div, a new paragraph div is opened first so the link sits
		/// inside a paragraph.
		/// </summary>
		private void HandleHyperlinkStart(XmlDocument xDoc, XmlElement root, Paragraph paragraph, Inline inline, ref XmlCDataSection cdata, ref XmlElement part)
		{
			if (((HyperlinkRangeStart)inline).HyperlinkInfo == null)
				return;

			if (cdata == null)
				cdata = CreateNewParagraphTagStartForCdata(xDoc, paragraph);

			if (cdata.InnerText.EndsWith("</div>"))
				cdata.InnerText += CreateNewParagraphTagStart(xDoc, paragraph);

			if (!((HyperlinkRangeStart)inline).HyperlinkInfo.IsAnchor) // external link
			{
				var href = ((HyperlinkRangeStart)inline).HyperlinkInfo.NavigateUri;
				if (!href.StartsWith("http")) href = "http://" + href;
				var str = string.Format("<a href=\"{0}\" target=\"_blank\">", WebUtility.HtmlEncode(href));
				cdata.Value += str;
				this._ottiList.Add(new RadDocumentOpenTagsTrackingItemDto(TagsTrackingTypeEnum.HyperlingExt, "", str, "</a>"));
			}
			else // internal link
			{
				var anchor = ((HyperlinkRangeStart)inline).HyperlinkInfo.NavigateUri;
				// The bookmark id is the last '_'-separated segment of the anchor, but the full
				// anchor is used to find the part that holds the bookmark.
				var bookmark = anchor.Split('_').LastOrDefault();
				var str = string.Format("<bookmark-link class=\"ns_bookmark_link ns_bookmark_link_{0}\" data-bookmark=\"{0}\" data-partId=\"{1}\">",
					WebUtility.HtmlEncode(bookmark), WebUtility.HtmlEncode(GetBookmarkPartGuid(anchor)));
				cdata.Value += str;
				this._ottiList.Add(new RadDocumentOpenTagsTrackingItemDto(TagsTrackingTypeEnum.HyperlingInt, bookmark, str, "</bookmark-link>"));
			}
		}

		/// <summary>
		/// Writes the closing tag of the latest open link of the same kind, external or internal.
		/// If none is tracked, nothing is written.
		/// </summary>
		private void HandleHyperlinkEnd(XmlDocument xDoc, XmlElement root, Paragraph paragraph, Inline inline, ref XmlCDataSection cdata, ref XmlElement part)
		{
			if (((HyperlinkRangeEnd)inline).Start == null)
				return;

			if (cdata == null)
				cdata = CreateNewParagraphTagStartForCdata(xDoc, paragraph);

			if (cdata.Value.EndsWith("</div>"))
				cdata.InnerText += CreateNewParagraphTagStart(xDoc, paragraph);

			// The link kind is read from the start inline, so an end is matched with the tracking
			// type its start used.
			if (!((HyperlinkRangeStart)((HyperlinkRangeEnd)inline).Start).HyperlinkInfo.IsAnchor) // external link
			{
				var obj = this._ottiList.LastOrDefault(p => p.TagType == TagsTrackingTypeEnum.HyperlingExt);
				if (obj != null)
				{
					cdata.Value += obj.TagEnd;
					this._ottiList.Remove(obj);
				}
			}
			else
			{
				var obj = this._ottiList.LastOrDefault(p => p.TagType == TagsTrackingTypeEnum.HyperlingInt);
				if (obj != null)
				{
					cdata.Value += obj.TagEnd;
					this._ottiList.Remove(obj);
				}
			}
		}

		/// <summary>
		/// Bookmarks with an empty name are skipped. The written id is the last '_'-separated
		/// segment of the name, e.g. "bm_7" gives "7".
		/// </summary>
		private void HandleBookmarkStart(XmlDocument xDoc, XmlElement root, Paragraph paragraph, Inline inline, ref XmlCDataSection cdata, ref XmlElement part)
		{
			if (((BookmarkRangeStart)inline).Name.IsNullOrEmpty())
				return;

			if (cdata == null)
				cdata = CreateNewParagraphTagStartForCdata(xDoc, paragraph);

			if (cdata.InnerText.EndsWith("</div>"))
				cdata.InnerText += CreateNewParagraphTagStart(xDoc, paragraph);

			var nameId = ((BookmarkRangeStart)inline).Name.Split('_').LastOrDefault();
			var str = string.Format("<bookmark-dest class=\"ns_bookmark_dest ns_bookmark_dest_{0}\" data-id=\"{0}\">",
				WebUtility.HtmlEncode(nameId));
			cdata.Value += str;
			this._ottiList.Add(new RadDocumentOpenTagsTrackingItemDto(TagsTrackingTypeEnum.Bookmark, nameId, str, "</bookmark-dest>"));
		}

		/// <summary>
		/// Closes the latest open bookmark tag. When none is tracked, no buffer is created and
		/// nothing is written.
		/// </summary>
		private void HandleBookmarkEnd(XmlDocument xDoc, XmlElement root, Paragraph paragraph, Inline inline, ref XmlCDataSection cdata, ref XmlElement part)
		{
			if (((BookmarkRangeEnd)inline).Start == null)
				return;

			var obj = this._ottiList.LastOrDefault(p => p.TagType == TagsTrackingTypeEnum.Bookmark);
			if (obj != null)
			{
				if (cdata == null)
					cdata = CreateNewParagraphTagStartForCdata(xDoc, paragraph);

				if (cdata.Value.EndsWith("</div>"))
					cdata.InnerText += CreateNewParagraphTagStart(xDoc, paragraph);

				cdata.Value += obj.TagEnd;
				this._ottiList.Remove(obj);
			}
		}

		/// <summary>
		/// The keyword's tag is HTML-encoded in the markup but stored unencoded as the key in
		/// CurrentPartKeywords.
		/// </summary>
		private void HandleKeywordStart(XmlDocument xDoc, XmlElement root, Paragraph paragraph, Inline inline, ref XmlCDataSection cdata, ref XmlElement part)
		{
			if (inline.Tag.IsNullOrEmpty())
				return;

			if (cdata == null)
				cdata = CreateNewParagraphTagStartForCdata(xDoc, paragraph);

			if (cdata.InnerText.EndsWith("</div>"))
				cdata.InnerText += CreateNewParagraphTagStart(xDoc, paragraph);

			var keyId = inline.Tag;
			var str = string.Format("<keyword class=\"ns_keyword ns_keyword_{0}\" data-id=\"{0}\">",
				WebUtility.HtmlEncode(keyId));
			cdata.Value += str;
			this._ottiList.Add(new RadDocumentOpenTagsTrackingItemDto(TagsTrackingTypeEnum.Keyword, keyId, str, "</keyword>"));

			// The document selection is used to read the keyword's covered text and is cleared
			// afterwards. If the same keyword tag appears twice in one part, the later text is kept.
			this._radDocumentEditor.Document.Selection.SelectAnnotationRange((KeywordAnnotationRangeStart)inline);
			var txt = _radDocumentEditor.Document.Selection.GetSelectedText();
			this._radDocumentEditor.Document.Selection.Clear();
			this.CurrentPartKeywords[inline.Tag] = txt;
		}

		/// <summary>
		/// Closes the latest open keyword tag; an end with nothing tracked writes nothing.
		/// </summary>
		private void HandleKeywordEnd(XmlDocument xDoc, XmlElement root, Paragraph paragraph, Inline inline, ref XmlCDataSection cdata, ref XmlElement part)
		{
			if (((KeywordAnnotationRangeEnd)inline).Start == null)
				return;

			var obj = this._ottiList.LastOrDefault(p => p.TagType == TagsTrackingTypeEnum.Keyword);
			if (obj != null)
			{
				if (cdata == null)
					cdata = CreateNewParagraphTagStartForCdata(xDoc, paragraph);

				if (cdata.Value.EndsWith("</div>"))
					cdata.InnerText += CreateNewParagraphTagStart(xDoc, paragraph);

				cdata.Value += obj.TagEnd;
				this._ottiList.Remove(obj);
			}
		}


		/// <summary>
		/// The footnote body is written as plain text into the data-footnote attribute. With no
		/// tag, a new GUID serves as the id, so such a footnote gets a different id on every
		/// conversion.
		/// </summary>
		private void HandleFootnoteStart(XmlDocument xDoc, XmlElement root, Paragraph paragraph, Inline inline, ref XmlCDataSection cdata, ref XmlElement part)
		{
			if (((FootnoteRangeStart)inline).Note.Body == null)
				return;

			if (cdata == null)
				cdata = CreateNewParagraphTagStartForCdata(xDoc, paragraph);

			if (cdata.InnerText.EndsWith("</div>"))
				cdata.InnerText += CreateNewParagraphTagStart(xDoc, paragraph);

			var keyId = ((FootnoteRangeStart)inline).Tag.IsNullOrEmpty() ? Guid.NewGuid().ToString() : ((FootnoteRangeStart)inline).Tag;
			var str = string.Format("<footnote class=\"ns_footnote ns_footnote_{1}\" data-footnote=\"{0}\" data-id=\"{1}\">",
				 WebUtility.HtmlEncode(GetFootnoteHtml(((FootnoteRangeStart)inline).Note.Body)), WebUtility.HtmlEncode(keyId));
			cdata.Value += str;
			// Tracked under their own type, so a keyword end never closes a footnote or the reverse.
			this._ottiList.Add(new RadDocumentOpenTagsTrackingItemDto(TagsTrackingTypeEnum.Footnote, keyId, str, "</footnote>"));
		}

		/// <summary>
		/// Closes the latest open footnote tag; an end with nothing tracked writes nothing.
		/// </summary>
		private void HandleFootnoteEnd(XmlDocument xDoc, XmlElement root, Paragraph paragraph, Inline inline, ref XmlCDataSection cdata, ref XmlElement part)
		{
			if (((FootnoteRangeEnd)inline).Start == null)
				return;

			var obj = this._ottiList.LastOrDefault(p => p.TagType == TagsTrackingTypeEnum.Footnote);
			if (obj != null)
			{
				if (cdata == null)
					cdata = CreateNewParagraphTagStartForCdata(xDoc, paragraph);

				if (cdata.Value.EndsWith("</div>"))
					cdata.InnerText += CreateNewParagraphTagStart(xDoc, paragraph);

				cdata.Value += obj.TagEnd;
				this._ottiList.Remove(obj);
			}
		}

		/// <summary>
		/// Exports the footnote body as plain text, blanks its first space-separated token, and
		/// rejoins with single spaces. For example, "1 See page 4" becomes " See page 4 ". An
		/// exception returns whatever value was reached, which is empty if the export fails.
		/// </summary>
		private string GetFootnoteHtml(RadDocument footnoteBody)
		{
			var val = "";

			try
			{
				var formatProvider = new TxtFormatProvider();
				val = formatProvider.Export(footnoteBody);

				// remove first element from footnote section
				var valAr = val.Split(' ');
				valAr[0] = "";
				val = "";
				foreach (var s in valAr)
				{
					val += s + " ";
				}
			}
			catch (Exception)
			{
			}

			return val;
		}

		/// <summary>
		/// Scans the top-level blocks in document order and remembers the id of the last
		/// topic-tagged paragraph. That id is returned when a block holding a bookmark start named
		/// exactly bookmarkGuid is reached. A bookmark before any topic paragraph, or one that is
		/// not found, gives "".
		/// </summary>
		private string GetBookmarkPartGuid(string bookmarkGuid)
		{
			var result = "";
			foreach (var section in this._radDocument.Sections)
			{
				foreach (var el in section.Blocks)
				{
					if (el is Paragraph && !el.Tag.IsNullOrEmpty() && el.Tag.StartsWith("topic_"))
					{
						// A topic paragraph only updates the remembered id; because of the else,
						// its own bookmarks are not checked.
						result = el.Tag.Replace("topic_", "");
					}
					else if (el.ElementContains<BookmarkRangeStart>())
					{
						var names = el.AllChildrenOfType<BookmarkRangeStart>().Select(p => p.Name);
						if (names.Contains(bookmarkGuid))
						{
							return result;
						}
					}
				}
			}

			return "";
		}

		#endregion

		#region New topic..

		/// <summary>
		/// Flushes the current part the same way ParseToXml does at the end, then starts a new one
		/// with an empty buffer and empty media and keyword collections. When no part is open yet,
		/// the buffer gathered so far is dropped.
		/// </summary>
		private void CreateNewTopic(XmlDocument xDoc, XmlElement root, Span span, ref XmlCDataSection cdata, ref XmlElement part)
		{
			if (part != null)
			{
				if (cdata != null)
				{
					XmlElement html = xDoc.CreateElement("html");
					html.AppendChild(cdata);
					part.AppendChild(html);
					part = AppendNsAtributes(xDoc, part);
				}

				root.AppendChild(part);
			}

			cdata = null;
			CurrentPartMedias = new List<RadDocumentMediaItemDto>();
			CurrentPartKeywords = new Dictionary<string, string>();
			part = AppendNewXmlTopic(xDoc, span);
		}

		/// <summary>
		/// Builds the part element from the topic found by the GUID after "topic_". Substring(6)
		/// removes exactly those six characters.
		/// </summary>
		private XmlElement AppendNewXmlTopic(XmlDocument xDoc, Span span)
		{
			var part = xDoc.CreateElement("part");

			var att1 = xDoc.CreateAttribute("name");
			var topic = GetTopicByGuid(this._topocTree, span.Tag.Substring(6));
			// An unknown topic returns a part with no attributes and leaves CurrentPart unchanged.
			if (topic == null)
				return part;

			att1.Value = topic.TopicHeader;
			part.Attributes.Append(att1);

			var att2 = xDoc.CreateAttribute("id");
			att2.Value = span.Tag.Substring(6);
			part.Attributes.Append(att2);

			var att3 = xDoc.CreateAttribute("id2");

			// id2 is a new GUID on every conversion, so it differs between two runs on the same
			// document.
			att3.Value = Guid.NewGuid().ToString();
			part.Attributes.Append(att3);

			var att4 = xDoc.CreateAttribute("parentid");
			att4.Value = GetParentPartId(this._topocTree, span.Tag.Substring(6), null);
			part.Attributes.Append(att4);

			var att5 = xDoc.CreateAttribute("number");
			att5.Value = GetPartNumber(this._topocTree, span.Tag.Substring(6));
			part.Attributes.Append(att5);

			var att6 = xDoc.CreateAttribute("depth");
			att6.Value = GetPartDepth(_topocTree, span.Tag.Substring(6)).ToString(CultureInfo.InvariantCulture);

			part.Attributes.Append(att6);

			this.CurrentPart = att2.Value;
			return part;
		}

		/// <summary>
		/// Depth-first search through topics and their PartsTopics. It compares Guid.ToString(),
		/// the lowercase hyphenated form, with the tag text as a case-sensitive string.
		/// </summary>
		private RadDocumentPartTopicDto GetTopicByGuid(IEnumerable<RadDocumentPartTopicDto> topocTree, string guid)
		{
			RadDocumentPartTopicDto result = null;

			foreach (var topic in topocTree)
			{
				if (topic.Guid.ToString() == guid)
					result = topic;

				if (topic.PartsTopics.Any() && result == null)
					result = GetTopicByGuid(topic.PartsTopics, guid);

				if (result != null)
					return result;
			}

			return null;
		}

		#endregion

		#region List...

		/// <summary>
		/// Chooses between continuing a list and opening one. When the previous paragraph is a list
		/// item at the same or a deeper level, only a new li is written, because the previous
		/// paragraph's end step already closed the deeper lists. A same-level paragraph from a
		/// different list opens a new list. When nothing precedes this paragraph or it goes deeper,
		/// a new list with a wrapper div is opened.
		/// </summary>
		private XmlCDataSection AddListElementStart(XmlDocument xDoc, XmlCDataSection cdata, Dictionary<int, int> lItem, ListLevelStyle lvlStyle, Paragraph paragraph, bool isTableParagraph, int lvl, int pLvl, int nLvl, int lId, int nlId, int plId)
		{
			// The buffer is created empty, without a paragraph div, because the list start writes
			// its own divs.
			if (cdata == null)
				cdata = this.CreateCdataSection(xDoc);

			if (lvl <= pLvl && -1 < pLvl)
			{
				if (lvl == pLvl && lId != plId)
				{
					cdata = this.CreateListSectionStart(xDoc, lvlStyle, lItem[lvl], pLvl, lvl, plId, lId, cdata, isTableParagraph);
				}
				else
				{
					cdata = this.CreateListItemStart(xDoc, lvlStyle, lItem[lvl], cdata);
				}
			}
			else
			{
				cdata = this.CreateListSectionStart(xDoc, lvlStyle, lItem[lvl], pLvl, lvl, plId, lId, cdata, isTableParagraph);
			}

			return cdata;
		}

		/// <summary>
		/// The wrapper div is opened only when going deeper or switching lists; the matching end is
		/// the extra div end in HandleParagraphSection. Ordered lists carry both a CSS counter
		/// reset and an li value, e.g. item 3 gives "counter-reset: item 2" and value='3'. Other
		/// numbering formats write no list tags and no inner div.
		/// </summary>
		private XmlCDataSection CreateListSectionStart(XmlDocument xDoc, ListLevelStyle lvlStyle, int itemNo, int plvl, int lvl, int plId, int lId, XmlCDataSection cdata, bool isTableParagraph)
		{
			if (lvl > plvl || plId != lId)
			{
				cdata.Value += CreateNewParagraphTagStart(xDoc);
			}

			var appendAfter = false;

			switch (lvlStyle.NumberingFormat)
			{
				case ListNumberingFormat.BulletGlyph:
					{
						cdata.Value += string.Format("<ul class='ns_list_bullets'><li>");
						appendAfter = true;
						break;
					}
				case ListNumberingFormat.Decimal:
					{
						cdata.Value += string.Format("<ol class='ns_list_decimal' style='counter-reset: item {0}'><li value='{1}'>",
							itemNo - 1, itemNo);
						appendAfter = true;
						break;
					}
				case ListNumberingFormat.LowerLetter:
					{
						cdata.Value += string.Format("<ol class='ns_list_lower_letter' style='counter-reset: item {0}'><li value='{1}'>",
							itemNo - 1, itemNo);
						appendAfter = true;
						break;
					}
				case ListNumberingFormat.UpperLetter:
					{
						cdata.Value += string.Format("<ol class='ns_list_upper_letter' style='counter-reset: item {0}'><li value='{1}'>",
							 itemNo - 1, itemNo);
						appendAfter = true;
						break;
					}
				case ListNumberingFormat.LowerRoman:
					{
						cdata.Value += string.Format("<ol class='ns_list_lower_roman' style='counter-reset: item {0}'><li value='{1}'>",
							itemNo - 1, itemNo);
						appendAfter = true;
						break;
					}
				case ListNumberingFormat.UpperRoman:
					{
						cdata.Value += string.Format("<ol class='ns_list_upper_roman' style='counter-reset: item {0}'><li value='{1}'>",
							itemNo - 1, itemNo);
						appendAfter = true;
						break;
					}
			}

			if (appendAfter)
			{
				cdata.Value += CreateNewParagraphTagStart(xDoc);
			}

			return cdata;
		}

		/// <summary>
		/// Writes a new item at an already open level: li, with a value for numbered formats, plus
		/// the inner paragraph div. Other numbering formats write nothing.
		/// </summary>
		private XmlCDataSection CreateListItemStart(XmlDocument xDoc, ListLevelStyle lvlStyle, int itemNo, XmlCDataSection cdata)
		{
			switch (lvlStyle.NumberingFormat)
			{
				case ListNumberingFormat.BulletGlyph:
					{
						cdata.Value += string.Format("<li>");
						cdata.Value += CreateNewParagraphTagStart(xDoc);
						break;
					}
				case ListNumberingFormat.Decimal:
					{
						cdata.Value += string.Format("<li value='{0}'>", itemNo);
						cdata.Value += CreateNewParagraphTagStart(xDoc);
						break;
					}
				case ListNumberingFormat.LowerLetter:
					{
						cdata.Value += string.Format("<li value='{0}'>", itemNo);
						cdata.Value += CreateNewParagraphTagStart(xDoc);
						break;
					}
				case ListNumberingFormat.UpperLetter:
					{
						cdata.Value += string.Format("<li value='{0}'>", itemNo);
						cdata.Value += CreateNewParagraphTagStart(xDoc);
						break;
					}
				case ListNumberingFormat.LowerRoman:
					{
						cdata.Value += string.Format("<li value='{0}'>", itemNo);
						cdata.Value += CreateNewParagraphTagStart(xDoc);
						break;
					}
				case ListNumberingFormat.UpperRoman:
					{
						cdata.Value += string.Format("<li value='{0}'>", itemNo);
						cdata.Value += CreateNewParagraphTagStart(xDoc);
						break;
					}
			}

			return cdata;
		}

		/// <summary>
		/// Always closes the item's inner div, and closes the li unless the next paragraph is
		/// deeper; -1 for a non-list neighbour counts as shallower. When the next paragraph is
		/// shallower or belongs elsewhere, one list end tag is written per tracked level deeper
		/// than nLvl. Example: levels {0,1,2}, current 2, next 0 gives
		/// "&lt;/div&gt;&lt;/li&gt;&lt;/ul&gt;&lt;/div&gt;&lt;/li&gt;&lt;/ul&gt;" for bullets.
		/// </summary>
		private XmlCDataSection AddListElementEnd(XmlDocument xDoc, XmlCDataSection cdata, Dictionary<int, int> lItem, ListLevelStyle lvlStyle, Paragraph paragraph, int lvl, int pLvl, int nLvl, int lId, int nlId, int plId)
		{
			var updateLevel = lvl > nLvl || (lId != nlId);

			switch (lvlStyle.NumberingFormat)
			{
				case ListNumberingFormat.BulletGlyph:
				case ListNumberingFormat.Decimal:
				case ListNumberingFormat.LowerLetter:
				case ListNumberingFormat.UpperLetter:
				case ListNumberingFormat.LowerRoman:
				case ListNumberingFormat.UpperRoman:
				default:
					{
						cdata.Value += CreateParagraphEnd(xDoc, null);
						if (lvl >= nLvl)
							cdata.Value += string.Format("</li>");
						break;
					}
			}

			if (updateLevel)
			{
				var str = "";
				switch (lvlStyle.NumberingFormat)
				{
					case ListNumberingFormat.BulletGlyph:
						{
							str = "</ul>";
							break;
						}
					case ListNumberingFormat.Decimal:
						{
							str = "</ol>";
							break;
						}
					case ListNumberingFormat.LowerLetter:
						{
							str = "</ol>";
							break;
						}
					case ListNumberingFormat.UpperLetter:
						{
							str = "</ol>";
							break;
						}
					case ListNumberingFormat.LowerRoman:
						{
							str = "</ol>";
							break;
						}
					case ListNumberingFormat.UpperRoman:
						{
							str = "</ol>";
							break;
						}
				}

				// Between two list end tags, the wrapper div of the inner list and the enclosing
				// li are closed, so each nested level unwinds in order.
				var listClear = lItem.Where(p => p.Key > nLvl).ToList();

				for (var i = 0; i < listClear.Count; i++)
				{
					var next = i + 1;
					cdata.Value += str;

					if (next < listClear.Count)
					{
						cdata.Value += this.CreateParagraphEnd(xDoc);

						if (lvl >= nLvl && nLvl != -1)
							cdata.Value += string.Format("</li>");
					}
				}

				// With no tracked level deeper than the next one, a single end tag and a div end
				// are still written.
				if (!listClear.Any())
				{
					cdata.Value += str + this.CreateParagraphEnd(xDoc);
				}
			}

			return cdata;
		}

		#endregion

		#region CData

		private XmlCDataSection CreateCdataSection(XmlDocument xDoc)
		{
			return xDoc.CreateCDataSection("");
		}

		/// <summary>
		/// Starts a buffer that already holds an opened paragraph div, so content added right after
		/// it is inside a div.
		/// </summary>
		private XmlCDataSection CreateNewParagraphTagStartForCdata(XmlDocument xDoc, Paragraph par = null)
		{
			var cdata = this.CreateCdataSection(xDoc);
			cdata.Value += this.CreateNewParagraphTagStart(xDoc, par);
			return cdata;
		}

		/// <summary>
		/// Serializes an empty div, which appears self-closed, and deletes every "/" so only an
		/// opening tag remains: `&lt;div class="ns_paragraph" id="…" /&gt;` becomes `&lt;div
		/// class="ns_paragraph" id="…" &gt;`. Any "/" inside attribute values is removed as well.
		/// </summary>
		private string CreateNewParagraphTagStart(XmlDocument xDoc, Paragraph par = null)
		{
			var newP = this.CreateNewParagraphElement(xDoc, par);
			return newP.OuterXml.Replace("/", "");
		}

		/// <summary>
		/// Every div gets a new GUID id. Paragraph alignment is written as the lowercased enum
		/// name, and left indent is written as text-indent only for non-list paragraphs. Headings
		/// and calls without a paragraph get no style.
		/// </summary>
		private XmlElement CreateNewParagraphElement(XmlDocument xDoc, Paragraph par = null)
		{
			var newP = xDoc.CreateElement("div");
			newP.Attributes.Append(CreateAttribute(xDoc, "class", "ns_paragraph"));
			newP.Attributes.Append(CreateAttribute(xDoc, "id", Guid.NewGuid().ToString()));

			if (par != null && !par.IsHeading)
			{
				newP = this.AppendToAttribute(xDoc, newP, "style", string.Format("text-align:{0};", par.TextAlignment.ToString().ToLower()));

				if (!par.IsInList)
				{
					if (par.LeftIndent > 0)
					{
						newP = this.AppendToAttribute(xDoc, newP, "style", string.Format(CultureInfo.InvariantCulture, "text-indent:{0}px", par.LeftIndent));
					}
				}
			}

			// Opening a paragraph clears the flag. Closing code, and a table wrapper written whole,
			// set it again, so the next span or media starts a new div.
			this.IsNewPatargraph = false;

			return newP;
		}

		/// <summary>
		/// Ignores both parameters and always returns a div end tag.
		/// </summary>
		public string CreateParagraphEnd(XmlDocument xDoc, Paragraph par = null)
		{
			var elStr = "";
			elStr += "</div>";
			return elStr;
		}

		private XmlAttribute CreateAttribute(XmlDocument xDoc, string name, string value)
		{
			var att = xDoc.CreateAttribute(name);
			att.Value = value;
			return att;
		}

		/// <summary>
		/// Adds to an existing attribute with a space separator, so repeated style parts
		/// accumulate, e.g. "text-align:left; text-indent:12px". The element is changed in place
		/// and returned.
		/// </summary>
		private XmlElement AppendToAttribute(XmlDocument xDoc, XmlElement el, string name, string value)
		{
			if (el.Attributes[name] != null)
			{
				el.Attributes[name].Value += string.Format(" {0}", value);
			}
			else
			{
				el.Attributes.Append(CreateAttribute(xDoc, name, value));

			}

			return el;
		}

		#endregion

		#region Content ...

		/// <summary>
		/// Opens a paragraph div when there is no buffer or when the previous paragraph or wrapper
		/// was closed. A new buffer already clears the flag, so two divs are not opened.
		/// </summary>
		private XmlCDataSection AppendSpanHtml(XmlDocument xDoc, XmlCDataSection cdata, Paragraph paragraph, Span span)
		{
			if (cdata == null)
				cdata = CreateNewParagraphTagStartForCdata(xDoc, paragraph);

			if (this.IsNewPatargraph)
				cdata.Value += CreateNewParagraphTagStart(xDoc, paragraph);

			cdata.Value += GetSpanHtmlText(xDoc, span);

			return cdata;
		}

		/// <summary>
		/// Nests one element per active style in fixed order span, b, i, u, s, then sub or sup.
		/// Each new element becomes a child of the previous one, and the text goes into the
		/// innermost. Bold italic "Hi" gives "&lt;b&gt;&lt;i&gt;Hi&lt;/i&gt;&lt;/b&gt;". A span
		/// without styles is written as escaped text with no element.
		/// </summary>
		private string GetSpanHtmlText(XmlDocument xDoc, Span span)
		{
			XmlElement currentElement = null;

			// Colors
			if (span.ForeColor.ToString() != "#FF000000" || span.HighlightColor.ToString() != "#00FFFFFF")
			{
				currentElement = this.CreateXdocElementByStyle(xDoc, currentElement, "span");
				currentElement = this.AppendSpanColorAttributes(xDoc, currentElement, span);
			}

			// Bold
			if (span.FontWeight == FontWeights.Bold)
			{
				currentElement = this.CreateXdocElementByStyle(xDoc, currentElement, "b");
			}

			// Italic
			if (span.FontStyle == FontStyles.Italic)
			{
				currentElement = this.CreateXdocElementByStyle(xDoc, currentElement, "i");
			}

			// Underline
			if (span.Underline)
			{
				currentElement = this.CreateXdocElementByStyle(xDoc, currentElement, "u");
			}

			// Strikethrough
			if (span.Strikethrough)
			{
				currentElement = this.CreateXdocElementByStyle(xDoc, currentElement, "s");
			}

			// SubScript
			if (span.BaselineAlignment == BaselineAlignment.Subscript)
			{
				currentElement = this.CreateXdocElementByStyle(xDoc, currentElement, "sub");
			}

			if (span.BaselineAlignment == BaselineAlignment.Superscript)
			{
				currentElement = this.CreateXdocElementByStyle(xDoc, currentElement, "sup");
			}

			string outXml;

			if (currentElement == null)
			{
				outXml = AjustTextForHtml(span.Text);
			}
			else
			{
				currentElement.InnerText = span.Text;
				outXml = GetXmlElementOuterXml(currentElement);
			}

			return outXml;
		}

		/// <summary>
		/// Only "&lt;" and "&gt;" are replaced here; text inside a style element is escaped by XML
		/// serialization instead.
		/// </summary>
		private string AjustTextForHtml(string text)
		{
			if (text.IsNullOrEmpty()) return text;
			text = text.Replace("<", "&lt;");
			text = text.Replace(">", "&gt;");
			return text;
		}

		/// <summary>
		/// ColorTranslator.ToHtml writes unnamed colors as "#RRGGBB" without alpha, so alpha only
		/// decides whether a property is written: no background for a zero-alpha highlight, and no
		/// color for a zero-alpha foreground.
		/// </summary>
		private XmlElement AppendSpanColorAttributes(XmlDocument xDoc, XmlElement currentElement, Span span)
		{
			var color = Color.FromArgb(span.ForeColor.A, span.ForeColor.R, span.ForeColor.G, span.ForeColor.B);
			string colorHtml = ColorTranslator.ToHtml(color);

			var hColor = Color.FromArgb(span.HighlightColor.A, span.HighlightColor.R, span.HighlightColor.G, span.HighlightColor.B);
			string hColorHtml = ColorTranslator.ToHtml(hColor);

			var colorString = "";
			if (hColor.A != 0)
				colorString += string.Format("background-color:{0}; ", hColorHtml);
			if (color.A != 0)
				colorString += string.Format("color:{0}; ", colorHtml);

			currentElement = AppendToAttribute(xDoc, currentElement, "style", colorString);

			return currentElement;
		}

		/// <summary>
		/// The style chain is built from the outer element down, so the text must be serialized
		/// from its topmost ancestor.
		/// </summary>
		private string GetXmlElementOuterXml(XmlElement currentElement)
		{
			var mainParent = this.GetFirstXmlParent(currentElement);

			var xml = mainParent != null ? mainParent.OuterXml : currentElement.OuterXml;

			return xml;
		}

		/// <summary>
		/// The style elements are never attached to the document, so the climb stops at the
		/// outermost style element.
		/// </summary>
		private XmlNode GetFirstXmlParent(XmlNode currentElement)
		{
			if (currentElement.ParentNode != null)
			{
				return this.GetFirstXmlParent(currentElement.ParentNode);
			}
			else
				return currentElement;
		}

		private XmlElement CreateXdocElementByStyle(XmlDocument xDoc, XmlElement currentElement, string htmlTag)
		{
			if (currentElement == null)
				currentElement = xDoc.CreateElement(htmlTag);
			else
				currentElement = (XmlElement)currentElement.AppendChild(xDoc.CreateElement(htmlTag));
			return currentElement;
		}

		#endregion

		#region Media

		/// <summary>
		/// The div opened here carries no paragraph formatting because no paragraph is passed. If
		/// the holder text is empty, a div may already have been opened with nothing added to it.
		/// </summary>
		private void AppendMediaHtmlHolder(XmlDocument xDoc, ref XmlCDataSection cdata, Inline inline, bool addSize = false)
		{
			if (cdata == null)
				cdata = this.CreateNewParagraphTagStartForCdata(xDoc);

			if (this.IsNewPatargraph)
				cdata.Value += this.CreateNewParagraphTagStart(xDoc);

			var html = GetMediaHtmlText(xDoc, inline, addSize);

			if (!string.IsNullOrEmpty(html))
				cdata.Value += html;
		}

		/// <summary>
		/// Only image inlines with a non-empty tag produce a holder. The media's Index is its
		/// 1-based position in the current part, e.g. the third media in a part gets 3. The holder
		/// is an empty span with a class for each media type and a data-id.
		/// </summary>
		private string GetMediaHtmlText(XmlDocument xDoc, Inline inline, bool addSize = false)
		{
			var imgInline = inline as ImageInline;

			if (imgInline == null || string.IsNullOrEmpty(imgInline.Tag)) return null;

			var mediaEnt = this.GetMediaEntity(imgInline);

			if (mediaEnt != null)
			{
				mediaEnt.Index = CurrentPartMedias.Count + 1;

				this.AddMediaToCurrentPartMedias(mediaEnt);

				XmlElement newEl = xDoc.CreateElement("span");

				XmlAttribute classAtt = null;
				switch (mediaEnt.MediaType)
				{
					case "i":
						{
							classAtt = xDoc.CreateAttribute("class");
							classAtt.Value = string.Format(
								"ns_media_holder ns_media_holder_{0} ns_image_holder ns_image_holder_{0}", mediaEnt.Guid);
							break;
						}
					case "a":
						{
							classAtt = xDoc.CreateAttribute("class");
							classAtt.Value = string.Format(
								"ns_media_holder ns_media_holder_{0} ns_audio_holder ns_audio_holder_{0}", mediaEnt.Guid);
							break;
						}
					case "v":
						{
							classAtt = xDoc.CreateAttribute("class");
							classAtt.Value = string.Format(
								"ns_media_holder ns_media_holder_{0} ns_video_holder ns_video_holder_{0}", mediaEnt.Guid);
							break;
						}
				}

				XmlAttribute dataIdAtt = xDoc.CreateAttribute("data-id");
				dataIdAtt.Value = mediaEnt.Guid.ToString();

				// Media types other than "i", "a" and "v" get neither a class nor a size; only
				// data-id is written.
				if (classAtt != null)
				{
					if (addSize)
					{
						var w = imgInline.Width;
						var h = imgInline.Height;
						var sizeAtt = xDoc.CreateAttribute("style");
						// Sizes are rounded to whole pixels, e.g. a width of 120.6 becomes 121px.
						sizeAtt.Value = string.Format("width:{0}px; height:{1}px; display:block; position:relative", Math.Round(w, 0), Math.Round(h, 0));
						newEl.Attributes.Append(sizeAtt);
					}

					newEl.Attributes.Append(classAtt);
				}

				newEl.Attributes.Append(dataIdAtt);

				// The span serializes as self-closed, so its "/" is stripped and an explicit end
				// tag is appended to get an empty holder element.
				return newEl.OuterXml.Replace("/", "") + "</span>";
			}
			else return null;
		}

		private void AddMediaToCurrentPartMedias(RadDocumentMediaItemDto mediaEnt)
		{
			this.CurrentPartMedias.Add(mediaEnt);
		}

		/// <summary>
		/// Writes the media groups in a fixed order: images, audios, videos, multiVideos,
		/// misqFiles, then keywords. Each group element is written even when empty. Media of a type
		/// outside i, a, v, l, m is placed in no group.
		/// </summary>
		private XmlElement AppendNsAtributes(XmlDocument xDoc, XmlElement part)
		{
			var nsAtt = xDoc.CreateElement("ns_attributes");

			var imgsEl = xDoc.CreateElement("images");
			var audiosEl = xDoc.CreateElement("audios");
			var videosEl = xDoc.CreateElement("videos");
			var multiVideosEl = xDoc.CreateElement("multiVideos");
			var missingEl = xDoc.CreateElement("misqFiles");
			var keywordsEl = xDoc.CreateElement("keywords");

			// Sorting by Index restores the order in which media appeared in the part; the sorted
			// copy replaces the collection.
			this.CurrentPartMedias = this.CurrentPartMedias.OrderBy(p => p.Index).ToList();
			foreach (var model in CurrentPartMedias)
			{
				var newMediaEl = xDoc.CreateElement("media");

				XmlAttribute idAtt = xDoc.CreateAttribute("id");
				idAtt.Value = model.Id.ToString(CultureInfo.InvariantCulture);
				XmlAttribute guidAtt = xDoc.CreateAttribute("guid");
				guidAtt.Value = model.Guid.ToString();
				XmlAttribute fileNameAtt = xDoc.CreateAttribute("fileName");
				fileNameAtt.Value = model.FileName;
				XmlAttribute mediaNameAtt = xDoc.CreateAttribute("mediaName");
				mediaNameAtt.Value = model.MediaName;
				XmlAttribute mediaDocTextAtt = xDoc.CreateAttribute("mediaDocText");
				mediaDocTextAtt.Value = model.MediaDocText;
				XmlAttribute mediaDescriptionAtt = xDoc.CreateAttribute("mediaDescription");
				mediaDescriptionAtt.Value = model.MediaDescription;
				XmlAttribute mediaShowInWebTextAtt = xDoc.CreateAttribute("mediaShowInWebText");
				mediaShowInWebTextAtt.Value = model.ShowInWebText.ToString();
				XmlAttribute mediaPartPositionIndexAtt = xDoc.CreateAttribute("mediaPartPositionIndex");
				mediaPartPositionIndexAtt.Value = model.Index.ToString();

				newMediaEl.Attributes.Append(idAtt);
				newMediaEl.Attributes.Append(guidAtt);
				newMediaEl.Attributes.Append(fileNameAtt);
				newMediaEl.Attributes.Append(mediaNameAtt);
				newMediaEl.Attributes.Append(mediaDocTextAtt);
				newMediaEl.Attributes.Append(mediaDescriptionAtt);
				newMediaEl.Attributes.Append(mediaShowInWebTextAtt);
				newMediaEl.Attributes.Append(mediaPartPositionIndexAtt);

				switch (model.MediaType)
				{
					case "i":
						imgsEl.AppendChild(newMediaEl);
						break;
					case "a":
						audiosEl.AppendChild(newMediaEl);
						break;
					case "v":
						videosEl.AppendChild(newMediaEl);
						break;
					case "l":
						multiVideosEl.AppendChild(newMediaEl);
						break;
					case "m":
						missingEl.AppendChild(newMediaEl);
						break;
				}
			}

			// One keywordDetail per distinct tag, holding the text captured when the keyword range
			// started.
			foreach (var cpk in CurrentPartKeywords)
			{
				var newKeyEl = xDoc.CreateElement("keywordDetail");

				XmlAttribute keyguidAtt = xDoc.CreateAttribute("keywordKey");
				keyguidAtt.Value = cpk.Key;
				XmlAttribute textAtt = xDoc.CreateAttribute("keywordText");
				textAtt.Value = cpk.Value;

				newKeyEl.Attributes.Append(keyguidAtt);
				newKeyEl.Attributes.Append(textAtt);

				keywordsEl.AppendChild(newKeyEl);
			}

			nsAtt.AppendChild(imgsEl);
			nsAtt.AppendChild(audiosEl);
			nsAtt.AppendChild(videosEl);
			nsAtt.AppendChild(multiVideosEl);
			nsAtt.AppendChild(missingEl);

			nsAtt.AppendChild(keywordsEl);

			part.AppendChild(nsAtt);

			return part;
		}
		#endregion

		#region Table ...

		/// <summary>
		/// The table is serialized and appended to the current buffer as text. When there is no
		/// buffer, an empty one without a paragraph div is created. The part is not passed here, so
		/// a table before the first topic ends up in a buffer that is later dropped.
		/// </summary>
		private void HandleTableSection(XmlDocument xDoc, XmlElement root, Block block, ref XmlCDataSection cdata, ref Dictionary<int, Dictionary<int, int>> lists)
		{
			var tableEl = this.ParseTable(xDoc, root, block, ref lists);

			if (cdata == null)
				cdata = CreateCdataSection(xDoc);

			// Cell contents are CDATA nodes inside the table tree; removing their markers leaves
			// the cell HTML inline in the outer CDATA text.
			cdata.Value += RemoveCdataTags(tableEl.OuterXml);
		}

		private string RemoveCdataTags(string str)
		{
			var result = str.Replace("<![CDATA[", "");
			result = result.Replace("]]>", "");
			return result;
		}

		/// <summary>
		/// Builds table, tr and td elements. Each cell gets its own buffer, filled by the same
		/// paragraph and list handling with isTableParagraph set, and list counters are shared with
		/// the body. Nested tables are appended to the cell as they are met, while the paragraph
		/// text is appended as one CDATA node after the loop, so nested tables come before the
		/// cell's text in the output.
		/// </summary>
		private XmlElement ParseTable(XmlDocument xDoc, XmlElement root, Block block, ref Dictionary<int, Dictionary<int, int>> lists)
		{
			var table = block as Table;
			var mainEl = xDoc.CreateElement("table");

			var idAtt = xDoc.CreateAttribute("id");
			idAtt.Value = Guid.NewGuid().ToString();
			mainEl.Attributes.Append(idAtt);

			// A block that is not a table yields an empty table element with only an id.
			if (table == null)
			{
				return mainEl;
			}

			mainEl = this.AppendToAttribute(xDoc, mainEl, "style", string.Format("width:{0}px;", this.GetTableWidth(table)));

			var count = 0;
			foreach (var tableRow in table.Rows)
			{
				var count2 = 0;

				// row
				var rowEl = xDoc.CreateElement("tr");

				// height
				if (tableRow.Height > 0)
					rowEl = AppendToAttribute(xDoc, rowEl, "style", string.Format("height:{0}px;", Math.Round(tableRow.Height, 0).ToString(CultureInfo.InvariantCulture)));

				foreach (var tableCell in tableRow.Cells)
				{
					// Starts empty, so the first span in the cell opens its own div through
					// AppendSpanHtml.
					var cdata = this.CreateCdataSection(xDoc);

					// cell
					var cellEl = this.CreateXmlCellElement(xDoc, table, tableRow, tableCell, count2);

					var cellBlocks = tableCell.Blocks.AsQueryable().ToList();

					// Cell blocks separate handled
					foreach (var cellBlock in tableCell.Blocks)
					{
						if (cellBlock is Table)
						{
							cellEl.AppendChild(this.ParseTable(xDoc, root, cellBlock, ref lists));
						}
						else if (cellBlock is Paragraph)
						{
							var ind = cellBlocks.IndexOf(cellBlock);
							var prev = tableCell.Blocks.ElementAtOrDefault(ind - 1);
							var next = tableCell.Blocks.ElementAtOrDefault(ind + 1);

							this.HandleParagraphSection(xDoc, root, cellBlock, prev, next, ref cdata, ref mainEl, ref lists, true);
						}
					}

					if (cdata != null)
					{
						// end paragraph
						if (!cdata.Value.EndsWith("</div>"))
						{
							if (!cdata.Value.EndsWith("</div>"))
								cdata.Value += this.CreateParagraphEnd(xDoc);
						}

						// append paragraph content
						cellEl.AppendChild(cdata);
					}

					rowEl.AppendChild(cellEl);
					count2++;
				}

				mainEl.AppendChild(rowEl);
				count++;
			}

			// The table is returned inside a paragraph div that also carries the ns_table_wrap
			// class, so the wrapper and not the bare table is what gets serialized. The wrapper is
			// written whole, so the next span or media opens a new div.
			var cEl = CreateNewParagraphElement(xDoc);
			cEl.Attributes["class"].Value += " ns_table_wrap";
			this.IsNewPatargraph = true;

			cEl.AppendChild(mainEl);

			return cEl;
		}

		/// <summary>
		/// Cell width is taken from the preferred width when set. Otherwise it is the sum of grid
		/// column widths from columnIndex across the column span. For example, grid widths 100, 80,
		/// 60 with a cell at index 1 spanning 2 give "width:140px;". A width of 0 is not written.
		/// </summary>
		private XmlElement CreateXmlCellElement(XmlDocument xDoc, Table table, TableRow row, TableCell cell, int columnIndex)
		{
			var cellEl = xDoc.CreateElement("td");
			cellEl = AppendToAttribute(xDoc, cellEl, "style", string.Format("vertical-align:{0};", GetCellVerticalAlign(cell)));

			if (cell.ColumnSpan > 1)
				cellEl.SetAttribute("colspan", cell.ColumnSpan.ToString(CultureInfo.InvariantCulture));

			if (cell.RowSpan > 1)
				cellEl.SetAttribute("rowspan", cell.RowSpan.ToString(CultureInfo.InvariantCulture));

			// width
			if (cell.PreferredWidth != null)
			{
				cellEl = AppendToAttribute(xDoc, cellEl, "style",
					string.Format("width:{0}px;", Math.Round(cell.PreferredWidth.Value, 0).ToString(CultureInfo.InvariantCulture)));
			}
			else
			{
				double x = 0;

				var count = table.GridColumnWidthsSerializationInfo.Count;
				TableWidthUnit tableWidth = null;

				// The grid width is read only when the grid has an entry for this column index.
				if (count >= columnIndex + 1)
				{
					tableWidth = table.GetGridColumnWidth(columnIndex);
				}

				if (tableWidth != null)
					x = tableWidth.Value;

				if (tableWidth != null && cell.ColumnSpan > 1)
				{
					for (var i = 1; i < cell.ColumnSpan; i++)
					{
						columnIndex += 1;
						x += table.GetGridColumnWidth(columnIndex).Value;
					}
				}

				if (x > 0)
				{
					cellEl = AppendToAttribute(xDoc, cellEl, "style",
						string.Format("width:{0}px;", Math.Round(x, 0).ToString(CultureInfo.InvariantCulture)));
				}
			}

			return cellEl;
		}

		/// <summary>
		/// A grid holding a single null entry falls back to the table's preferred width. Otherwise
		/// the non-null grid widths are summed and rounded, e.g. 100.4 + 80.3 gives "181".
		/// </summary>
		private string GetTableWidth(Table table)
		{
			double w = 0;

			var arr = table.GridColumnWidthsSerializationInfo.AsQueryable().ToArray();

			if (arr.Any() && arr.Count() == 1 && arr[0] == null)
			{
				w = table.PreferredWidth.Value;
				return Math.Round(w, 0).ToString(CultureInfo.InvariantCulture);
			}

			foreach (var x in arr)
			{
				if (x == null)
					continue;
				w += x.Value;
			}

			return Math.Round(w, 0).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Center maps to the CSS value "middle". Other values use the lowercased enum name, e.g.
		/// Top gives "top".
		/// </summary>
		private string GetCellVerticalAlign(TableCell cell)
		{
			switch (cell.VerticalAlignment)
			{
				case RadVerticalAlignment.Center:
					return "middle";
				default:
					return cell.VerticalAlignment.ToString().ToLower();
			}
		}

		#endregion

		#region Parent part find methods ...

		/// <summary>
		/// Recursive search that passes each topic's GUID down as parentId. When the id is found at
		/// a level, that parentId is returned, so a top-level topic gives "". For A containing B
		/// containing C, searching C returns B's GUID. Ids are compared as Guid values after
		/// TryParse, and an unparsable id gives "".
		/// </summary>
		private string GetParentPartId(List<RadDocumentPartTopicDto> topics, string id, string parentId)
		{
			string result = string.Empty;

			Guid guid;
			if (Guid.TryParse(id, out guid))
			{
				var rez = topics.FirstOrDefault(p => p.Guid == guid);

				if (rez == null)
				{
					foreach (var topic in topics)
					{
						result = GetParentPartId(topic.PartsTopics, id, topic.Guid.ToString());

						if (!string.IsNullOrWhiteSpace(result))
						{
							break;
						}
					}
				}
				else
				{
					if (parentId != null)
					{
						result = parentId;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the Number of the matching topic anywhere in the tree, with the first non-blank
		/// result winning. A matching topic whose Number is blank leaves the search going on
		/// through the remaining branches.
		/// </summary>
		private string GetPartNumber(List<RadDocumentPartTopicDto> topics, string id)
		{
			string result = string.Empty;

			Guid guid;
			if (Guid.TryParse(id, out guid))
			{
				var rez = topics.FirstOrDefault(p => p.Guid == guid);

				if (rez != null)
				{
					result = rez.Number;
				}
				else
				{
					foreach (var topic in topics)
					{
						result = GetPartNumber(topic.PartsTopics, id);

						if (!string.IsNullOrWhiteSpace(result))
						{
							break;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns DepthLevel - 1, e.g. DepthLevel 3 gives 2. 0 doubles as the not-found value, so
		/// an absent topic and one with DepthLevel 1 both give 0.
		/// </summary>
		private int GetPartDepth(List<RadDocumentPartTopicDto> topics, string id)
		{
			int result = 0;

			Guid guid;
			if (Guid.TryParse(id, out guid))
			{
				var rez = topics.FirstOrDefault(p => p.Guid == guid);

				if (rez == null)
				{
					foreach (var topic in topics)
					{
						result = GetPartDepth(topic.PartsTopics, id);

						if (result != 0)
						{
							break;
						}
					}
				}
				else
				{
					result = rez.DepthLevel - 1;
				}
			}

			return result;
		}

		#endregion
	}
}
