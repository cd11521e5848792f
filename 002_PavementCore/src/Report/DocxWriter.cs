/*
 * Builds a small WordprocessingML document in memory. Heading, Paragraph and Table append XML to
 * one body buffer in call order. Save wraps that body in a fixed A4 section and zips it together
 * with the content-types and relationship parts. All text passes through Runs, which splits it
 * into formatted, escaped runs. No styles part is written, so every run carries its own font, size
 * and bold.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Pavement.Core.Report
{
    /// <summary>
    /// Документ Word (*.docx, WordprocessingML в zip): заголовки, абзацы и таблицы. In the text,
    /// «_{…}» is set as a subscript, «^{…}» as a superscript and '\n' as a line break.
    /// </summary>
    public sealed class DocxWriter
    {
        public enum Align { Left, Center, Right, Justify }

        const string Font = "Times New Roman";
        /// <summary>A4 with 3 cm left and 1,5 cm right margins: 16,5 cm of text width, in twips.</summary>
        const int TextWidth = 9355;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly StringBuilder _body = new StringBuilder();

        public void Heading(string text, int level)
        {
            // Level 0 gives 16 pt centred text, level 1 gives 14 pt and deeper levels 12 pt.
            // Levels above 0 are indented 709 twips. keepNext holds a heading on the page of the
            // next paragraph, and outlineLvl puts it in Word's navigation.
            double size = level == 0 ? 16 : level == 1 ? 14 : 12;
            _body.Append("<w:p><w:pPr><w:keepNext/><w:spacing w:before=\"240\" w:after=\"120\"/>")
                .Append(level == 0 ? "<w:jc w:val=\"center\"/>" : "<w:ind w:firstLine=\"709\"/>")
                .Append($"<w:outlineLvl w:val=\"{level}\"/></w:pPr>");
            Runs(text, true, size);
            _body.Append("</w:p>");
        }

        public void Paragraph(string text, bool bold = false, Align align = Align.Justify, double firstLineCm = 0,
            double spaceAfterPt = 6, double fontSizePt = 12)
        {
            // Points become twips by ×20 and centimetres by ×567: spaceAfterPt 6 → 120,
            // firstLineCm 1,25 → 708,75 → 709.
            _body.Append("<w:p><w:pPr>")
                .Append($"<w:spacing w:after=\"{(int)Math.Round(spaceAfterPt * 20)}\"/>")
                .Append($"<w:ind w:firstLine=\"{(int)Math.Round(firstLineCm * 567)}\"/>")
                .Append($"<w:jc w:val=\"{Jc(align)}\"/></w:pPr>");
            Runs(text, bold, fontSizePt);
            _body.Append("</w:p>");
        }

        /// <summary>
        /// Таблица: widths are shares of the text width; the first headerRows rows are bold and
        /// repeat on each page; a column past the end of aligns is centred (the first one left).
        /// </summary>
        public void Table(List<string[]> rows, double[] widths, int headerRows = 0, double fontSizePt = 10,
            Align[] aligns = null, string caption = null)
        {
            if (caption != null) Paragraph(caption, align: Align.Left, spaceAfterPt: 3, fontSizePt: fontSizePt + 1);
            var tw = new int[widths.Length];
            // Shares become twips of the text width: 0,2 × 9355 → 1871. The layout is fixed, so
            // Word keeps these widths instead of fitting columns to content.
            for (int i = 0; i < widths.Length; i++) tw[i] = (int)Math.Round(widths[i] * TextWidth);
            _body.Append("<w:tbl><w:tblPr><w:tblW w:w=\"0\" w:type=\"auto\"/><w:tblBorders>");
            foreach (var b in new[] { "top", "left", "bottom", "right", "insideH", "insideV" })
                _body.Append($"<w:{b} w:val=\"single\" w:sz=\"4\" w:space=\"0\" w:color=\"000000\"/>");
            _body.Append("</w:tblBorders><w:tblLayout w:type=\"fixed\"/></w:tblPr><w:tblGrid>");
            foreach (var w in tw) _body.Append($"<w:gridCol w:w=\"{w}\"/>");
            _body.Append("</w:tblGrid>");
            for (int r = 0; r < rows.Count; r++)
            {
                bool head = r < headerRows;
                _body.Append("<w:tr>").Append(head ? "<w:trPr><w:tblHeader/></w:trPr>" : "");
                for (int c = 0; c < tw.Length; c++)
                {
                    var a = aligns != null && c < aligns.Length ? aligns[c] : c == 0 ? Align.Left : Align.Center;
                    _body.Append($"<w:tc><w:tcPr><w:tcW w:w=\"{tw[c]}\" w:type=\"dxa\"/></w:tcPr>")
                        .Append($"<w:p><w:pPr><w:spacing w:after=\"0\"/><w:jc w:val=\"{(head ? "center" : Jc(a))}\"/></w:pPr>");
                    // A row shorter than widths gets empty cells; cells beyond widths.Length are
                    // not written.
                    Runs(c < rows[r].Length ? rows[r][c] : "", head, fontSizePt);
                    _body.Append("</w:p></w:tc>");
                }
                _body.Append("</w:tr>");
            }
            _body.Append("</w:tbl>");
            // Each table ends with an empty paragraph, which separates it from whatever is
            // appended next.
            Paragraph("", spaceAfterPt: 6);
        }

        public void Save(string path)
        {
            // Overwrites any existing file. The archive is disposed before the file stream, which
            // writes the zip directory.
            using var fs = File.Create(path);
            using var zip = new ZipArchive(fs, ZipArchiveMode.Create);
            Entry(zip, "[Content_Types].xml",
                "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                "<Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/>" +
                "</Types>");
            Entry(zip, "_rels/.rels",
                "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/>" +
                "</Relationships>");
            // Page size is A4 in twips; top and bottom margins are 1134 (2 cm), with 851 right and
            // 1701 left.
            Entry(zip, "word/document.xml",
                "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" + _body +
                "<w:sectPr><w:pgSz w:w=\"11906\" w:h=\"16838\"/>" +
                "<w:pgMar w:top=\"1134\" w:right=\"851\" w:bottom=\"1134\" w:left=\"1701\" w:header=\"709\" w:footer=\"709\" w:gutter=\"0\"/>" +
                "</w:sectPr></w:body></w:document>");
        }

        static void Entry(ZipArchive zip, string name, string xml)
        {
            // In Create mode only one entry can be open at a time, so each writer is disposed
            // before the next entry is made. UTF8Encoding(false) writes no byte order mark ahead
            // of the XML declaration.
            using var w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
            w.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            w.Write(xml);
        }

        /// <summary>
        /// Justify maps to "both", the WordprocessingML value for justified text.
        /// </summary>
        static string Jc(Align a) => a switch { Align.Center => "center", Align.Right => "right", Align.Justify => "both", _ => "left" };

        /// <summary>Runs of the text: «_{…}» and «^{…}» become sub- and superscript runs, '\n' a break.</summary>
        void Runs(string text, bool bold, double sizePt)
        {
            // A mark is '_' or '^' followed by '{' and closed by the next '}'.
            bool Mark(int at) => (text[at] == '_' || text[at] == '^') && at + 1 < text.Length && text[at + 1] == '{';
            int i = 0;
            while (i < text.Length)
            {
                int end;
                // Trace "E_{min} = 5": "E" is plain, then "_{" at index 1 finds '}' at 6, giving
                // subscript "min", and " = 5" follows plain. An unclosed mark gets −1 here and
                // falls through to plain text.
                if (Mark(i) && (end = text.IndexOf('}', i + 2)) > 0)
                {
                    Run(text.Substring(i + 2, end - i - 2), bold, sizePt, text[i] == '_' ? "subscript" : "superscript");
                    i = end + 1;
                    continue;
                }
                // A plain run takes at least one character, so a lone '_' or '^', or an unclosed
                // mark, is copied literally, and scanning stops at the next mark.
                end = i + 1;
                while (end < text.Length && !Mark(end)) end++;
                Run(text.Substring(i, end - i), bold, sizePt, null);
                i = end;
            }
        }

        void Run(string text, bool bold, double sizePt, string vertAlign)
        {
            // Word sizes are in half-points: 12 pt → 24.
            int half = (int)Math.Round(sizePt * 2);
            var lines = text.Split('\n');
            _body.Append($"<w:r><w:rPr><w:rFonts w:ascii=\"{Font}\" w:hAnsi=\"{Font}\" w:cs=\"{Font}\"/>")
                .Append(bold ? "<w:b/>" : "")
                .Append(vertAlign != null ? $"<w:vertAlign w:val=\"{vertAlign}\"/>" : "")
                .Append($"<w:sz w:val=\"{half.ToString(Inv)}\"/><w:szCs w:val=\"{half.ToString(Inv)}\"/></w:rPr>");
            // Each '\n' becomes a w:br inside the same run, so the text after a break keeps its
            // bold and sub- or superscript.
            for (int k = 0; k < lines.Length; k++)
            {
                if (k > 0) _body.Append("<w:br/>");
                // Escape turns &, <, > and quotes into entities so the text stays well-formed XML;
                // xml:space="preserve" keeps leading and trailing spaces.
                _body.Append("<w:t xml:space=\"preserve\">").Append(System.Security.SecurityElement.Escape(lines[k])).Append("</w:t>");
            }
            _body.Append("</w:r>");
        }
    }
}
