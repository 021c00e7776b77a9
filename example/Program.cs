using System;
using System.Linq;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.FormatProperties.Razor;

/// <summary>
/// Does the host's part: creates the product's components as the add-in's container would, with the
/// stand-ins of stubs/, drives each job once and prints what came back.
/// </summary>
public static class Program
{
  public static void Main()
  {
    Console.WriteLine("Job 1: formatting settings by content type");
    var razor = new VsPsiLanguageRazor(null);
    foreach (var contentType in new[] { "Razor", "HTML", "CSharp" })
      Console.WriteLine($"  {contentType}: {(razor.ContentTypes.Contains(contentType) ? razor.LanguageGuid.ToString() : "none")}");
  }
}
