/*
 * Describes the Razor language to the Visual Studio format-properties layer, reusing the HTML-like
 * base and overriding only the language service GUID and content types; the zone marker ties this
 * namespace's components to the Razor language zone.
 */
using System;
using System.Collections.Generic;
using JetBrains.Application;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.PsiFeatures.VisualStudio.SinceVs12.FormatProperties.Html;
using JetBrains.ReSharper.Psi.Razor;
using JetBrains.ReSharper.Psi;
using JetBrains.VsIntegration.Interop.Declarations;

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs17.FormatProperties.Razor;

[ShellComponent]
public class VsPsiLanguageRazor : VsPsiLanguageHtmlx
{
  /// <summary>
  /// Returned as-is by ContentTypes, so every caller gets this same array instance.
  /// </summary>
  private readonly string[] myContentTypes = new[] {"Razor", "HTML"};

  public VsPsiLanguageRazor(ILanguageManager languageManager)
    : base(languageManager)
  {
  }

  public override Guid LanguageGuid => VsConstants.RazorLanguageServiceGuidSinceVs17;

  public override IEnumerable<string> ContentTypes => myContentTypes;
}

[ZoneMarker]
public class ZoneMarker : IRequire<ILanguageRazorZone> { }
