/*
 * Loads the first argument, appends each middle one, prints every subtitle on one line and exports
 * the list to the last argument.
 */
using System;
using Kijio;

// Usage: Example.exe FIRST [MORE...] OUT.srt
public class Program
{
  public static void Main(string[] args)
  {
    SubtitleModel model = new SubtitleModel();
    model.Load(args[0]);
    for (int i = 1; i < args.Length - 1; i++)
      model.Add(args[i]);
    foreach (Subtitle s in model.List)
      Console.WriteLine(s.start + " +" + s.length + (s.error ? " OVERLAP " : " ") + s.Text.Replace("\n", "\\n"));
    model.Export(args[args.Length - 1]);
  }
}
