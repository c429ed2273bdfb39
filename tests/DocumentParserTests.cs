/*
 * Feeds a small in-memory XML document of three parts through XmlToHtmlParser.
 * GetDocumentContentData yields the part tree, nesting parts by parentid, while
 * GetDocumentPartsData yields a flat list with each part's decoded HTML and its media, whose URLs
 * are built from the two prefixes passed in. With a null thumbnail prefix, the media prefix is
 * read as a local folder whose thumbnail files must exist.
 */
using System.IO;
using System.Linq;
using System.Xml;
using RenraRo.DocumentParser;
using RenraRo.DocumentParser.Constants;
using Xunit;

namespace BrireVia.Tests
{
    public class DocumentParserTests
    {
        /// <summary>
        /// Part 3 has only whitespace HTML, part 2 nests under part 1, and part 1 lists its two
        /// media in reverse of their position index.
        /// </summary>
        private const string Document =
            "<root>" +
            "<part id='1' id2='' parentid='' number='1.' name='Intro'>" +
            "<html>&lt;h1&gt;Intro&lt;/h1&gt;&lt;p&gt;Text&lt;/p&gt;</html>" +
            "<ns_attributes><images>" +
            "<media id='7' guid='g2' fileName='b.png' mediaName='B' mediaPartPositionIndex='2'/>" +
            "<media id='6' guid='g1' fileName='a.png' mediaName='A' mediaDocText='Picture A' mediaShowInWebText='true' mediaPartPositionIndex='1'/>" +
            "</images></ns_attributes>" +
            "</part>" +
            "<part id='2' id2='' parentid='1' number='1.1.' name='Details'>" +
            "<html>&lt;ul&gt;&lt;li&gt;one&lt;/li&gt;&lt;/ul&gt;</html>" +
            "</part>" +
            "<part id='3' id2='' parentid='' number='2.' name='Empty'><html> </html></part>" +
            "</root>";

        private static XmlDocument Load()
        {
            var xDoc = new XmlDocument();
            xDoc.LoadXml(Document);
            return xDoc;
        }

        [Fact]
        public void Preview_builds_the_part_tree_and_the_part_html_with_media()
        {
            var xDoc = Load();
            var content = XmlToHtmlParser.GetDocumentContentData(xDoc, "doc-1");

            Assert.Equal("doc-1", content.Id);
            // Only parts with an empty parentid appear at the top level.
            Assert.Equal(new[] { "1", "3" }, content.LPart.Select(p => p.Id));
            var intro = content.LPart[0];
            Assert.True(intro.HasData);
            Assert.Equal("Details", intro.LPart.Single().Title);
            Assert.True(intro.LPart.Single().IsLastLevel);
            // HTML that is only whitespace counts as no data.
            Assert.False(content.LPart[1].HasData);

            var parts = XmlToHtmlParser.GetDocumentPartsData(xDoc, "http://media/", "http://thumb?id=");
            Assert.Equal(3, parts.Count);
            Assert.Equal("<h1>Intro</h1><p>Text</p>", parts[0].Html);
            Assert.Equal("<ul><li>one</li></ul>", parts[1].Html);
            var media = parts[0].LMedia;
            // Media come out as g1 then g2, the reverse of document order; both the position index
            // and the id put g1 first.
            Assert.Equal(new[] { "g1", "g2" }, media.Select(m => m.Id));
            // The title comes from mediaDocText when present; media B has none and falls back to
            // mediaName, as the last assertion shows.
            Assert.Equal("Picture A", media[0].Title);
            Assert.True(media[0].ShowInWebText);
            Assert.Equal(DocumentMediaTypeEnum.Image, media[0].MediaType);
            Assert.Equal("http://media/g1", media[0].Url);
            // The thumbnail URL is the thumbnail prefix, then the GUID, then a size suffix of 30.
            Assert.Equal("http://thumb?id=g1&size=30", media[0].ThumbnailUrl);
            Assert.Equal("B", media[1].Title);
        }

        [Fact]
        public void Part_lookup_by_id_returns_an_empty_part_when_none_matches()
        {
            var part = XmlToHtmlParser.GetDocumentPartData(Load(), "42", "u/", "t?");
            Assert.Null(part.Id);
            Assert.Null(part.Html);
        }

        [Fact]
        public void Local_preview_reads_thumbnails_from_the_media_folder_and_fails_without_it()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            var xDoc = Load();
            XmlToHtmlParser.GetDocumentContentData(xDoc, "preview");
            // With a null thumbnail prefix the media prefix is treated as a folder, so a folder
            // that does not exist makes the parts call throw.
            Assert.Throws<DirectoryNotFoundException>(() => XmlToHtmlParser.GetDocumentPartsData(xDoc, dir, null));

            Directory.CreateDirectory(dir);
            File.WriteAllText(dir + "g1_thmb.jpg", "");
            var media = XmlToHtmlParser.GetDocumentPartsData(xDoc, dir, null)[0].LMedia;
            // Locally the URL is the folder, the GUID and the file's extension, and the thumbnail
            // is GUID_thmb.jpg when that file exists; g2 has no such file, so its thumbnail is an
            // empty string.
            Assert.Equal(dir + "g1.png", media[0].Url);
            Assert.Equal(dir + "g1_thmb.jpg", media[0].ThumbnailUrl);
            Assert.Equal("", media[1].ThumbnailUrl);
            Directory.Delete(dir, true);
        }
    }
}
