// Plays the calling program's part: writes a report through each public call of docxLib.
// Usage: dotnet run --project example -- <output.docx> <body file> <picture.png> [portrait|landscape]
using System;
using System.IO;
using System.Text;
using DocumentFormat.OpenXml.Wordprocessing;
using FendeNia;

// Missing arguments exit with 2, which keeps a usage error apart from 1, meaning some call
// returned false.
if (args.Length < 3)
{
    Console.Error.WriteLine("usage: example <output.docx> <body file> <picture.png> [portrait|landscape]");
    return 2;
}

string document = args[0], bodyFile = args[1], picture = args[2];
// The body is passed as raw bytes, and only the body file's name, not its path, goes into the
// headers.
byte[] body = File.ReadAllBytes(bodyFile);
string now = DateTime.Now.ToString();
bool allTrue = true;

// Each call still runs after an earlier failure, because allTrue only collects the results to set
// the exit code.
void Report(string name, bool result)
{
    Console.WriteLine(name + ": " + (result ? "true" : "false"));
    allTrue &= result;
}

Report("docxCreateFromHTML", docxLib.docxCreateFromHTML(document, body, Path.GetFileName(bodyFile), now, false));
Report("docxAppendHTML", docxLib.docxAppendHTML(document, body, Path.GetFileName(bodyFile), now));
// The section break comes before the picture, so the picture starts a new landscape page section.
Report("docxInsertSectionBreak", docxLib.docxInsertSectionBreak(document, true));
byte[] title = Encoding.UTF8.GetBytes("<p>" + Path.GetFileName(picture) + "</p>");
// At 9525 EMU per unit, 320 x 240 gives a drawing of 3048000 x 2286000 EMU.
Report("docxInsertPicture", docxLib.docxInsertPicture(document, picture, title, 320, 240, Path.GetFileName(picture), now));
if (args.Length > 3)
{
    // Any fourth argument other than "landscape" selects portrait.
    PageOrientationValues orientation = args[3] == "landscape" ? PageOrientationValues.Landscape : PageOrientationValues.Portrait;
    Report("docxSetPrintOrientation", docxLib.docxSetPrintOrientation(document, orientation));
}
return allTrue ? 0 : 1;
