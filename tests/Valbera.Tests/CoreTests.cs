/*
 * Tests of three parts of the core: choosing a file's type from its content against all known
 * types, checking and applying output path templates, and the licence client's answer when
 * activation is refused. WriteFile puts each file into a folder of its own.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Valbera.Core;
using Valbera.Core.PathTemplates;
using Valbera.Integration;
using Valbera.Integration.Meta;
using Valbera.Integration.Meta.FileTypeDetector;
using Valbera.License.Client;
using Xunit;

namespace Valbera.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Only a header, with no image after it; the test expects these bytes alone to make a file
        /// a png.
        /// </summary>
        private static readonly byte[] PngHeader = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0x0D, 0x49, 0x48, 0x44, 0x52 };

        private static FileInfo WriteFile(string name, byte[] content)
        {
            var path = Path.Combine(TestEnvironment.NewFolder(), name);
            File.WriteAllBytes(path, content);
            return new FileInfo(path);
        }

        [Fact]
        public async Task ContentDecidesTheTypeOfAFileWithAWrongOrNoExtension()
        {
            var fileTypes = FileTypes.List.Value.Values.ToList();

            // A PNG named .jpg is a PNG (the GUI's GetBestMatch).
            Assert.Equal("png", (await FileTypeDetector.GetBestMatch(WriteFile("photo.jpg", PngHeader), fileTypes))?.Id);

            // Without an extension the CLI takes the one type that matches in full.
            var text = WriteFile("notes", System.Text.Encoding.UTF8.GetBytes("Hello\r\nworld\r\n"));
            // Only matches at 100 percent count here; plain text with CRLF line ends is expected
            // to give exactly one, txt.
            var full = (await FileTypeDetector.MatchFileTypes(text, fileTypes)).Where(m => m.Match.DefinitionMatchPercentage == 100).ToList();
            Assert.Equal("txt", Assert.Single(full).FileType.Id);

            // A GIF header cut short matches only in part, and binary data is not text.
            var partialGif = await FileTypeDetector.MatchFileTypes(WriteFile("cut", new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x00 }), fileTypes);
            Assert.Equal(50, Assert.Single(partialGif).Match.DefinitionMatchPercentage);
            // A 50 percent match on its own is not enough for GetBestMatch, which gives null.
            Assert.Null(await FileTypeDetector.GetBestMatch(WriteFile("cut", new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x00 }), fileTypes));

            // Plain text does not overrule an extension of another type.
            Assert.Null(await FileTypeDetector.GetBestMatch(WriteFile("table.csv", System.Text.Encoding.UTF8.GetBytes("a;b\n1;2\n")), fileTypes));
        }

        /// <summary>
        /// The cases expect token names to match whatever their case. They reject an unknown token,
        /// a path that goes up with "..", a rooted path, a "?" and an empty template.
        /// </summary>
        [Theory]
        [InlineData("<filename>.<extension>", true)]
        [InlineData("<Name>.<Extension>", false)]
        [InlineData("..\\<FileName>.<Extension>", false)]
        [InlineData("/out/<FileName>.<Extension>", false)]
        [InlineData("<FileName>?.<Extension>", false)]
        [InlineData("", false)]
        public void PathTemplateIsValidated(string template, bool valid)
        {
            Assert.Equal(valid, new PathTemplateParser().Validate(template));
        }

        [Fact]
        public void ParsedPathTemplateGivesTheRelativeOutputPath()
        {
            var template = new PathTemplateParser().Parse("<Folder>\\<FileName>-small.<Extension>");
            var input = new FileInput(Path.Combine(TestEnvironment.AppData, "photo.png"), "png", "holiday\\day1");
            // Trace: input photo.png with folder part holiday\day1 and extension jpg gives
            // holiday/day1/photo-small.jpg, with the given extension replacing the input's.
            Assert.Equal(Path.Combine("holiday", "day1", "photo-small.jpg"), template.Format(input, "jpg"));
            // Without a folder the path has no empty folder name.
            Assert.Equal("photo-small.jpg", template.Format(new FileInput(input.Path, "png", null), "jpg"));
            // Parse throws on an unknown token, where Validate only returns false.
            Assert.Throws<ArgumentException>(() => new PathTemplateParser().Parse("<Nope>"));
        }

        [Fact]
        public async Task RefusedActivationReachesTheCallerAndStoresNothing()
        {
            // Expects no stored activation at the start; the refusal must arrive as an
            // ApiException of type ServiceUnavailable and leave the program not activated.
            Assert.Null(SettingsHelper.Activation);
            // The CLI's check: VerifyRegistrationAsync(await GetOrRequestActivationId()).
            var ex = await Assert.ThrowsAsync<ApiException>(async () => await ActivationHelper.VerifyRegistrationAsync(await ActivationHelper.GetOrRequestActivationId()));
            Assert.Equal(ApiExceptionType.ServiceUnavailable, ex.Type);
            Assert.False(SettingsHelper.IsActivated());
        }
    }
}
