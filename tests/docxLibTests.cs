/*
 * Tests each public call of docxLib by writing a report into a temporary directory, reopening the
 * file read-only with the Open XML SDK and checking the body. The checks cover the header pairs of
 * "File" and "Time" paragraphs, the altChunk parts with their content types and stored bytes, the
 * picture drawing with its size, and the section page size, orientation and margins. xUnit builds
 * a new instance for each test, so every test gets its own directory, and Dispose deletes it
 * recursively. The helpers compare texts and part bytes so that each test reads as one expected
 * layout.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FendeNia;
using Xunit;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;

public class docxLibTests : IDisposable
{
    /// <summary>
    /// Two inputs are used: the HTML chunk should be stored as text/html, and the RTF one as
    /// application/rtf.
    /// </summary>
    static readonly byte[] Html = Encoding.UTF8.GetBytes("<html><body><p>BMI 22.9</p></body></html>");
    static readonly byte[] Rtf = Encoding.ASCII.GetBytes(@"{\rtf1\ansi GFR 92\par}");
    // A 1 x 1 PNG.
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");

    /// <summary>
    /// Because the field initializer runs per instance, each test writes report.docx in a directory
    /// no other test shares.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("docxLib").FullName;
    readonly string doc;

    public docxLibTests() { doc = Path.Combine(dir, "report.docx"); }

    public void Dispose() { Directory.Delete(dir, true); }

    /// <summary>
    /// Collects every Text element in document order, so a header paragraph with runs "File" and ":
    /// name" yields exactly those two strings.
    /// </summary>
    static string[] Texts(OpenXmlElement e) { return e.Descendants<Text>().Select(t => t.Text).ToArray(); }

    /// <summary>
    /// A header is two paragraphs, and each holds its label and its ": "-prefixed value in separate
    /// Text elements.
    /// </summary>
    static void AssertHeader(OpenXmlElement file, OpenXmlElement time, string name, string date)
    {
        Assert.Equal(new[] { "File", ": " + name }, Texts(file));
        Assert.Equal(new[] { "Time", ": " + date }, Texts(time));
    }

    /// <summary>
    /// Resolves the relationship id to its part and copies the whole stream, so the stored bytes
    /// can be compared with the input byte for byte.
    /// </summary>
    static byte[] PartBytes(MainDocumentPart main, string id)
    {
        using (var ms = new MemoryStream())
        using (var s = main.GetPartById(id).GetStream())
        {
            s.CopyTo(ms);
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Sizes are in twentieths of a point, and US Letter is 8.5 x 1440 = 12240 by 11 x 1440 =
    /// 15840; the landscape case expects the same two numbers swapped.
    /// </summary>
    [Theory]
    [InlineData(false, 12240u, 15840u)]
    [InlineData(true, 15840u, 12240u)]
    public void CreateWritesLetterPageHeaderAndHtmlChunk(bool landscape, uint width, uint height)
    {
        Assert.True(docxLib.docxCreateFromHTML(doc, Html, "bmi.mcf", "2026-12-13 10:00", landscape));

        using (var d = WordprocessingDocument.Open(doc, false))
        {
            var main = d.MainDocumentPart;
            var body = main.Document.Body;
            // The first paragraph holds only the _GoBack bookmark, so the header paragraphs are at
            // indexes 1 and 2.
            Assert.Equal("_GoBack", body.Elements<Paragraph>().First().GetFirstChild<BookmarkStart>().Name);
            var size = body.GetFirstChild<SectionProperties>().GetFirstChild<PageSize>();
            Assert.Equal(width, size.Width.Value);
            Assert.Equal(height, size.Height.Value);
            // Portrait leaves Orient unset, so null is expected rather than Portrait.
            Assert.Equal(landscape ? PageOrientationValues.Landscape : (PageOrientationValues?)null, size.Orient?.Value);

            var paragraphs = body.Elements<Paragraph>().ToArray();
            AssertHeader(paragraphs[1], paragraphs[2], "bmi.mcf", "2026-12-13 10:00");
            var altChunk = body.Elements<AltChunk>().Single();
            // The chunk must come directly after the Time paragraph.
            Assert.Same(paragraphs[2], altChunk.PreviousSibling());
            var part = main.GetPartById(altChunk.Id);
            Assert.Equal("text/html", part.ContentType);
            Assert.Equal(Html, PartBytes(main, altChunk.Id));
        }
    }

    [Fact]
    public void CreateWithoutDateHasNoHeaderAndRtfGetsParagraphBeforeChunk()
    {
        // An empty date string means no header is written, so the body should contain no Text at
        // all.
        Assert.True(docxLib.docxCreateFromHTML(doc, Rtf, "gfr.mcf", "", false));

        using (var d = WordprocessingDocument.Open(doc, false))
        {
            var main = d.MainDocumentPart;
            var body = main.Document.Body;
            Assert.Empty(body.Descendants<Text>());
            var altChunk = body.Elements<AltChunk>().Single();
            // Even without a header, some paragraph precedes the RTF chunk, and it is not the
            // bookmark paragraph.
            var before = Assert.IsType<Paragraph>(altChunk.PreviousSibling());
            Assert.Empty(before.Descendants<BookmarkStart>());
            Assert.Equal("application/rtf", main.GetPartById(altChunk.Id).ContentType);
            Assert.Equal(Rtf, PartBytes(main, altChunk.Id));
        }
    }

    [Fact]
    public void AppendAddsHeaderAndChunkAfterTheFirst()
    {
        Assert.True(docxLib.docxCreateFromHTML(doc, Html, "bmi.mcf", "first", false));
        byte[] second = Encoding.UTF8.GetBytes("<p>second</p>");
        Assert.True(docxLib.docxAppendHTML(doc, second, "bmi2.mcf", "second"));

        using (var d = WordprocessingDocument.Open(doc, false))
        {
            var main = d.MainDocumentPart;
            var chunks = main.Document.Body.Elements<AltChunk>().ToArray();
            Assert.Equal(2, chunks.Length);
            Assert.Equal(Html, PartBytes(main, chunks[0].Id));
            Assert.Equal(second, PartBytes(main, chunks[1].Id));
            // The siblings between the two chunks must be exactly the header that the append
            // wrote.
            var between = chunks[0].ElementsAfter().TakeWhile(e => e != chunks[1]).ToArray();
            Assert.Equal(2, between.Length);
            AssertHeader(between[0], between[1], "bmi2.mcf", "second");
        }
        // Appending to a file that does not exist returns false rather than throwing.
        Assert.False(docxLib.docxAppendHTML(Path.Combine(dir, "missing.docx"), Html, "x", "y"));
    }

    [Fact]
    public void InsertPictureAddsImagePartHeaderTitleAndExtent()
    {
        Assert.True(docxLib.docxCreateFromHTML(doc, Html, "bmi.mcf", "", false));
        string png = Path.Combine(dir, "chart.png");
        File.WriteAllBytes(png, Png);
        Assert.True(docxLib.docxInsertPicture(doc, png, Encoding.UTF8.GetBytes("<p>chart</p>"), 100, 50, "chart.png", "now"));

        using (var d = WordprocessingDocument.Open(doc, false))
        {
            var main = d.MainDocumentPart;
            var body = main.Document.Body;
            var last = body.Elements<Paragraph>().Last();
            var extent = last.Descendants<DW.Extent>().Single();
            // 100 x 9525 = 952500 and 50 x 9525 = 476250, so each unit of width or height becomes
            // 9525 EMU (914400 per inch divided by 96).
            Assert.Equal(952500L, extent.Cx.Value);
            Assert.Equal(476250L, extent.Cy.Value);
            string embed = last.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().Single().Embed;
            Assert.Equal(Png, PartBytes(main, embed));
            // The expected order is File, Time, the title chunk, and then the picture paragraph
            // last in the body.
            var title = Assert.IsType<AltChunk>(last.PreviousSibling());
            Assert.Equal("<p>chart</p>", Encoding.UTF8.GetString(PartBytes(main, title.Id)));
            AssertHeader(title.PreviousSibling().PreviousSibling(), title.PreviousSibling(), "chart.png", "now");
        }
        // A missing picture file gives false.
        Assert.False(docxLib.docxInsertPicture(doc, Path.Combine(dir, "missing.png"), new byte[0], 10, 10, "x", ""));
    }

    [Fact]
    public void SectionBreakStartsNewPageSectionOfAskedOrientation()
    {
        Assert.True(docxLib.docxCreateFromHTML(doc, Html, "bmi.mcf", "", false));
        Assert.True(docxLib.docxInsertSectionBreak(doc, true));

        using (var d = WordprocessingDocument.Open(doc, false))
        {
            var body = d.MainDocumentPart.Document.Body;
            // The body's final sectPr describes the new landscape section, and the paragraph
            // before it closes the earlier section with a next-page break.
            var last = Assert.IsType<SectionProperties>(body.LastChild);
            Assert.Equal(PageOrientationValues.Landscape, last.GetFirstChild<PageSize>().Orient.Value);
            // Schema order: the page margins follow the page size, ahead of the columns and grid.
            Assert.IsType<PageMargin>(last.GetFirstChild<PageSize>().NextSibling());
            var breakParagraph = Assert.IsType<Paragraph>(last.PreviousSibling());
            var type = breakParagraph.ParagraphProperties.GetFirstChild<SectionProperties>().GetFirstChild<SectionType>();
            Assert.Equal(SectionMarkValues.NextPage, type.Val.Value);
        }
    }

    [Fact]
    public void SetPrintOrientationSwapsSizeAndRotatesMarginsOnce()
    {
        // The document is created in landscape and then given four distinct margins, so that any
        // rotation can be seen in which value lands where.
        Assert.True(docxLib.docxCreateFromHTML(doc, Html, "bmi.mcf", "", true));
        using (var d = WordprocessingDocument.Open(doc, true))
        {
            var margin = d.MainDocumentPart.Document.Body.Descendants<PageMargin>().Single();
            // These edits are saved when the editable document is disposed, before the orientation
            // call reopens the file.
            margin.Top = 1440; margin.Bottom = 720; margin.Left = 1800U; margin.Right = 1080U;
        }

        // The second pass sets the same orientation again and must change nothing: top takes the
        // old left (1800), bottom the old right (1080), left the old bottom (720), and right the
        // old top (1440).
        for (int i = 0; i < 2; i++)
        {
            Assert.True(docxLib.docxSetPrintOrientation(doc, PageOrientationValues.Portrait));
            using (var d = WordprocessingDocument.Open(doc, false))
            {
                var sectPr = d.MainDocumentPart.Document.Body.GetFirstChild<SectionProperties>();
                var size = sectPr.GetFirstChild<PageSize>();
                Assert.Equal(PageOrientationValues.Portrait, size.Orient.Value);
                Assert.Equal(12240u, size.Width.Value);
                Assert.Equal(15840u, size.Height.Value);
                var margin = sectPr.GetFirstChild<PageMargin>();
                Assert.Equal(new long[] { 1800, 1080, 720, 1440 }, new long[] { margin.Top.Value, margin.Bottom.Value, margin.Left.Value, margin.Right.Value });
            }
        }
    }
}
