/*
 * Exercises SubtitleModel through temporary files: each test writes sample SRT or SUB text with
 * Write into one shared temp folder, loads or adds it, and asserts on List. The tests expect Load
 * to replace the list, Add to append after a gap, overlaps to be flagged on load, and exported SRT
 * to load back unchanged.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Kijio;
using Xunit;

public class SubtitleModelTests
{
  static string Write(string name, string content, Encoding enc = null)
  {
    string dir = Path.Combine(Path.GetTempPath(), "kijio-tests");
    Directory.CreateDirectory(dir);
    string path = Path.Combine(dir, name);
    File.WriteAllText(path, content, enc ?? new UTF8Encoding(false));
    return path;
  }

  const string Srt = "1\n00:00:00,000 --> 00:00:01,500\nHello\n\n2\n00:00:03,000 --> 00:00:05,250\nTwo\nlines\n";

  [Fact]
  public void LoadSrtReplacesListAndJoinsLines()
  {
    SubtitleModel model = new SubtitleModel();
    // The file is UTF-16, so Load must still read it, and the second Load must leave two entries,
    // not four.
    string path = Write("load.srt", Srt, Encoding.Unicode);
    model.Load(path);
    model.Load(path);
    Assert.Equal(2, model.List.Count);
    Assert.Equal("Hello", model.List[0].Text);
    Assert.Equal(3000, model.List[1].start);
    Assert.Equal(2250, model.List[1].length);
    Assert.Equal("Two\nlines", model.List[1].Text);
  }

  [Fact]
  public void LoadSubWithoutRateLineUses24AndKeepsFirstLine()
  {
    SubtitleModel model = new SubtitleModel();
    // At the default 24 frames per second, frame 48 is 2000 ms and 72 - 48 = 24 frames is 1000 ms;
    // the pipe becomes a newline.
    model.Load(Write("norate.sub", "{48}{72}Hi|there\n{96}{120}Bye\n"));
    Assert.Equal(2, model.List.Count);
    Assert.Equal(2000, model.List[0].start);
    Assert.Equal(1000, model.List[0].length);
    Assert.Equal("Hi\nthere", model.List[0].Text);
  }

  [Fact]
  public void LoadSubReadsRateLineUnderAnyCulture()
  {
    CultureInfo saved = Thread.CurrentThread.CurrentCulture;
    try
    {
      // Each pair is a culture and a rate that uses the other decimal separator, so parsing the
      // rate must not follow the current culture.
      foreach (string[] c in new[] { new[] { "", "23,976" }, new[] { "de-DE", "23.976" } })
      {
        Thread.CurrentThread.CurrentCulture = new CultureInfo(c[0]);
        SubtitleModel model = new SubtitleModel();
        model.Load(Write("rate.sub", "{1}{1}" + c[1] + "\n{48}{72}Hi\n"));
        Assert.Single(model.List);
        // 48 frames at 23.976 is 2.002 s, so 2002 ms, and 24 frames is 1001 ms; the rate line
        // itself is not kept as a subtitle.
        Assert.Equal(2002, model.List[0].start);
        Assert.Equal(1001, model.List[0].length);
      }
    }
    finally
    {
      Thread.CurrentThread.CurrentCulture = saved;
    }
  }

  [Fact]
  public void AddAppends500msAfterEndOfList()
  {
    SubtitleModel model = new SubtitleModel();
    string srt = Write("first.srt", "1\n00:00:00,000 --> 00:00:05,250\nLong\n");
    model.Load(srt);
    model.Add(Write("more.sub", "{48}{72}Hi\n"));
    model.Add(srt);
    Assert.Equal(3, model.List.Count);
    // The list ends at 5250, plus 500 gives 5750, plus the 2000 start gives 7750; then 7750 + 1000
    // + 500 + 0 gives 9250.
    Assert.Equal(7750, model.List[1].start);
    Assert.Equal(9250, model.List[2].start);
  }

  [Fact]
  public void CheckForErrorsFlagsOnlyOverlaps()
  {
    SubtitleModel model = new SubtitleModel();
    // The third cue, 1000 to 2000, overlaps the first, 0 to 1500, but not the second, which starts
    // at 3000.
    model.Load(Write("overlap.srt", Srt + "\n3\n00:00:01,000 --> 00:00:02,000\nOn top\n"));
    Assert.True(model.List[0].error);
    Assert.False(model.List[1].error);
    Assert.True(model.List[2].error);
  }

  [Fact]
  public void ExportWritesSrtThatLoadsBack()
  {
    SubtitleModel model = new SubtitleModel();
    model.List.Add(new Subtitle("A\nB", 1005, 995));
    model.List.Add(new Subtitle("C", 3723004, 1000));
    string path = Path.Combine(Path.GetTempPath(), "kijio-export.srt");
    model.Export(path);
    Assert.Equal("00:00:01,005 --> 00:00:02,000", File.ReadAllLines(path)[1]);
    SubtitleModel back = new SubtitleModel();
    back.Load(path);
    Assert.Equal(2, back.List.Count);
    Assert.Equal("A\nB", back.List[0].Text);
    Assert.Equal(3723004, back.List[1].start);
    Assert.Equal(1000, back.List[1].length);
  }

  [Fact]
  public void ClearEmptiesList()
  {
    SubtitleModel model = new SubtitleModel();
    model.Load(Write("clear.srt", Srt));
    model.Clear();
    Assert.Empty(model.List);
  }

  [Fact]
  public void TimeHelpers()
  {
    Assert.Equal(3723004, SubtitleModel.TimeFromString("01:02:03,004"));
    Assert.Equal("01:02:03", SubtitleModel.SecondsToTime(3723));
    // 36005 s is 10 h, 0 min and 5 s.
    Assert.Equal("10:00:05", SubtitleModel.SecondsToTime(36005));
  }
}
