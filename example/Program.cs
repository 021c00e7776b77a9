using System;
using System.Linq;
using JetBrains.Application.I18n;
using JetBrains.Application.UI.Options;
using JetBrains.Application.UI.Options.OptionsDialog.SimpleOptions.ViewModel;
using JetBrains.Lifetimes;
using JetBrains.PsiFeatures.VisualStudio.Core.DebuggerFeatures;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.FormatProperties.Razor;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.Ide.Debugger;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.Resources;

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

    Console.WriteLine("Job 2: Predictive Debugger options page");
    var pageDefinition = new LifetimeDefinition();
    var context = new OptionsSettingsSmartContext();
    var page = new PredictiveDebuggerOptionPage(pageDefinition.Lifetime, context);
    var enabled = (BoolOptionViewModel<PredictiveDebuggerSettings>) page.Items[1];
    var runAutomatically = (BoolOptionViewModel<PredictiveDebuggerSettings>) page.Items[2];
    PrintPage(page.Items);
    Console.WriteLine("  check the first:");
    enabled.Checked = true;
    PrintPage(page.Items);
    Console.WriteLine($"  PredictiveDebuggerEnabled = {context.GetValue((PredictiveDebuggerSettings k) => k.PredictiveDebuggerEnabled)}");
    Console.WriteLine("  check the second, uncheck the first:");
    runAutomatically.Checked = true;
    enabled.Checked = false;
    PrintPage(page.Items);
    Console.WriteLine($"  PredictiveDebuggerRunAutomatically = {context.GetValue((PredictiveDebuggerSettings k) => k.PredictiveDebuggerRunAutomatically)}");
    pageDefinition.Terminate();

    Console.WriteLine("Job 3: UI texts");
    Console.WriteLine($"  {Strings.PredictiveDebugger_Text} / {Strings.ShowPredictedValuesBeta_Text} / {Strings.StartPredictiveDebuggerAutomatically_Text}");
    Console.WriteLine($"  {Strings.Choice("{0} {0:file|files}", 1)}, {Strings.Choice("{0} {0:file|files}", 2)}");
    var culture = CultureContextComponent.Instance.Value;
    CultureContextComponent.Instance.Value = null;
    Console.WriteLine($"  no culture component: {Strings.PredictiveDebugger_Text}, {Strings.Choice("{0} {0:file|files}", 2)}");
    CultureContextComponent.Instance.Value = culture;
  }

  private static void PrintPage(System.Collections.Generic.IEnumerable<OptionItemViewModel> items)
  {
    foreach (var item in items)
      Console.WriteLine(item is BoolOptionViewModel<PredictiveDebuggerSettings> option
        ? $"    [{(option.Checked ? "x" : " ")}] {option.Text} (enabled: {option.IsEnabled})"
        : $"    {item.Text}");
  }
}
