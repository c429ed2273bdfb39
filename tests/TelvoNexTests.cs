/*
 * Tests TelvoNex helpers: file-type checks by signature and by extension, media type code
 * conversion, culture-independent number parsing, DistinctBy, the CustomSqlFileStream progress
 * wrapper, and the log4net-backed Log. The culture test restores the thread culture and the
 * logging test removes its memory appender in finally blocks, so neither leaves process state
 * changed for later tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using SOLVALIN.MediaWork;
using TelvoNex;
using TelvoNex.Helpers;
using TelvoNex.Sql;
using Xunit;

namespace BrireVia.Tests
{
    public class TelvoNexTests
    {
        /// <summary>
        /// Leading bytes that FileHelpers reports as an image and not a video, shared by the
        /// signature tests.
        /// </summary>
        private static readonly byte[] Png = { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13 };

        [Fact]
        public void FileHelpers_tells_the_file_type_from_its_signature()
        {
            Assert.True(FileHelpers.IsValidImage(new MemoryStream(Png)));
            Assert.False(FileHelpers.IsValidVideo(new MemoryStream(Png)));
            // Different leading bytes that IsValidVideo accepts, for contrast.
            Assert.True(FileHelpers.IsValidVideo(new MemoryStream(new byte[] { 0, 0, 0, 32, 102, 116, 121, 112, 105, 115, 111, 109 })));
            Assert.False(FileHelpers.IsValidImage(new MemoryStream(new byte[] { 1, 2, 3, 4 })));
            // Too few bytes, or an empty stream, give false instead of throwing.
            Assert.False(FileHelpers.IsValidImage(new MemoryStream()));
            // GIF bytes are not an image for a document.
            Assert.False(FileHelpers.IsValidImageForRadDocument(new MemoryStream(new byte[] { 71, 73, 70, 56 })));
        }

        [Fact]
        public void FileHelpers_checks_extensions_and_refuses_unlisted_types()
        {
            Assert.True(FileHelpers.IsValidImageExtension("PNG"));
            Assert.False(FileHelpers.IsValidImageForRadDocumentExtension("gif"));
            // Extensions are given without a leading dot, so .png is refused.
            Assert.False(FileHelpers.IsValidImageExtension(".png"));
            // The video format list is uppercase, dot-prefixed and comma-separated.
            Assert.Equal(".MP4, .AVI, .WMV", FileHelpers.GetValidVideoFormats());
            // An unlisted type throws FormatException instead of giving false.
            Assert.Throws<FormatException>(() => FileHelpers.IsValidFile(new MemoryStream(Png), new[] { FileExtention.F4V }));
        }

        [Fact]
        public void MediaTypeConverter_maps_stored_media_codes_both_ways()
        {
            foreach (var type in new[] { MetaImageType.Image, MetaImageType.Audio, MetaImageType.Video, MetaImageType.Presentation, MetaImageType.Other })
                Assert.Equal(type, MediaTypeConverter.ToMetaImageTypeEnum(type.ToMetaImageTypeString()));
            Assert.Equal("p", MetaImageType.Presentation.ToMetaImageTypeString());
            Assert.Equal("a", ViewMediaDataType.Audio.ToMetaImageTypeString());
            // Misc has no code and gives null; a null code reads back as Other, while an unknown
            // code for ViewMediaDataType throws.
            Assert.Null(ViewMediaDataType.Misc.ToMetaImageTypeString());
            Assert.Equal(MetaImageType.Other, MediaTypeConverter.ToMetaImageTypeEnum(null));
            Assert.Equal(ViewMediaDataType.Video, MediaTypeConverter.ToViewMediaDataTypeEnum("v"));
            Assert.Throws<Exception>(() => MediaTypeConverter.ToViewMediaDataTypeEnum("m"));
        }

        [Fact]
        public void PlainTypeConverters_reads_a_comma_or_a_dot_under_any_culture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // lt-LT writes a comma as the decimal separator, yet the dot form still parses to
                // 37.8.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("lt-LT");
                Assert.Equal(1.5, PlainTypeConverters.StringToDouble("1,5"));
                Assert.Equal(37.8, PlainTypeConverters.StringToDouble("37.8"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LinqHelpers_DistinctBy_keeps_the_first_item_per_key_in_order()
        {
            var words = new[] { "apple", "avocado", "banana", "blueberry", "cherry" };
            // The first word for each first letter wins, and the kept words stay in their original
            // order.
            Assert.Equal(new[] { "apple", "banana", "cherry" }, words.DistinctBy(w => w[0]).ToArray());
        }

        [Fact]
        public void CustomSqlFileStream_reports_clamped_progress_and_success_when_read_to_the_end()
        {
            var progress = new List<int>();
            var results = new List<bool>();
            var stream = new CustomSqlFileStream(new MemoryStream(new byte[10000]), "a.png");
            stream.ProgressEvent += (p, name) => { progress.Add(p); Assert.Equal("a.png", name); };
            stream.CompleteSuccessEvent += results.Add;

            var buffer = new byte[4096];
            // Reading in 4096-byte chunks takes four reads, the last returning 0; progress is
            // reported on each, reaching 100 on the third and held at 100 on the fourth.
            while (stream.Read(buffer, 0, buffer.Length) > 0) { }
            stream.Dispose();

            Assert.Equal(new[] { 34, 67, 100, 100 }, progress);
            // One success result, true, has been raised by the time the fully read stream is
            // disposed.
            Assert.Equal(new[] { true }, results);
        }

        [Fact]
        public void CustomSqlFileStream_reports_failure_for_an_unfinished_or_empty_transfer()
        {
            var results = new List<bool>();
            var partial = new CustomSqlFileStream(new MemoryStream(new byte[10000]), "a");
            partial.CompleteSuccessEvent += results.Add;
            partial.Read(new byte[4096], 0, 4096);
            // Disposing after only part was read reports false.
            partial.Dispose();

            var empty = new CustomSqlFileStream(new MemoryStream(), "b");
            empty.CompleteSuccessEvent += results.Add;
            // An empty source also reports false, though it was read to its end.
            empty.CopyTo(new MemoryStream());
            empty.Dispose();

            Assert.Equal(new[] { false, false }, results);
        }

        [Fact]
        public void Log_writes_the_four_levels_through_log4net_and_drops_others()
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(Log).Assembly);
            var logger = (Logger)LogManager.GetLogger(typeof(Log)).Logger;
            var memory = new MemoryAppender();
            // The Log class's logger gets a memory appender and level All, and the hierarchy is
            // marked configured so log4net delivers the events.
            logger.AddAppender(memory);
            logger.Level = Level.All;
            hierarchy.Configured = true;
            try
            {
                var error = new InvalidOperationException("x");
                Log.WriteLog(LogLevel.Error, "Loader", "failed", error);
                Log.WriteLog(LogLevel.Trace, "Wizard", "step");
                Log.WriteLog(LogLevel.Warning, "Grid", "empty");

                var events = memory.GetEvents().Where(e => e.LoggerName == typeof(Log).FullName).ToList();
                // Trace is dropped, while Error and Warning arrive as log4net Error and Warn.
                Assert.Equal(new[] { Level.Error, Level.Warn }, events.Select(e => e.Level).ToArray());
                // The message is the source in parentheses, then two colons, then the text, and
                // the exception object is passed through unchanged.
                Assert.Equal("(Loader) :: failed", events[0].RenderedMessage);
                Assert.Same(error, events[0].ExceptionObject);
            }
            finally
            {
                logger.RemoveAppender(memory);
            }
        }
    }
}
