/*
 * xUnit tests that run Form1.Analyze on Sample.txt or on a generated data file. They check the
 * ordered text of the output file and the ScoreGrp and ScoreMem arrays of the returned Plot. They
 * also check the pixels of its drawing, commonQ on a two-category case, and the private SeekStr,
 * which is reached through reflection.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using TwoStepQ2;
using Xunit;

public class TwoStepQ2Tests
{
    /// <summary>
    /// FileShare.ReadWrite lets the read succeed even while another handle still holds the output
    /// file open for writing.
    /// </summary>
    private static string ReadShared(string path)
    {
        using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
            return reader.ReadToEnd();
        }
    }

    [Fact]
    public void GoOnSampleWritesEtaAndScores()
    {
        string outFile = Path.GetTempFileName();
        Plot plot = new Form1().Analyze("Sample.txt", outFile);
        plot.Close();

        string text = ReadShared(outFile);
        string[] parts = { "/ data file", "Sample.txt", "/ variable label, value", "Item1", "0.707107", "Item2", "0.816497",
            "/ eta^2", " 0.750000 0.333333", "/ variable label, weight", "Item1", "Item2",
            "/ group label, score", "A ", "B ", "C ", "/ group label, member label", "A a ", "B b ", "C c " };
        // Each search starts at the previous match, so the parts must occur in this order, not
        // merely somewhere in the text.
        int at = 0;
        for (int k = 0; k < parts.Length; k++)
        {
            at = text.IndexOf(parts[k], at);
            Assert.True(at >= 0, parts[k] + " is missing or out of order");
        }

        // Expected layout: group A sits at (±1, ±1/3), B at (0, ±1), and C mirrors A on the first
        // axis; every member lies at ±1 on both axes.
        double[][] grp = plot.ScoreGrp;
        Assert.Equal(2, grp[0].Length);
        Assert.Equal(1.0, Math.Abs(grp[0][0]), 6);
        Assert.Equal(1.0 / 3.0, Math.Abs(grp[0][1]), 6);
        Assert.Equal(0.0, grp[1][0], 6);
        Assert.Equal(1.0, Math.Abs(grp[1][1]), 6);
        Assert.Equal(-grp[0][0], grp[2][0], 6);
        Assert.Equal(grp[0][1], grp[2][1], 6);
        for (int g = 0; g < 3; g++)
        {
            for (int i = 0; i < plot.ScoreMem[g].Length; i++)
            {
                Assert.Equal(1.0, Math.Abs(plot.ScoreMem[g][i][0]), 6);
                Assert.Equal(1.0, Math.Abs(plot.ScoreMem[g][i][1]), 6);
            }
        }
    }

    [Fact]
    public void RepeatedVariableKeepsItsCorrelationRatio()
    {
        string dataFile = Path.GetTempFileName();
        // The two columns of every member row are identical, so both variables carry the same
        // information; the second dimension must still come out as a number rather than NaN.
        File.WriteAllText(dataFile, "/\n3 2\n/\n2 2\n/\nItem1 Same\n/\nA 3\n/\na 1 1\na 1 1\na 1 1\n"
            + "/\nB 2\n/\nb 1 1\nb 2 2\n/\nC 3\n/\nc 2 2\nc 2 2\nc 2 2\n");
        Plot plot = new Form1().Analyze(dataFile, Path.GetTempFileName());
        plot.Close();

        Assert.Equal(1.0, Math.Abs(plot.ScoreGrp[0][0]), 6);
        Assert.Equal(0.0, plot.ScoreGrp[1][0], 6);
        Assert.False(double.IsNaN(plot.ScoreGrp[0][1]));
    }

    [Fact]
    public void PlotDrawsGroupsAtTheirScores()
    {
        Plot plot = new Form1().Analyze("Sample.txt", Path.GetTempFileName());
        Bitmap bmp = (Bitmap)((PictureBox)plot.Controls["pictureBox1"]).Image;
        int x = plot.xpos(plot.ScoreGrp[0][0]);
        int y = plot.ypos(plot.ScoreGrp[0][1]);
        int dark = 0;
        // Counts dark pixels in a square of half-width 2r around group A's plotted position; more
        // than 10 means a mark was drawn there.
        for (int i = x - (int)(plot.r * 2); i <= x + (int)(plot.r * 2); i++)
        {
            for (int j = y - (int)(plot.r * 2); j <= y + (int)(plot.r * 2); j++)
            {
                if (bmp.GetPixel(i, j).GetBrightness() < 0.5f)
                {
                    dark++;
                }
            }
        }
        // The bitmap is sampled before Close so the image is still available; a white corner shows
        // the background was cleared.
        Color corner = bmp.GetPixel(1, 1);
        plot.Close();

        Assert.True(dark > 10, "group A is not drawn at its scores");
        Assert.Equal(Color.White.ToArgb(), corner.ToArgb());
    }

    [Fact]
    public void CommonQuantificationOfTwoCategories()
    {
        double[] value = Module1.commonQ(new double[] { 0.25, 0.75 });
        Assert.Equal(0.7071068, Math.Abs(value[0]), 6);
        Assert.Equal(-value[0], value[1], 6);
    }

    [Fact]
    public void SeekStrSplitsOnSpacesTabsCommasAndFullWidthSpaces()
    {
        // SeekStr is non-public, so it is invoked through reflection.
        MethodInfo seekStr = typeof(Form1).GetMethod("SeekStr", BindingFlags.NonPublic | BindingFlags.Instance);
        Form1 form = new Form1();
        string line = "  A,\t3 ,, x\t\u3000y";
        Assert.Equal("A", seekStr.Invoke(form, new object[] { line, 0 }));
        Assert.Equal("3", seekStr.Invoke(form, new object[] { line, 1 }));
        // Runs of separators count as one, so ",," yields no empty field; asking past the last
        // field returns the empty string.
        Assert.Equal("y", seekStr.Invoke(form, new object[] { line, 3 }));
        Assert.Equal("", seekStr.Invoke(form, new object[] { line, 4 }));
    }
}
