// Stand-in for the Aspire portal server (see README): api/Common/GeneratePDF's document — the text of
// the posted HTML, wrapped and paged, written as a plain PDF 1.4 file with the standard Helvetica font.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace AspireServer;

public static class Pdf
{
    const int LinesPerPage = 60;
    const int CharactersPerLine = 95;

    public static string TextOf(string html)
    {
        var text = Regex.Replace(html ?? "", @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"<br\s*/?>|</(p|div|tr|li|h[1-6]|table|ul|ol)>", "\n", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"</t[dh]>", "  ", RegexOptions.IgnoreCase);
        text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
        var lines = text.Replace("\r", "").Split('\n').Select(line => Regex.Replace(line, @"[ \t\u00a0]+", " ").Trim());
        return Regex.Replace(string.Join("\n", lines), @"\n{3,}", "\n\n").Trim();
    }

    public static byte[] FromHtml(string html)
    {
        var lines = new List<string>();
        foreach (var paragraph in TextOf(html).Split('\n'))
        {
            var rest = paragraph;
            while (rest.Length > CharactersPerLine)
            {
                var cut = rest.LastIndexOf(' ', CharactersPerLine);
                cut = cut <= 0 ? CharactersPerLine : cut;
                lines.Add(rest[..cut]);
                rest = rest[cut..].TrimStart();
            }
            lines.Add(rest);
        }
        var pages = lines.Chunk(LinesPerPage).ToList();
        if (pages.Count == 0)
        {
            pages.Add(new[] { "" });
        }

        var objects = new List<string>
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            $"<< /Type /Pages /Kids [{string.Join(" ", pages.Select((_, index) => $"{4 + 2 * index} 0 R"))}] /Count {pages.Count} >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
        };
        foreach (var page in pages)
        {
            var content = new StringBuilder("BT /F1 10 Tf 12 TL 50 750 Td\n");
            foreach (var line in page)
            {
                content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
            }
            content.Append("ET");
            objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count + 2} 0 R >>");
            objects.Add($"<< /Length {Encoding.Latin1.GetByteCount(content.ToString())} >>\nstream\n{content}\nendstream");
        }

        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var index = 0; index < objects.Count; index++)
        {
            offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
            pdf.Append($"{index + 1} 0 obj\n{objects[index]}\nendobj\n");
        }
        var xref = Encoding.Latin1.GetByteCount(pdf.ToString());
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
        {
            pdf.Append($"{offset:D10} 00000 n \n");
        }
        pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.Latin1.GetBytes(pdf.ToString());
    }

    static string Escape(string line)
    {
        var text = new StringBuilder();
        foreach (var character in line)
        {
            var latin = character > 255 ? '?' : character;
            if (latin is '\\' or '(' or ')')
            {
                text.Append('\\');
            }
            text.Append(latin);
        }
        return text.ToString();
    }
}
