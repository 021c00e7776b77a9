/*
 * Checks that the Razor language object reports a fixed language GUID and covers both the Razor
 * and HTML content types.
 */
using System;
using System.Linq;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.FormatProperties.Razor;
using Xunit;

public class RazorFormattingTests
{
  [Fact]
  public void RazorAndHtmlReadFormattingThroughTheRazorLanguageService()
  {
    var razor = new VsPsiLanguageRazor(null);

    Assert.Equal(new Guid("4513FA64-5B72-4B58-9D4C-1D3C81996C2C"), razor.LanguageGuid);
    Assert.Equal(new[] { "Razor", "HTML" }, razor.ContentTypes.ToArray());
  }
}
