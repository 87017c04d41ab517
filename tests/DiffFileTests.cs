using System;
using System.IO;
using System.Linq;
using DiffFile;
using Xunit;
using static DiffFile.CmpFiles;

namespace Tests
{
    public class DiffFileTests
    {
        private static string lines(ResultCompare result)
        {
            return string.Join(" ", result.lines.Select(l => l.status.ToString()[0] + ":" + l.line));
        }

        [Fact]
        public void CmpFilesComparesFilesAndEditedTextsAsTheDiffWindowDoes()
        {
            string dir = TestEnv.NewDir("diff");
            string f1 = Path.Combine(dir, "source.txt");
            string f2 = Path.Combine(dir, "compared.txt");
            // b changed to B, c deleted, e added.
            File.WriteAllText(f1, "a\nb\nc\nd\n");
            File.WriteAllText(f2, "a\nB\nd\ne\n");
            CmpFiles cmp = new CmpFiles(f1, f2);
            ResultCompare first = cmp.CompareV2(true);
            Assert.Equal("S:a M:b M:c A:B S:d A:e", lines(first));
            // The result carries both files' lines, also when the first pass is kept.
            Assert.Equal(new[] { "a", "b", "c", "d" }, first.linesF1);
            Assert.Equal(new[] { "a", "B", "d", "e" }, first.linesF2);

            // A long line moved from the end to the start: the pass that keeps it shared (1 line,
            // weight 40) wins over the first pass that keeps a, b and c (3 lines, weight 3).
            string longLine = new string('x', 40);
            File.WriteAllText(f1, "a\nb\nc\n" + longLine + "\n");
            File.WriteAllText(f2, longLine + "\na\nb\nc\n");
            cmp = new CmpFiles(f1, f2);
            ResultCompare best = cmp.CompareV2(true);
            Assert.Equal("M:a M:b M:c S:" + longLine + " A:a A:b A:c", lines(best));
            Assert.Equal(40, best.weight);
            Assert.Equal(3, cmp.listCompare.Max(r => r.nbCommunLines));

            // Edited texts, as the RichTextBoxes give them back.
            cmp.loadFromContent("a\r\nb\r\nd\r\n", "a\r\nd\r\nz\r\n");
            Assert.Equal("S:a M:b S:d A:z", lines(cmp.CompareV2(true)));

            // CompareV1 keeps the first pass of a result over 250 lines, with its lines attached.
            string many = string.Join("\n", Enumerable.Range(0, 251));
            cmp.loadFromContent(many, many);
            Assert.Equal(many.Split('\n'), cmp.CompareV1(true).linesF2);

            // Past CmpFile.MAXSIZE loading a file or an edited text throws; the window shows the
            // message.
            string big = string.Concat(Enumerable.Repeat(new string('y', 1023) + "\n", CmpFile.MAXSIZE + 2));
            Exception e = Assert.Throws<Exception>(() => cmp.loadFromContent("a\r\n", big));
            Assert.Contains("Too much data", e.Message);
            File.WriteAllText(f2, big);
            e = Assert.Throws<Exception>(() => new CmpFiles(f1, f2));
            Assert.Contains("too big", e.Message);
        }
    }
}
