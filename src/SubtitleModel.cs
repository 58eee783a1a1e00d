/*
 * Holds a list of timed subtitles in milliseconds, fills it from SRT or frame-based SUB files,
 * writes it back out as SRT, and flags entries whose time spans overlap. Loading picks the text
 * encoding from the file's byte-order mark. A non-zero offset appends to the list instead of
 * replacing it. Every load ends by re-running the overlap check.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Collections.Generic;

namespace Kijio
{
  public class SubtitleModel
  {
    /// <summary>
    /// Export numbers entries by their position in this list, so the list order becomes the SRT
    /// numbering.
    /// </summary>
    public List<Subtitle> List = new List<Subtitle>();

    /// <summary>
    /// Checks the first bytes for a byte-order mark. If the file is shorter than five bytes, the
    /// unread bytes stay zero. Any exception is swallowed, and Encoding.Default is returned.
    /// </summary>
    public static System.Text.Encoding GetEncoding(string FileName)
    {
      Encoding enc = Encoding.Default;
      try
      {
        byte[] buff = new byte[5];
        FileStream stream = new FileStream(FileName, FileMode.Open);
        stream.Read(buff, 0, 5);
        stream.Close();
        if (buff[0] == 0xEF && buff[1] == 0xBB && buff[2] == 0xBF)
          enc = Encoding.UTF8;
        else if (buff[0] == 0xFE && buff[1] == 0xFF)
          enc = Encoding.Unicode;
        else if (buff[0] == 0 && buff[1] == 0 && buff[2] == 0xFE && buff[3] == 0xFF)
          enc = Encoding.UTF32;
        else if (buff[0] == 0x2B && buff[1] == 0x2F && buff[2] == 0x76)
          enc = Encoding.UTF7;
      }
      catch { }
      return enc;
    }

    /// <summary>
    /// Turns "hh:mm:ss,fff" into milliseconds. For example, "00:01:02,500" gives (60+2)*1000+500 =
    /// 62500.
    /// </summary>
    public static int TimeFromString(string rTime)
    {
      int h = Convert.ToInt32(rTime.Split(':')[0]);
      int m = Convert.ToInt32(rTime.Split(':')[1]);
      int s = Convert.ToInt32(rTime.Split(':')[2].Split(',')[0]);
      int fs = Convert.ToInt32(rTime.Split(':')[2].Split(',')[1]);
      return ((h * 3600 + m * 60 + s) * 1000) + fs;
    }

    /// <summary>
    /// Formats seconds as hh:mm:ss with two-digit padding. For example, 3725 gives h=1, m=125/60=2
    /// and s=5, so the result is "01:02:05".
    /// </summary>
    public static string SecondsToTime(double time)
    {
      double h = (int)(time / 3600);
      double m = (time % 3600);
      m = (int)(m / 60);
      double s = (time % 60);
      string hh = h.ToString();
      if (h < 10)
        hh = "0" + h.ToString();
      string mm = m.ToString();
      if (m < 10)
        mm = "0" + m.ToString();
      string ss = s.ToString();
      if (s < 10)
        ss = "0" + s.ToString();
      return hh + ":" + mm + ":" + ss;
    }

    /// <summary>
    /// Each SRT block is an index, a timing line, the text and a blank line.
    /// </summary>
    public void Export(string FileName)
    {
      StreamWriter sw = new StreamWriter(FileName);
      for (int i = 0; i < List.Count; i++)
      {
        sw.WriteLine((i + 1).ToString());
        int endtime = List[i].start + List[i].length;
        // Integer division by 1000 passes whole seconds, and the remainder supplies the
        // three-digit milliseconds.
        sw.WriteLine(SecondsToTime(List[i].start / 1000) + "," + (List[i].start % 1000).ToString("000") + " --> " + SecondsToTime(endtime / 1000) + "," + (endtime % 1000).ToString("000"));
        sw.WriteLine(List[i].Text);
        sw.WriteLine();
      }
      sw.Close();
    }

    public void Clear()
    {
      List.Clear();
    }

    /// <summary>
    /// Compares every pair, so the cost grows with the square of the count. Spans that only touch
    /// also count as overlapping because of &gt;=. For example, one span ending at 1000 and another
    /// starting at 1000 both get flagged.
    /// </summary>
    public void CheckForErrors()
    {
      bool e;
      foreach (Subtitle s in List)
      {
        e = false;
        foreach (Subtitle o in List)
          if (o != s && (o.start + o.length >= s.start && o.start <= s.start + s.length))
          {
            e = true;
            break;
          }
        if (e)
          s.error = true;
        else
          s.error = false;
      }
    }

    /// <summary>
    /// Places the new file 500 ms after the latest end time already loaded. That offset is never
    /// zero, so Load keeps the existing entries.
    /// </summary>
    public void Add(string FileName)
    {
      int offs = 0;
      foreach (Subtitle sub in List)
        if (sub.start + sub.length > offs)
          offs = sub.start + sub.length;

      Load(FileName, offs + 500);
    }

    public void Load(string FileName)
    {
      Load(FileName, 0);
    }

    /// <summary>
    /// An Offset of 0 means replace the list, so appending at offset 0 is not possible. On a parse
    /// error, the entries already added stay in the list.
    /// </summary>
    public void Load(string FileName, int Offset)
    {
      string ext = Path.GetExtension(FileName).ToLower();
      if (Offset == 0)
        List.Clear();
      if (ext == ".srt")
      {
        StreamReader source = null;
        try
        {
          source = new StreamReader(FileName, GetEncoding(FileName), true);
          while (!source.EndOfStream)
          {
            // The counter line is read and discarded, and the next line holds the timing.
            string num = source.ReadLine();
            num = source.ReadLine();
            num = num.Replace(" --> ", "|");
            int start = TimeFromString(num.Split('|')[0]);
            int end = TimeFromString(num.Split('|')[1]);
            string line = "";
            string text = "";
            // Text lines are gathered until a blank line or the end of the file, joined with "\n".
            while (true)
            {
              line = source.ReadLine();
              if (line != null && line.Length > 0)
              {
                if (text.Length > 0)
                  text = text + "\n" + line;
                else
                  text += line;
              }
              else
              {
                break;
              }
            }
            List.Add(new Subtitle(text, (Offset + start), (end - start)));
          }
          source.Close();
        }
        catch
        {
          if (source != null)
            source.Close();
          MessageBox.Show("An error occured while opening the subtitle file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      else if (ext == ".sub")
      {
        StreamReader source = null;
        try
        {
          source = new StreamReader(FileName, GetEncoding(FileName), true);
          // Frame rate used when the first line does not parse as a rate. That line's first six
          // characters are dropped, and the rest is read as a number with a comma taken as a
          // decimal point.
          double rate = 24;
          string l = source.ReadLine();
          try
          {
            rate = Convert.ToDouble(l.Remove(0, 6).Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
          }
          catch
          {
            source.Close();
            // Reopening puts the first line back in play as an ordinary subtitle line.
            source = new StreamReader(FileName, GetEncoding(FileName), true);
          }
          while (!source.EndOfStream)
          {
            string line = source.ReadLine();
            if (line.Length < 4)
              continue;

            string s = "";
            string e = "";
            // Parses "{start}{end}text". For example, "{48}{96}Hi|there" gives s="48" and e="96".
            // The text starts after 4+2+2 = 8 characters. At 24 fps, the start is 2000 ms and the
            // length is 2000 ms.
            string t = line.Remove(0, 1);
            for (int i = 0; i < t.Length; i++)
            {
              char c = t[i];
              if (c != '}')
                s += c;
              else
                break;
            }
            t = line.Remove(0, 3 + s.Length);
            for (int i = 0; i < t.Length; i++)
            {
              char c = t[i];
              if (c != '}')
                e += c;
              else
                break;
            }
            string text = line.Remove(0, 4 + s.Length + e.Length);
            List.Add(new Subtitle(text.Replace("|", "\n"), Offset + (int)(Convert.ToInt32(s) / rate * 1000), (int)((Convert.ToInt32(e) - Convert.ToInt32(s)) / rate * 1000)));
          }
          source.Close();
        }
        catch
        {
          if (source != null)
            source.Close();
          MessageBox.Show("An error occured while opening the subtitle file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

      }
      CheckForErrors();
    }
  }
}
