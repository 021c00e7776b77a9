/*
 * Runs each component in a fixed sequence: Razor content types, the Predictive Debugger options
 * page, localized strings, the IntelliCode and Copilot interop, gray-text dismissal, quick info,
 * light-bulb session logging and packaged-app launches. Every step prints its own results and the
 * log lines it produced. Logger.Lines is a shared buffer that PrintLog drains, so each printout
 * shows only what was logged since the last one. The settings manager and command executer are
 * shared by both interop objects, so their state and the count of executed commands carry from
 * step to step.
 */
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
using JetBrains.Application.Components;
using JetBrains.Application.Threading;
using JetBrains.Platform.VisualStudio.SinceVs10.TextControl;
using JetBrains.Platform.VisualStudio.SinceVs10.TextControl.Intellisense;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.TextControl.Intellisense;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.TextControl.Intellisense.Internal;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.UnitTesting.Uwp;
using JetBrains.TextControl.Transport;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.IntelliCode.SuggestionService.Implementation;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text.Adornments;
using System.Threading;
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
    Console.WriteLine("Formatting settings by content type");
    // The language gets no language manager; the loop prints the language GUID for each content
    // type the language lists and "none" for the others.
    var razor = new VsPsiLanguageRazor(null);
    foreach (var contentType in new[] { "Razor", "HTML", "CSharp" })
      Console.WriteLine($"  {contentType}: {(razor.ContentTypes.Contains(contentType) ? razor.LanguageGuid.ToString() : "none")}");

    Console.WriteLine("Predictive Debugger options page");
    // The page lives on this definition's lifetime, and terminating it later ends every
    // subscription the page made on it.
    var pageDefinition = new LifetimeDefinition();
    var context = new OptionsSettingsSmartContext();
    var page = new PredictiveDebuggerOptionPage(pageDefinition.Lifetime, context);
    // The casts assume the two checkbox options are at indices 1 and 2; a page in any other order
    // fails here with an invalid cast or an index out of range.
    var enabled = (BoolOptionViewModel<PredictiveDebuggerSettings>) page.Items[1];
    var runAutomatically = (BoolOptionViewModel<PredictiveDebuggerSettings>) page.Items[2];
    PrintPage(page.Items);
    Console.WriteLine("  check the first:");
    // Reading the values back from the context afterwards shows whether ticking a box reached the
    // settings.
    enabled.Checked = true;
    PrintPage(page.Items);
    Console.WriteLine($"  PredictiveDebuggerEnabled = {context.GetValue((PredictiveDebuggerSettings k) => k.PredictiveDebuggerEnabled)}");
    Console.WriteLine("  check the second, uncheck the first:");
    // The second box is ticked before the first is cleared, so the next printout shows the second
    // option's enabled state once the first is off.
    runAutomatically.Checked = true;
    enabled.Checked = false;
    PrintPage(page.Items);
    Console.WriteLine($"  PredictiveDebuggerRunAutomatically = {context.GetValue((PredictiveDebuggerSettings k) => k.PredictiveDebuggerRunAutomatically)}");
    pageDefinition.Terminate();

    Console.WriteLine("UI texts");
    Console.WriteLine($"  {Strings.PredictiveDebugger_Text} / {Strings.ShowPredictedValuesBeta_Text} / {Strings.StartPredictiveDebuggerAutomatically_Text}");
    // The same pattern is formatted with counts 1 and 2, so both sides of the file|files choice
    // are printed.
    Console.WriteLine($"  {Strings.Choice("{0} {0:file|files}", 1)}, {Strings.Choice("{0} {0:file|files}", 2)}");
    var culture = CultureContextComponent.Instance.Value;
    // The culture component's value is process-wide, so it is saved, cleared for one lookup and
    // put back.
    CultureContextComponent.Instance.Value = null;
    Console.WriteLine($"  no culture component: {Strings.PredictiveDebugger_Text}, {Strings.Choice("{0} {0:file|files}", 2)}");
    CultureContextComponent.Instance.Value = culture;

    Console.WriteLine("IntelliCode whole-line completion and GitHub Copilot");
    var settings = new VsSettingsManagerSinceVs14();
    var executer = new VsCommandExecuter(settings);
    var options = IntelliCodeOptions.Instance;
    // Whole-line completion starts on, so the first disable has something to switch off.
    options.SetUserValue("WholeLineCompletions", true, true, true);
    // This interop sees a product named CopilotPackage as installed; the one made later sees none,
    // for comparison.
    var interop = CreateInterop(settings, executer, "CopilotPackage");
    // An unset Copilot setting reads as enabled because of the default true. The command count is
    // cumulative across every interop.
    void PrintState(string step) => Console.WriteLine(
      $"  {step}: whole-line completion {options.WholeLineCompletions}, Copilot enabled " +
      $"{settings.GetValueOrDefault("GitHub.Copilot.IsGloballyEnabled", true)}, toggle commands run {executer.Executed.Count}");
    PrintState("start");
    // A property raises its change only when the value really differs, so setting the same value
    // twice would run nothing the second time.
    interop.DisableWholeLineCompletions.Value = true;
    PrintState("DisableWholeLineCompletions true");
    interop.DisableWholeLineCompletions.Value = false;
    PrintState("DisableWholeLineCompletions false");
    interop.DisableGitHubCopilot.Value = true;
    PrintState("DisableGitHubCopilot true");
    interop.DisableGitHubCopilot.Value = false;
    PrintState("DisableGitHubCopilot false");
    // The setting is changed from outside, as Visual Studio would change it, which notifies
    // listeners by name. GetValueOrDefault converts through Convert.ChangeType, so 0 later reads
    // as false.
    settings.SetValue("Microsoft.VisualStudio.IntelliCode.WholeLineCompletions", 0);
    PrintLog();
    // Whole-line completion is now off before the disable and restore, which shows what the
    // interop does when there is nothing to turn off.
    options.SetUserValue("WholeLineCompletions", true, false, true);
    interop.DisableWholeLineCompletions.Value = true;
    interop.DisableWholeLineCompletions.Value = false;
    PrintState("whole-line completion already off, disabled and restored");
    interop.DisableGitHubCopilot.Value = true;
    // The user re-enables Copilot while the interop still has it disabled; the restore that
    // follows shows how that change is treated.
    settings.SetValue("GitHub.Copilot.IsGloballyEnabled", true);
    interop.DisableGitHubCopilot.Value = false;
    PrintState("Copilot disabled, the user turns it back on, restored");
    // It shares the same settings and executer, so its effects add to the earlier counts.
    var withoutCopilot = CreateInterop(settings, executer);
    withoutCopilot.DisableGitHubCopilot.Value = true;
    PrintState($"Copilot not installed (IsGitHubCopilotInstalled {withoutCopilot.IsGitHubCopilotInstalled.Value}), disabled");
    PrintLog();

    Console.WriteLine("Visual Studio's gray text dismissed through the suggestion broker");
    var session = new SuggestionSession();
    HideGrayText(new SuggestionBroker { Session = session }, "Dismissing");
    // The dismissal may finish on another thread; the wait polls for at most 5000 ms, and a null
    // reason prints as empty.
    SpinWait.SpinUntil(() => session.DismissReason != null, 5000);
    Console.WriteLine($"  session dismissed with reason {session.DismissReason}");
    // The last two calls cover a broker with no active session and a view with no broker; the
    // second argument is the log text each call waits for.
    HideGrayText(new SuggestionBroker(), "no active");
    HideGrayText(null, "nothing to dismiss");

    Console.WriteLine("Quick info");
    // A run given a navigation action, even an empty one, is a link; the plain overload makes
    // ordinary text.
    object Run(string text, bool navigates = false) =>
      new ClassifiedTextElement(navigates ? new ClassifiedTextRun("text", text, () => { }, null, default) : new ClassifiedTextRun("text", text));
    // Only the classification of the middle line varies, so the two calls below differ in that one
    // respect.
    ContainerElement NativeQuickInfo(string classification) => new(ContainerElementStyle.Stacked, Run("IEnumerable<TSource> Where<TSource>(…)"),
      new ContainerElement(ContainerElementStyle.Wrapped,
        new ClassifiedTextElement(new ClassifiedTextRun(classification, "(Extension) IEnumerable<TSource> | System.Linq")),
        Run("System", true), Run("Linq", true)));
    AugmentQuickInfo("native duplicate", NativeQuickInfo("text"), "the add-in's quick info");
    AugmentQuickInfo("another classification", NativeQuickInfo("keyword"), "the add-in's quick info");
    // The provider returns null here, the case where the add-in has no quick info of its own.
    AugmentQuickInfo("no content of the add-in", NativeQuickInfo("text"), null);

    Console.WriteLine("Light-bulb session updates");
    var mapService = new VsSessionStackMapService();
    // The logger is not kept anywhere; it subscribes to the session stack for the eternal
    // lifetime, so its handlers stay alive through the stack's event.
    new VsIntellisenseSessionStackLoggerSinceVs17(Lifetime.Eternal, Logger.GetLogger("Sessions"),
      new Lazy<Optional<IIntellisenseSessionStackMapService>>(() => new(mapService)), new VsTextControlDevTenEnvoy(new VsTextView()));
    var lightBulb = new VsLightBulbSession();
    // Pushing raises the stack's collection change, which gives the session its own lifetime;
    // popping ends that lifetime. The count printed after the pop shows whether events raised
    // after the pop still log.
    mapService.Stack.PushSession(lightBulb);
    lightBulb.RaiseSuggestedActionsUpdated(QuerySuggestedActionCompletionStatus.Completed);
    PrintLog();
    mapService.Stack.PopSession();
    lightBulb.RaiseSuggestedActionsUpdated(QuerySuggestedActionCompletionStatus.Completed);
    Console.WriteLine($"  after the pop, lines logged: {Logger.Lines.Count}");

    Console.WriteLine("Packaged-app debugging");
    var debugger = new VsDebuggerLaunchService { TargetProcessId = 4711 };
    var deploy = new VsAppContainerDeployService();
    // Both services are registered globally before the launcher is created and before any launch.
    ServiceProvider.GlobalProvider.AddService(typeof(Vs17UwpDebuggerService.IVsDebuggerLaunchAsync), debugger);
    ServiceProvider.GlobalProvider.AddService(typeof(SVsAppContainerProjectDeploy), deploy);
    var launcher = new Vs17UwpDebuggerLauncher();
    void Launch(string title, string device, string package)
    {
      // The target is cleared before each launch, so a launch that never reaches the debugger
      // shows up as null.
      debugger.Target = null;
      var processId = launcher.LaunchDebuggerForUWPAppAsync(
        new[] { new Guid("449ec4cc-30d2-4032-9256-ee18eb41b62b"), VSConstants.DebugEnginesGuids.NativeOnly_guid },
        "App.exe", package, "--start", "C:\\App", "App!Main", device, "App.csproj", "App.recipe", CancellationToken.None).Result;
      Console.WriteLine($"  {title}: process id {processId}");
      if (debugger.Target is not { } t)
      {
        Console.WriteLine("    the debugger was not called");
        return;
      }

      Console.WriteLine($"    flags {t.LaunchFlags}, exe {t.bstrExe}, arguments {t.bstrArg}, directory {t.bstrCurDir}, remote {t.bstrRemoteMachine}");
      Console.WriteLine($"    environment {t.bstrEnv?.Replace("\0", "\\0")}, port supplier {t.guidPortSupplier}");
      Console.WriteLine($"    package {t.AppPackageLaunchInfo.PackageMoniker}, app {t.AppPackageLaunchInfo.AppUserModelID}, " +
        $"engines {string.Join(", ", debugger.Engines)}, launch engine {t.guidLaunchDebugEngine}");
      // Deployment details are printed only for remote launches, which have a non-empty device.
      if (device != "") Console.WriteLine($"    deployed through {deploy.UsedInterface} {deploy.UsedMode}");
    }

    Launch("local", "", "App_1.0.0.0_x64__8wekyb3d8bbwe");
    // The three remote cases differ in device (a name or an IP address) and in whether the
    // package's leading part is a GUID.
    Launch("remote on DeviceA", "DeviceA", "6f1c0d2e-7a4b-4c3d-9e8f-0a1b2c3d4e5f_1.0.0.0_x64__8wekyb3d8bbwe");
    Launch("remote on 127.0.0.1", "127.0.0.1", "6f1c0d2e-7a4b-4c3d-9e8f-0a1b2c3d4e5f_1.0.0.0_x64__8wekyb3d8bbwe");
    Launch("remote, family is no GUID", "DeviceA", "App_1.0.0.0_x64__8wekyb3d8bbwe");
    // unchecked is needed because 0x80004005 is above int.MaxValue; as an HRESULT its high bit
    // marks a failure.
    debugger.FailureHResult = unchecked((int) 0x80004005);
    Launch("the debugger fails", "", "App_1.0.0.0_x64__8wekyb3d8bbwe");
    // Last throws if no ERROR line was logged; the split keeps only the first line of a multi-line
    // entry.
    Console.WriteLine($"  logged: {Logger.Lines.Last(line => line.StartsWith("ERROR")).Split('\n')[0]}");
  }

  /// <summary>
  /// Asks to hide the gray text in a view whose properties hold the broker, if any, and waits for
  /// the log line that ends the request.
  /// </summary>
  private static void HideGrayText(SuggestionBroker broker, string logged)
  {
    var view = new VsTextView();
    // The broker is stored under its own type as the key, and only when there is one, so the null
    // case leaves the view's properties without it.
    if (broker != null) view.Properties.AddProperty(typeof(SuggestionBroker), broker);
    var transport = new TransportTextControl();
    new VsTextControlIntelliCodeFrontend17(Lifetime.Eternal, new VsTextControlDevTenEnvoy(view), transport, new ShellThreading(),
      Logger.GetLogger("GrayText"), null, new VsEnvironment(), new VsReflectionAssemblyTypesCache());
    // The request is handled without being awaited, so completion is detected by polling the log
    // for the expected text, for at most 5000 ms.
    transport.HideVsGrayTextRequested.Fire(EventArgs.Empty);
    // The lock matches PrintLog's, because lines may be appended from thread-pool continuations
    // while they are read.
    SpinWait.SpinUntil(() => { lock (Logger.Lines) return Logger.Lines.Any(line => line.Contains(logged)); }, 5000);
    PrintLog();
  }

  private static void AugmentQuickInfo(string title, ContainerElement nativeQuickInfo, string content)
  {
    // The list starts with the native quick info, so the printout shows whether the component
    // kept, replaced or appended to it.
    var items = new System.Collections.Generic.List<object> { nativeQuickInfo };
    // Only the content provider and the logger are passed; the other dependencies are null.
    var component = new VsQuickInfoComponentSinceVs17(Lifetime.Eternal, null, null, new[] { new ContentProvider(content) }, null,
      Logger.GetLogger("QuickInfo"), null);
    var added = component.AugmentQuickInfoSession(items, new QuickInfoData());
    Console.WriteLine($"  {title}: added {added}, items: {string.Join(" + ", items.Select(Describe))}");
  }

  /// <summary>
  /// Containers print their style and their children recursively, text elements print their runs
  /// joined, and anything else prints in quotes, such as the add-in's string content.
  /// </summary>
  private static string Describe(object item) => item switch
  {
    ContainerElement container => $"{container.Style} container [{string.Join(", ", container.Elements.Select(Describe))}]",
    ClassifiedTextElement text => string.Concat(text.Runs.Select(run => run.Text)),
    _ => $"'{item}'"
  };

  private class ContentProvider : IQuickInfoContentProvider
  {
    private readonly object myContent;

    public ContentProvider(object content) => myContent = content;

    /// <summary>
    /// The same content comes back for any data, including null.
    /// </summary>
    public object GetContent(QuickInfoData data) => myContent;
  }

  /// <summary>
  /// Each call makes its own shell, environment and type cache but shares the settings and executer
  /// passed in; the product names become the environment's installed products.
  /// </summary>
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
      // Clearing while the lock is still held means no line is lost between printing and clearing.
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
