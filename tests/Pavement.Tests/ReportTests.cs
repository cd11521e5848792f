/*
 * Checks that the Word report built from a calculated project is a readable .docx package with the
 * expected headings and sub/superscript runs, and that a project with no layers is refused. Write
 * runs the whole path from project to file to parsed XML, and Paragraphs flattens the body into
 * one string per paragraph for the assertions.
 */
using System.IO.Compression;
using System.Xml.Linq;
using Pavement.Acad.Services;
using Pavement.Core.Project;
using Pavement.Core.Report;
using Xunit;

namespace Pavement.Tests;

public class ReportTests
{
    static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

    /// <summary>Writes the report as the window does and reads its parts back as XML.</summary>
    static XDocument Write(PavementProject p)
    {
        var path = Path.GetTempFileName() + ".docx";
        try
        {
            PavementService.WriteReport(ProjectCalculator.Calculate(p), path);
            // The zip is disposed at the end of the try block, before the finally block deletes
            // the file.
            using var zip = ZipFile.OpenRead(path);
            // Both package parts are parsed only so the test fails if either is missing or is not
            // well-formed XML; the results are discarded.
            XDocument.Load(zip.GetEntry("[Content_Types].xml")!.Open());
            XDocument.Load(zip.GetEntry("_rels/.rels")!.Open());
            return XDocument.Load(zip.GetEntry("word/document.xml")!.Open());
        }
        finally { File.Delete(path); }
    }

    /// <summary>
    /// Joins every w:t in a paragraph, so a heading split across several runs still matches as one
    /// string; paragraphs without text give "".
    /// </summary>
    static List<string> Paragraphs(XDocument d) =>
        d.Descendants(W + "p").Select(p => string.Concat(p.Descendants(W + "t").Select(t => t.Value))).ToList();

    [Fact]
    public void GostReportIsAWordDocumentWithItsSections()
    {
        var doc = Write(PavementService.DefaultProject());
        var text = Paragraphs(doc);
        Assert.Contains("1 Исходные данные", text);
        Assert.Contains("2 Расчётная нагрузка и интенсивность движения", text);
        Assert.Contains(text, t => t.StartsWith("Конструкция дорожной одежды"));
        // First throws if no run carries a subscript, which fails the test as well.
        var sub = doc.Descendants(W + "r").First(r => r.Descendants(W + "vertAlign").Any(v => (string)v.Attribute(W + "val") == "subscript"));
        Assert.Equal("сл", string.Concat(sub.Descendants(W + "t").Select(t => t.Value)));
        Assert.Contains(doc.Descendants(W + "vertAlign"), v => (string)v.Attribute(W + "val") == "superscript");
    }

    [Fact]
    public void OdnReportIsWritten()
    {
        var text = Paragraphs(Write(OdnDesignTests.OdnProject()));
        Assert.Contains(text, t => t.Contains("ОДН 218.046-01"));
        Assert.Contains(text, t => t.StartsWith("5.1 "));
    }

    [Fact]
    public void ResultWithoutDesignIsRejected()
    {
        var p = PavementService.DefaultProject();
        p.Layers.Clear();
        // With no layers there is no design to report, and Build must throw ArgumentException.
        Assert.Throws<ArgumentException>(() => DocxReport.Build(ProjectCalculator.Calculate(p)));
    }
}
