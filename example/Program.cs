using System;
using System.Linq;
using JetBrains.Application.I18n;
using JetBrains.Application.UI.Options;
using JetBrains.Application.UI.Options.OptionsDialog.SimpleOptions.ViewModel;
using JetBrains.Lifetimes;
using JetBrains.PsiFeatures.VisualStudio.Core.DebuggerFeatures;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.FormatProperties.Razor;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.Ide.Debugger;
using JetBrains.Platform.VisualStudio.SinceVs14.Shell;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.IntelliCode;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.Resources;
using JetBrains.Rd.Base;
using JetBrains.Util.Logging;
using JetBrains.VsIntegration.Interop;
using Microsoft.VisualStudio.IntelliCode.Core.Settings;
using VisualStudio.Stubs;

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

    Console.WriteLine("Jobs 4 and 5: IntelliCode whole-line completion and GitHub Copilot");
    var settings = new VsSettingsManagerSinceVs14();
    var executer = new VsCommandExecuter(settings);
    var options = IntelliCodeOptions.Instance;
    options.SetUserValue("WholeLineCompletions", true, true, true);
    var interop = CreateInterop(settings, executer, "CopilotPackage");
    void PrintState(string step) => Console.WriteLine(
      $"  {step}: whole-line completion {options.WholeLineCompletions}, Copilot enabled " +
      $"{settings.GetValueOrDefault("GitHub.Copilot.IsGloballyEnabled", true)}, toggle commands run {executer.Executed.Count}");
    PrintState("start");
    interop.DisableWholeLineCompletions.Value = true;
    PrintState("DisableWholeLineCompletions true");
    interop.DisableWholeLineCompletions.Value = false;
    PrintState("DisableWholeLineCompletions false");
    interop.DisableGitHubCopilot.Value = true;
    PrintState("DisableGitHubCopilot true");
    interop.DisableGitHubCopilot.Value = false;
    PrintState("DisableGitHubCopilot false");
    settings.SetValue("Microsoft.VisualStudio.IntelliCode.WholeLineCompletions", 0);
    PrintLog();
    options.SetUserValue("WholeLineCompletions", true, false, true);
    interop.DisableWholeLineCompletions.Value = true;
    interop.DisableWholeLineCompletions.Value = false;
    PrintState("whole-line completion already off, disabled and restored");
    interop.DisableGitHubCopilot.Value = true;
    settings.SetValue("GitHub.Copilot.IsGloballyEnabled", true);
    interop.DisableGitHubCopilot.Value = false;
    PrintState("Copilot disabled, the user turns it back on, restored");
    var withoutCopilot = CreateInterop(settings, executer);
    withoutCopilot.DisableGitHubCopilot.Value = true;
    PrintState($"Copilot not installed (IsGitHubCopilotInstalled {withoutCopilot.IsGitHubCopilotInstalled.Value}), disabled");
    PrintLog();
  }

  private static VsIntelliCodeFrontendInterop17 CreateInterop(VsSettingsManagerSinceVs14 settings, VsCommandExecuter executer,
    params string[] installedProducts) =>
    new(Lifetime.Eternal, new RdShell(), new VsEnvironment(installedProducts), executer, new VsReflectionAssemblyTypesCache(),
      settings, Logger.GetLogger("Interop"));

  /// <summary>
  /// Prints what was logged since the last call.
  /// </summary>
  private static void PrintLog()
  {
    lock (Logger.Lines)
    {
      foreach (var line in Logger.Lines) Console.WriteLine("  log: " + line.Replace("\0", "\\0"));
      Logger.Lines.Clear();
    }
  }

  private static void PrintPage(System.Collections.Generic.IEnumerable<OptionItemViewModel> items)
  {
    foreach (var item in items)
      Console.WriteLine(item is BoolOptionViewModel<PredictiveDebuggerSettings> option
        ? $"    [{(option.Checked ? "x" : " ")}] {option.Text} (enabled: {option.IsEnabled})"
        : $"    {item.Text}");
  }
}
