using System;
using System.Linq;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Drawing.Wordprocessing;
using DocumentFormat.OpenXml.Drawing.Pictures;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace FendeNia
{
    /// <summary>
    /// Every public method catches all exceptions and returns false instead, so callers learn only
    /// success or failure.
    /// </summary>
    public class docxLib
    {
        /// <summary>
        /// Inserts an image to the end of the given document, with optional medical calculator info
        /// </summary>
        public static bool docxInsertPicture(string document, String imgfileName, byte[] imagetitle, int dx, int dy, string medcalcfilename, string datestring)
        {
            try
            {
                // The document must already exist; Open does not create it.
                using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(document, true))
                {
                    // Add the image to the body for a new paragraph 
                    // Assign a unique Relationship ID  for the image with a Part Type of image

                    // Add the image to the body at the end for a new paragraph
                    MainDocumentPart mainPart = wordDoc.MainDocumentPart;
                    // The part is always typed as PNG, whatever format the file on disk has.
                    ImagePart imagePart = mainPart.AddImagePart(ImagePartType.Png);

                    // Use a stream to read the .png from disk 
                    using (FileStream stream = new FileStream(imgfileName, FileMode.Open))
                    {
                        // Feed the given stream to the new image file
                        imagePart.FeedData(stream);
                    }

                    // The header, the HTML title and then the picture are appended in this order,
                    // so each appears below the one before. A null date string or title throws and
                    // false is returned.
                    if (datestring.Length > 0)
                    {
                        // Add the title to the body above the image
                        docxLib.AddSeparatorToBody(wordDoc.MainDocumentPart.Document.Body, medcalcfilename, datestring);
                    }

                    if (imagetitle.Length > 0)
                    {
                        // Convert the HTML image description to an alternative format part (chunk) and add to the body
                        docxLib.docxAppendHTMLtoBody(wordDoc.MainDocumentPart, imagetitle);
                    }

                    // Add the given image to the document
                    AddImageToBody(wordDoc, mainPart.GetIdOfPart(imagePart), toEMU(dx), toEMU(dy));
                }
                // There is no explicit Save; the changes are written when the document is disposed
                // at the end of the using block.
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static long toEMU(int x)
        {
            // Converts pixels at 96 per inch to EMUs at 914400 per inch, so one pixel is exactly
            // 9525 EMU and 100 px gives 952500. The 914400L makes the product a long before the
            // division; in int it would overflow above about 2348 px.
            return (x * 914400L/96L);
        }

        private static bool AddImageToBody(WordprocessingDocument wordDoc, string relationshipId, long dx, long dy)
        {
            try
            {
                // Define the reference of the image.
                // The image will resize to fit the space indicated in the Extents class here.
                var element = new Drawing(
                    new DW.Inline(
                        new DW.Extent() { Cx = dx, Cy = dy },
                        new DW.EffectExtent()
                        {
                            LeftEdge = 0L,
                            TopEdge = 0L,
                            RightEdge = 0L,
                            BottomEdge = 0L
                        },
                        new DW.DocProperties()
                        {
                            Id = (UInt32Value)1U,
                            Name = "Picture 1"
                        },
                        new DW.NonVisualGraphicFrameDrawingProperties(
                            new A.GraphicFrameLocks() { NoChangeAspect = true }),
                        new A.Graphic(
                            new A.GraphicData(
                                new PIC.Picture(
                                    new PIC.NonVisualPictureProperties(
                                        new PIC.NonVisualDrawingProperties()
                                        {
                                            Id = (UInt32Value)0U,
                                            Name = "New Bitmap Image.png"
                                        },
                                        new PIC.NonVisualPictureDrawingProperties()),
                                    new PIC.BlipFill(
                                        new A.Blip(
                                            new A.BlipExtensionList(
                                                new A.BlipExtension()
                                                {
                                                    Uri =
                                                        "{28A0092B-C50C-407E-A947-70E740481C1C}"
                                                })
                                        )
                                        {
                                            // Links the picture to its image part. The id must
                                            // come from GetIdOfPart on the same main part, or the
                                            // picture shows as missing.
                                            Embed = relationshipId,
                                            CompressionState =
                                            A.BlipCompressionValues.Print
                                        },
                                        new A.Stretch(
                                            new A.FillRectangle())),
                                    new PIC.ShapeProperties(
                                        new A.Transform2D(
                                            new A.Offset() { X = 0L, Y = 0L },
                                            new A.Extents() { Cx = dx, Cy = dy }),
                                        new A.PresetGeometry(
                                            new A.AdjustValueList()
                                        )
                                        { Preset = A.ShapeTypeValues.Rectangle }))
                            )
                            { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })
                    )
                    {
                        DistanceFromTop = (UInt32Value)0U,
                        DistanceFromBottom = (UInt32Value)0U,
                        DistanceFromLeft = (UInt32Value)0U,
                        DistanceFromRight = (UInt32Value)0U,
                        EditId = "50D07946"
                    });

                // Append the reference to body, the element should be in a Run.
                wordDoc.MainDocumentPart.Document.Body.AppendChild(new Paragraph(new Run(element)));
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Builds page settings for US Letter with one inch margins. Values are in twentieths of a
        /// point: 12240 by 15840 is 8.5 by 11 in, 1440 is 1 in, and 708 is about 0.49 in for the
        /// header and footer distance.
        /// </summary>
        public static SectionProperties GenerateSectionProperties(bool landscape)
        {
            // Each call returns a new element, so the result can be appended to only one parent.
            SectionProperties sectionProperties1 = new SectionProperties() { RsidR = "0001263F", RsidSect = "0001263F" };
            PageSize pageSize1;
            if (landscape)
            {
                // Landscape swaps width and height and must also set Orient. Portrait leaves
                // Orient out, which reads as portrait.
                pageSize1 = new PageSize() { Width = (UInt32Value)15840U, Height = (UInt32Value)12240U, Orient = PageOrientationValues.Landscape };
            }
            else
            {
                pageSize1 = new PageSize() { Width = (UInt32Value)12240U, Height = (UInt32Value)15840U };
            }

            PageMargin pageMargin1 = new PageMargin() { Top = 1440, Right = (UInt32Value)1440U, Bottom = 1440, Left = (UInt32Value)1440U, Header = (UInt32Value)708U, Footer = (UInt32Value)708U, Gutter = (UInt32Value)0U };
            Columns columns1 = new Columns() { Space = "708" };
            DocGrid docGrid1 = new DocGrid() { LinePitch = 360 };

            sectionProperties1.Append(pageSize1);
            sectionProperties1.Append(pageMargin1);
            sectionProperties1.Append(columns1);
            sectionProperties1.Append(docGrid1);
            return sectionProperties1;
        }

        /// <summary>
        /// Creates a new DOCX file in letter format, and optional medical calculator info
        /// </summary>
        public static bool docxCreateFromHTML(string DOCXfileName, byte[] HTMLBodyText, string medcalcfilename, string datestring, bool landscape)
        {
            try
            {
                // Create replaces any existing file of that name.
                using (WordprocessingDocument wordProcDoc = WordprocessingDocument.Create(DOCXfileName, WordprocessingDocumentType.Document))
                {
                    // Make the new document  
                    MainDocumentPart mainDocPart = wordProcDoc.AddMainDocumentPart();

                    // Every prefix listed as Ignorable must also be declared below, otherwise the
                    // file is invalid. Readers that do not know these prefixes skip their content.
                    Document mainDoc = new Document() { MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = "w14 w15 wp14" } };
                    mainDoc.AddNamespaceDeclaration("wpc", "http://schemas.microsoft.com/office/word/2010/wordprocessingCanvas");
                    mainDoc.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
                    mainDoc.AddNamespaceDeclaration("o", "urn:schemas-microsoft-com:office:office");
                    mainDoc.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
                    mainDoc.AddNamespaceDeclaration("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
                    mainDoc.AddNamespaceDeclaration("v", "urn:schemas-microsoft-com:vml");
                    mainDoc.AddNamespaceDeclaration("wp14", "http://schemas.microsoft.com/office/word/2010/wordprocessingDrawing");
                    mainDoc.AddNamespaceDeclaration("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");
                    mainDoc.AddNamespaceDeclaration("w10", "urn:schemas-microsoft-com:office:word");
                    mainDoc.AddNamespaceDeclaration("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                    mainDoc.AddNamespaceDeclaration("w14", "http://schemas.microsoft.com/office/word/2010/wordml");
                    mainDoc.AddNamespaceDeclaration("w15", "http://schemas.microsoft.com/office/word/2012/wordml");
                    mainDoc.AddNamespaceDeclaration("wpg", "http://schemas.microsoft.com/office/word/2010/wordprocessingGroup");
                    mainDoc.AddNamespaceDeclaration("wpi", "http://schemas.microsoft.com/office/word/2010/wordprocessingInk");
                    mainDoc.AddNamespaceDeclaration("wne", "http://schemas.microsoft.com/office/word/2006/wordml");
                    mainDoc.AddNamespaceDeclaration("wps", "http://schemas.microsoft.com/office/word/2010/wordprocessingShape");
                    
                    Body docBody = new Body();

                    // We must define a section in the body, WORD requires it even though we're not using anything in particular
                    Paragraph mainParagraph = new Paragraph() { RsidParagraphAddition = "00F04347", RsidRunAdditionDefault = "0001263F" };
                    BookmarkStart bookmarkStart1 = new BookmarkStart() { Name = "_GoBack", Id = "0" };
                    BookmarkEnd bookmarkEnd1 = new BookmarkEnd() { Id = "0" };

                    mainParagraph.Append(bookmarkStart1);
                    mainParagraph.Append(bookmarkEnd1);

                    // Create section properties that determine page formatting (letter, portrait or landscape)
                    SectionProperties sectionProperties1 = GenerateSectionProperties(landscape);

                    docBody.Append(mainParagraph);
                    docBody.Append(sectionProperties1);

                    mainDoc.Append(docBody);

                    // Create the document style parts. The style definitions are a necessary format for
                    // a document to work properly. They can simply be empty or you can include a series
                    // of styles that you want to have available in your final document. Here we will 
                    // set up the style part to contain a style definition for a Heading1 element.
                    StyleDefinitionsPart stylesDefPart = mainDocPart.AddNewPart<StyleDefinitionsPart>();
                    Styles styles1 = new Styles();

                    Style style1 = new Style() { Type = StyleValues.Paragraph, StyleId = "Heading1" };
                    StyleName styleName1 = new StyleName() { Val = "heading 1" };
                    BasedOn basedOn1 = new BasedOn() { Val = "Normal" };
                    NextParagraphStyle nextParagraphStyle1 = new NextParagraphStyle() { Val = "Normal" };
                    LinkedStyle linkedStyle1 = new LinkedStyle() { Val = "Heading1Char" };
                    UIPriority uIPriority1 = new UIPriority() { Val = 9 };
                    PrimaryStyle primaryStyle1 = new PrimaryStyle();
                    Rsid rsid1 = new Rsid() { Val = "001776C2" };

                    StyleParagraphProperties styleParagraphProperties1 = new StyleParagraphProperties();
                    KeepNext keepNext1 = new KeepNext();
                    KeepLines keepLines1 = new KeepLines();
                    // Spacing is in twentieths of a point: 4 pt before and 12 pt after each
                    // Heading1 paragraph.
                    SpacingBetweenLines spacingBetweenLines1 = new SpacingBetweenLines() { Before = "80", After = "240", LineRule = LineSpacingRuleValues.Auto };
                    OutlineLevel outlineLevel1 = new OutlineLevel() { Val = 0 };

                    styleParagraphProperties1.Append(keepNext1);
                    styleParagraphProperties1.Append(keepLines1);
                    styleParagraphProperties1.Append(spacingBetweenLines1);
                    styleParagraphProperties1.Append(outlineLevel1);

                    StyleRunProperties styleRunProperties1 = new StyleRunProperties();
                    styleRunProperties1.Append(new Bold());

                    style1.Append(styleName1);
                    style1.Append(basedOn1);
                    style1.Append(nextParagraphStyle1);
                    style1.Append(linkedStyle1);
                    style1.Append(uIPriority1);
                    style1.Append(primaryStyle1);
                    style1.Append(rsid1);
                    style1.Append(styleParagraphProperties1);
                    style1.Append(styleRunProperties1);

                    styles1.Append(style1);

                    // All done, now save the style definitions part
                    styles1.Save(stylesDefPart);

                    // save the new document with its main documentPart data
                    mainDocPart.Document = mainDoc;
                    // The document must be attached to the main part before this point, since the
                    // header and chunk are reached through wordProcDoc.MainDocumentPart.Document.
                    if (datestring.Length > 0)
                    {
                        // Add the title to the body
                        AddSeparatorToBody(wordProcDoc.MainDocumentPart.Document.Body, medcalcfilename, datestring);
                    }
                    // An empty text leaves the document with only the header, if any. A null text
                    // or date string throws and the method returns false.
                    if (HTMLBodyText.Length > 0)
                    {
                        // Convert the HTML body text to an alternative format part (chunk) and add to the body
                        docxAppendHTMLtoBody(wordProcDoc.MainDocumentPart, HTMLBodyText);
                    }

                    mainDocPart.Document.Save();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }       
        
        public static bool docxAppendHTML(string DOCXfileName, byte[] HTMLBodyText, string medcalcfilename, string datestring)
        {
            try
            {
                // Only the explicit Save below writes, so a failed append leaves the file as it was.
                using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(DOCXfileName, true, new OpenSettings() { AutoSave = false }))
                {
                    MainDocumentPart mainDocPart = wordDoc.MainDocumentPart;

                    // A null date string throws and the method returns false.
                    if (datestring.Length > 0)
                    {
                        // Add the title to the body
                        docxLib.AddSeparatorToBody(wordDoc.MainDocumentPart.Document.Body, medcalcfilename, datestring);
                    }
                    // Convert the HTML body text to an alternative format part (chunk) and add to the body
                    if (!docxAppendHTMLtoBody(mainDocPart, HTMLBodyText))
                        return false;

                    mainDocPart.Document.Save();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        public static bool docxAppendHTMLtoBody(MainDocumentPart mainDocPart, byte[] HTMLBodyText)
        {
            try
            {
                // Insert the HTML image description into the DOCX document
                Guid guid = Guid.NewGuid();
                String guidString = guid.ToString("N");
                // "N" gives 32 hex digits with no dashes. The "iD" prefix makes the id start with
                // a letter, as relationship ids require, and the GUID keeps it distinct from
                // chunks added earlier to the same document.
                guidString = guidString.Insert(0, "iD");

                Body docBody = mainDocPart.Document.Body;

                AlternativeFormatImportPart chunk;
                // Only the first byte decides the format, so RTF with anything before the brace is
                // imported as HTML. An empty array throws here, which is caught and reported as
                // false with nothing appended.
                if (HTMLBodyText[0] == 123)            // "{" which implies an RTF file
                {
                    // RTF must end in a new paragraph, since it ends the file
                    Run lastRun = new Run();
                    Paragraph lastParagraph = new Paragraph(
                          new ParagraphProperties(
                              new Justification() { Val = JustificationValues.Left }),
                          lastRun);
                    docBody.Append(lastParagraph);

                    chunk = mainDocPart.AddAlternativeFormatImportPart(AlternativeFormatImportPartType.Rtf, guidString);
                }
                else                        // assume this to be an HTML file
                {
                    chunk = mainDocPart.AddAlternativeFormatImportPart(AlternativeFormatImportPartType.Html, guidString);
                }

                MemoryStream ms = new MemoryStream(HTMLBodyText);
                chunk.FeedData(ms);

                AltChunk altChunk = new AltChunk();
                // Must equal the id given to the import part above, since Word finds the chunk
                // content through this relationship.
                altChunk.Id = guidString;

                docBody.Append(altChunk);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Append the date and time to the body commencing a new paragraph
        /// </summary>
        public static bool AddSeparatorToBody(Body body, string medcalcfilename, string datestring)
        {
            try
            {
                // Append the separator to the body to end the previous paragraph and create a new one
                Paragraph p = new Paragraph() { RsidParagraphAddition = "00CB257C", RsidParagraphProperties = "00033B39", RsidRunAdditionDefault = "004E08FB" };

                ParagraphProperties pPr = new ParagraphProperties();
                // Keeps the header on the same page as the paragraph that follows it, so it is not
                // left alone at the foot of a page above its picture or text.
                KeepNext keepNext = new KeepNext();

                // Create paragraph borders (top and bottom)
                ParagraphBorders paragraphBorders = new ParagraphBorders();
                // Size is in eighths of a point and Space in points: a half-point line set 1 pt
                // from the text.
                TopBorder topBorder = new TopBorder() { Val = BorderValues.Single, Color = "auto", Size = (UInt32Value)4U, Space = (UInt32Value)1U };
                BottomBorder bottomBorder = new BottomBorder() { Val = BorderValues.Single, Color = "auto", Size = (UInt32Value)4U, Space = (UInt32Value)1U };

                paragraphBorders.Append(topBorder);
                paragraphBorders.Append(bottomBorder);

                // The theme fill, background 1 shaded by F2, takes precedence where the theme
                // applies; the F2F2F2 fill is the plain colour for readers that ignore it.
                Shading shading = new Shading() { Val = ShadingPatternValues.Clear, Color = "auto", Fill = "F2F2F2", ThemeFill = ThemeColorValues.Background1, ThemeFillShade = "F2" };
                SpacingBetweenLines spacingBetweenLines = new SpacingBetweenLines() { After = "0", Line = "240", LineRule = LineSpacingRuleValues.Auto };
                // Values are in twentieths of a point. The paragraph, and with it the shading and
                // borders, reaches 91 twips (about 4.5 pt) beyond each margin, and the first line
                // indent pulls the text back to the margin.
                Indentation indentation = new Indentation() { Left = "-91", Right = "-91", FirstLine = "91" };

                pPr.Append(keepNext);
                pPr.Append(paragraphBorders);
                pPr.Append(shading);
                pPr.Append(spacingBetweenLines);
                pPr.Append(indentation);

                // Append runs of text "File" in bold text and the file name
                Run run1 = new Run() { RsidRunProperties = "004E08FB" };

                RunProperties runProperties1 = new RunProperties();
                Bold bold1 = new Bold();
                runProperties1.Append(bold1);
                Text text1 = new Text();
                text1.Text = "File";

                run1.Append(runProperties1);
                run1.Append(text1);

                Run run2 = new Run();
                // Preserve keeps leading or trailing blanks of the file name, which XML whitespace
                // handling would otherwise drop.
                Text text2 = new Text() { Space = SpaceProcessingModeValues.Preserve };
                text2.Text = ": " + medcalcfilename;
                run2.Append(text2);

                p.Append(pPr);
                p.Append(run1);
                p.Append(run2);

                Paragraph p2 = new Paragraph() { RsidParagraphAddition = "004E08FB", RsidParagraphProperties = "00033B39", RsidRunAdditionDefault = "004E08FB" };

                ParagraphProperties pPr2 = new ParagraphProperties();
                KeepNext keepNext2 = new KeepNext();
                // Create paragraph borders 2 (top and bottom)
                ParagraphBorders paragraphBorders2 = new ParagraphBorders();
                TopBorder topBorder2 = new TopBorder() { Val = BorderValues.Single, Color = "auto", Size = (UInt32Value)4U, Space = (UInt32Value)1U };
                BottomBorder bottomBorder2 = new BottomBorder() { Val = BorderValues.Single, Color = "auto", Size = (UInt32Value)4U, Space = (UInt32Value)1U };

                paragraphBorders2.Append(topBorder2);
                paragraphBorders2.Append(bottomBorder2);

                Shading shading2 = new Shading() { Val = ShadingPatternValues.Clear, Color = "auto", Fill = "F2F2F2", ThemeFill = ThemeColorValues.Background1, ThemeFillShade = "F2" };
                SpacingBetweenLines spacingBetweenLines2 = new SpacingBetweenLines() { After = "0", Line = "240", LineRule = LineSpacingRuleValues.Auto };
                Indentation indentation2 = new Indentation() { Left = "-91", Right = "-91", FirstLine = "91" };

                pPr2.Append(keepNext2);
                pPr2.Append(paragraphBorders2);
                pPr2.Append(shading2);
                pPr2.Append(spacingBetweenLines2);
                pPr2.Append(indentation2);

                // Append runs of text "Time" in bold text and the date
                Run run3 = new Run() { RsidRunProperties = "004E08FB" };

                RunProperties runProperties2 = new RunProperties();
                Bold bold2 = new Bold();
                runProperties2.Append(bold2);
                Text text4 = new Text();
                text4.Text = "Time";

                run3.Append(runProperties2);
                run3.Append(text4);

                Run run4 = new Run();
                Text text5 = new Text();
                text5.Text = ": " + datestring;
                run4.Append(text5);

                p2.Append(pPr2);
                p2.Append(run3);
                p2.Append(run4);

                // Both paragraphs are appended only after they are fully built, so a failure while
                // building leaves the body unchanged.
                body.Append(p);
                body.Append(p2);
                return true;
            }
            catch
            {
                return false;
            }
        }
        public static bool docxInsertSectionBreak(string fileName, bool landscape)
        {
            try
            {
                using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(fileName, true))
                {
                    // Get the main document part.
                    var docPart = wordDoc.MainDocumentPart;

                    if (docPart == null)
                    {
                        return false;
                    }
                    // Create a new paragraph containing section properties.
                    Paragraph paragraph = new Paragraph();
                    // Section properties inside a paragraph close the section that ends at this
                    // paragraph, and NextPage makes the following section start on a new page.
                    ParagraphProperties paragraphProperties = new ParagraphProperties();
                    SectionProperties sectionProperties = new SectionProperties();

                    // New section starting on a new page.
                    SectionType sectionType = new SectionType() { Val = SectionMarkValues.NextPage };

                    // Add the next section type into the section properties.
                    sectionProperties.Append(sectionType);

                    paragraphProperties.Append(sectionProperties);
                    paragraph.Append(paragraphProperties);

                    // Append the new paragraph and save document
                    docPart.Document.Body.Append(paragraph);

                    // The section properties at body level set the page size and orientation of
                    // the last section, the one after the break.
                    SectionProperties sectionProperties1 = GenerateSectionProperties(landscape);

                    docPart.Document.Body.Append(sectionProperties1);
                    docPart.Document.Save();
                }
                return true;

            }
            catch
            {
                return false;
            }
        }
        public static bool docxSetPrintOrientation(string fileName, PageOrientationValues newOrientation)
        {
            // Given a file name and a desired orientation, this method 
            // will set the current orientation of the document. It also adjusts the width and height
            // values in the each section to ensure that the text flow fits into the page.
            // The method as written assumes that all values in the document have been set with the 
            // page width on the width edge and page height on the height edge. 
            // The method will also work on a "blank" template with no sections defined.
            try
            {
                using (WordprocessingDocument document = WordprocessingDocument.Open(fileName, true))
                {
                    // Descendants finds both the section properties held in paragraphs at section
                    // breaks and the final one in the body, so every section is handled.
                    Boolean bUpdatedPageOrientation = false;   // indicates an orientation update
                    // Find all the sections definitions in the document
                    foreach (var sectPrT in document.MainDocumentPart.Document.Descendants<SectionProperties>())
                    {
                        Boolean bThisSectionUpdated = false;  // this section hasn't been updated yet
                        // For each one, update page orientation and width and height
                        var vPageSize = sectPrT.Descendants<PageSize>().FirstOrDefault();
                        if (vPageSize == null)
                            continue;             // ignore if section doesn't have any page size properties

                        // If there is no orientation, and we're setting the document to Portrait, ignore
                        // because this section is already formatted to the default (which is portrait)
                        if (vPageSize.Orient == null)
                        {
                            if (newOrientation != PageOrientationValues.Portrait)
                            {
                                bThisSectionUpdated = true;
                                bUpdatedPageOrientation = true;
                                vPageSize.Orient = new EnumValue<PageOrientationValues>(newOrientation);
                            }
                        }
                        else  // There is  an orientation set but make sure that it's different
                        {
                            if (vPageSize.Orient.Value != newOrientation)
                            {
                                // Set the new orientation on the page
                                vPageSize.Orient.Value = newOrientation;
                                // flag this for updating
                                bThisSectionUpdated = true;
                                bUpdatedPageOrientation = true;
                            }
                        }
                        // Now we need to swap the width and height values
                        if (bThisSectionUpdated)
                        {
                            // Only sections whose orientation actually changed get the swap, so
                            // repeating the call with the same orientation leaves the sizes alone.
                            UInt32Value uinttemp = vPageSize.Width;
                            vPageSize.Width = vPageSize.Height;
                            vPageSize.Height = uinttemp;

                            // Now adjust the margins for each section
                            var vPageMargin = sectPrT.Descendants<PageMargin>().FirstOrDefault();
                            // Width and height are already swapped at this point, so a section
                            // without margins still keeps its new size and orientation.
                            if (vPageMargin == null)
                                continue;    // ignore if this section doesn't have any page margins
                            int top = vPageMargin.Top;  // set four temps
                            int bottom = vPageMargin.Bottom;
                            uint left = vPageMargin.Left;
                            uint right = vPageMargin.Right;
                            // Rotates the margins a quarter turn. The new top and bottom come from
                            // the old left and right, and the new left and right from the old
                            // bottom and top. With top 1440, bottom 720, left 1800 and right 1080,
                            // the result is top 1800, bottom 1080, left 720, right 1440. The
                            // gutter is not touched.
                            vPageMargin.Top = (int)left;        // this leaves the gutter unchanged
                            vPageMargin.Bottom = (int)right;
                            // Top and bottom are signed while left and right are unsigned, so a
                            // negative top or bottom becomes 0 when it moves to a side.
                            vPageMargin.Left = (UInt32)(Math.Max(0, bottom));
                            vPageMargin.Right = (UInt32)(Math.Max(0, top));
                        }

                    }
                    // Save the document if updated
                    if (bUpdatedPageOrientation == true) document.MainDocumentPart.Document.Save();

                }
                // True is also returned when no section needed a change and nothing was saved.
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
