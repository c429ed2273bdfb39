/*
 * Turns a stored document file into XML. The file's bytes are imported as XAML into a RadDocument
 * through an NsXamlFormatProvider, whose media folder and GUID are set for that document, and the
 * base class converts the result. The BuildTopicTree override supplies topic data from the
 * database, using the part ID stored during the last import, and GetMediaEntity supplies media
 * data from the database.
 */
using System.Linq.Expressions;
using System.Xml;
using Galvetix.Telerik.Extensions.DataObjects;
using Telerik.Windows.Documents.Model;
using System.Xml.Serialization;
using System;
using System.IO;
using Galvetix.Base.Utils;
using Galvetix.Telerik.Extensions;
using DataObjects = Galvetix.Telerik.Extensions.DataObjects;
using System.Collections.Generic;
using System.Linq;
using RadDocument = Telerik.Windows.Documents.Model.RadDocument;

namespace TelvoNex.Xaml
{
    public class RadDocumentToXml : RadDocumentToXmlBase
    {
        private readonly bool _useConfig;
        private readonly bool _downloadMedia;
        /// <summary>
        /// A provider handed in by the caller keeps the caller's folder and GUID; one created here
        /// lazily on first use is reused and gets each document's folder and GUID.
        /// </summary>
        private NsXamlFormatProvider _xamlProvider;
        /// <summary>
        /// True only when a non-null provider was passed in; passing null makes the class create
        /// its own provider.
        /// </summary>
        private readonly bool _isCallerProvider;
        /// <summary>
        /// One context per converter, shared by the topic and media queries.
        /// </summary>
        private readonly SYVORA.SmartDbContext _db;
        /// <summary>
        /// Set after each import; it stays 0 until the first import.
        /// </summary>
        private int _partId;

        public RadDocumentToXml(bool useConfig = false, bool downloadMedia = true)
        {
            _useConfig = useConfig;
            _downloadMedia = downloadMedia;
            _db = new SYVORA.SmartDbContext(useConfig);
        }

        public RadDocumentToXml(NsXamlFormatProvider xamlProvider, bool useConfig = false, bool downloadMedia = true)
        {
            _useConfig = useConfig;
            _downloadMedia = downloadMedia;
            _db = new SYVORA.SmartDbContext(useConfig);
            _xamlProvider = xamlProvider;
            _isCallerProvider = xamlProvider != null;
        }

        public string ToXmlString(SYVORA.DocFile doc, string docPath)
        {
            XmlDocument document = ToXml(doc, docPath);
            // The declaration is prepended as a literal string, with no encoding attribute.
            return @"<?xml version=""1.0""?>" + document.OuterXml;
        }

        public XmlDocument ToXml(SYVORA.DocFile doc, string docPath)
        {
            return base.ToXml(CreateRadDocument(doc, docPath));
        }

        private RadDocument CreateRadDocument(SYVORA.DocFile doc, string docPath)
        {
            RadDocument radoc;
            NsXamlFormatProvider provider = GetXamlProvider(doc, docPath);
            // The whole file is read from memory; a null FileContent makes the MemoryStream
            // constructor throw.
            using (Stream stream = new MemoryStream(doc.FileContent))
            {
                radoc = provider.Import(stream);
            }
            // Stored after the import so that the later topic query uses this document's part.
            _partId= doc.PartID;
            return radoc;
        }

        private NsXamlFormatProvider GetXamlProvider(SYVORA.DocFile doc, string docPath)
        {
            if (_isCallerProvider) return _xamlProvider;
            if (_xamlProvider == null)
            {
                _xamlProvider = new NsXamlFormatProvider
                                    {
                                        UseConfig = _useConfig,
                                        DownloadMedia = _downloadMedia
                                    };
            }
            // The provider's folder and GUID are static, so these assignments also change them for
            // every other NsXamlFormatProvider instance.
            _xamlProvider.DocumentDir = docPath;
            _xamlProvider.DocumentGuid = doc.GUID.ToString();
            return _xamlProvider;
        }

        protected override List<RadDocumentPartTopicDto> BuildTopicTree()
        {
            List<RadDocumentPartTopicDto> result = new List<RadDocumentPartTopicDto>();
            // A missing part yields an empty list rather than an error.
            var part = _db.PriemoneParts.FirstOrDefault(t => t.ID == _partId);
            if (part == null) return result;
            // The first level comes from the TopicTree1 collection of the part's TopicTree; unlike
            // deeper levels, it is not sorted here.
            result = BuildTopicTreeInternal(part.TopicTree.TopicTree1.ToList());
            return result;
        }

        private List<RadDocumentPartTopicDto> BuildTopicTreeInternal(IEnumerable<SYVORA.TopicTree> childs)
        {
            List<RadDocumentPartTopicDto> result = new List<RadDocumentPartTopicDto>();
            foreach (SYVORA.TopicTree tree in childs)
            {
                RadDocumentPartTopicDto item = new RadDocumentPartTopicDto();
                Guid guid;
                // A GuidID that cannot be parsed becomes Guid.Empty instead of failing.
                if (!Guid.TryParse(tree.GuidID, out guid))
                {
                    guid = Guid.Empty;
                }
                item.Id = tree.ID;
                item.Guid = guid;
                // Depth counts the TopicTree2 links: a topic with no TopicTree2 is level 1, and
                // one whose TopicTree2 has none is level 2.
                item.DepthLevel = GetChildDepth(1, tree);
                item.TopicHeader = tree.TopicTitle;
                item.Number = tree.TopicNumber;
                // Children are sorted by TopicNumber with its dots removed and read as a long, so
                // "1.9" becomes 19 and comes before "1.10", which becomes 110. Any other non-digit
                // character makes long.Parse throw.
                item.PartsTopics = BuildTopicTreeInternal(tree.TopicTree1.OrderBy(t => long.Parse(t.TopicNumber.Replace(".", ""))).ToList());
                result.Add(item);
            }
            return result;
        }

        private int GetChildDepth(int level,SYVORA.TopicTree tree)
        {
            if (tree.TopicTree2 != null) return GetChildDepth(level + 1, tree.TopicTree2);
            return level;
        }

        /// <summary>
        /// Returns null when the tag is not structured, its GUID cannot be parsed or no PartsMedias
        /// row matches; parse errors are swallowed, leaving Guid.Empty.
        /// </summary>
        protected override RadDocumentMediaItemDto GetMediaEntity(ImageInline image)
        {
            RadDocumentMediaTagHelper tag = RadDocumentMediaTagHelper.ToDto(image.Tag);

            Guid guid = Guid.Empty;
            if (tag != null)
            {
                try
                {
                    guid = Guid.Parse(tag.Guid);
                }
                catch
                {
                }
            }
            if (guid != Guid.Empty)
            {
                return _db.PartsMedias.Where(p => p.GUID == guid).Select(
                    p => new RadDocumentMediaItemDto
                    {
                        Id = p.ID,
                        Guid = p.GUID,
                        MediaType = p.MediaType,
                        FileName = p.FileName,
                        MediaName = p.MediaName,
                        MediaDocText = p.MediaDocText,
                        MediaDescription = p.MediaDescription,
                        ShowInWebText = p.ShowInWebText

                    }).FirstOrDefault();
            }
            return null;
        }
    }
}
