using Galvetix.Telerik.Extensions.DataObjects;
using Xunit;

namespace BrireVia.Tests
{
    // Only 004's data objects: its Telerik-typed code needs WPF, which Mono lacks.
    public class TelerikExtensionsTests
    {
        [Fact]
        public void MediaTag_RoundTripsThroughTheStoredJsonForm()
        {
            var tag = new RadDocumentMediaTagHelper("a1b2c3", "v", true).ToString();

            Assert.Equal("{}{'Guid':'a1b2c3','Type':'v','IsThumbnail':true}", tag);
            var back = RadDocumentMediaTagHelper.ToDto(tag);
            Assert.Equal("a1b2c3", back.Guid);
            Assert.Equal("v", back.Type);
            Assert.True(back.IsThumbnail);
            Assert.Equal("a1b2c3_thmb", back.FileName());
        }

        [Fact]
        public void MediaTag_ToDto_ReadsUnprefixedJsonAndGivesNullForOtherTags()
        {
            Assert.Equal("g", RadDocumentMediaTagHelper.ToDto("{'Guid':'g','Type':'a'}").Guid);
            // Older documents tag images with a bare GUID; callers fall back to the raw tag on null.
            Assert.Null(RadDocumentMediaTagHelper.ToDto("5f0e4c1a-0000-4000-8000-000000000001"));
        }
    }
}
