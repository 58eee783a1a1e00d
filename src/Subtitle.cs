namespace Kijio
{
  public class Subtitle
  {
    public string Text;
    // Times in milliseconds.
    public int start;
    public int length;
    // Set by SubtitleModel.CheckForErrors when this subtitle overlaps another.
    public bool error;

    public Subtitle(string Text, int start, int length)
    {
      this.Text = Text;
      this.start = start;
      this.length = length;
    }
  }
}
