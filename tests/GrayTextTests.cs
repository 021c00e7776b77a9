/*
 * Builds the VS 17 IntelliCode frontend over a stub text view and fires the transport's
 * hide-gray-text request. It then waits up to five seconds for the log line that names the path
 * taken: a session dismissed through the broker, a broker with no session, or no broker at all.
 */
using System;
using System.Linq;
using System.Threading;
using JetBrains.Application.Threading;
using JetBrains.Lifetimes;
using JetBrains.Platform.VisualStudio.SinceVs10.TextControl;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.TextControl.Intellisense;
using JetBrains.TextControl.Transport;
using JetBrains.Util.Logging;
using JetBrains.VsIntegration.Interop;
using Microsoft.VisualStudio.IntelliCode.SuggestionService.Implementation;
using VisualStudio.Stubs;
using Xunit;

public class GrayTextTests
{
  private static void HideGrayText(SuggestionBroker broker, string expectedLogLine)
  {
    var view = new VsTextView();
    // Without this property the view offers no suggestion broker, which is the no-gray-text case.
    if (broker != null) view.Properties.AddProperty(typeof(SuggestionBroker), broker);
    var transport = new TransportTextControl();
    new VsTextControlIntelliCodeFrontend17(Lifetime.Eternal, new VsTextControlDevTenEnvoy(view), transport, new ShellThreading(),
      Logger.GetLogger("GrayText"), null, new VsEnvironment(), new VsReflectionAssemblyTypesCache());
    // The log is cleared after construction, so only lines written after the hide request can
    // match.
    lock (Logger.Lines) Logger.Lines.Clear();

    transport.HideVsGrayTextRequested.Fire(EventArgs.Empty);

    Assert.True(SpinWait.SpinUntil(() => { lock (Logger.Lines) return Logger.Lines.Any(line => line.EndsWith(expectedLogLine)); }, 5000));
  }

  [Fact]
  public void TheActiveSuggestionSessionIsDismissedThroughTheBroker()
  {
    var session = new SuggestionSession();

    HideGrayText(new SuggestionBroker { Session = session }, "Dismissing VS suggestion session.");

    Assert.True(SpinWait.SpinUntil(() => session.DismissReason == 4, 5000));
  }

  [Fact]
  public void ABrokerWithoutSessionOrNoBrokerDismissesNothing()
  {
    HideGrayText(new SuggestionBroker(), "There is no active VS suggestion session.");
    HideGrayText(null, "there is no gray text to dismiss.");
  }
}
