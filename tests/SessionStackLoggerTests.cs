/*
 * Tests that the session stack logger logs suggested-action updates of a light bulb session while
 * the session is on the stub stack, and stops once it is popped. Logger.Lines is shared captured
 * log output.
 */
using System;
using System.Linq;
using JetBrains.Application.Components;
using JetBrains.Lifetimes;
using JetBrains.Platform.VisualStudio.SinceVs10.TextControl;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.TextControl.Intellisense.Internal;
using JetBrains.Util.Logging;
using Microsoft.VisualStudio.Language.Intellisense;
using VisualStudio.Stubs;
using Xunit;

public class SessionStackLoggerTests
{
  [Fact]
  public void UpdatesOfALightBulbSessionAreLoggedUntilItLeavesTheStack()
  {
    var mapService = new VsSessionStackMapService();
    // The map service is handed over through a lazy optional wrapping the stub.
    new VsIntellisenseSessionStackLoggerSinceVs17(Lifetime.Eternal, Logger.GetLogger("Sessions"),
      new Lazy<Optional<IIntellisenseSessionStackMapService>>(() => new(mapService)), new VsTextControlDevTenEnvoy(new VsTextView()));
    var session = new VsLightBulbSession();
    mapService.Stack.PushSession(session);
    // Cleared after the push, so only the update below is counted.
    lock (Logger.Lines) Logger.Lines.Clear();

    session.RaiseSuggestedActionsUpdated(QuerySuggestedActionCompletionStatus.Completed);
    Assert.EndsWith("Suggested actions updated. Status: Completed", Logger.Lines.Single());

    mapService.Stack.PopSession();
    session.RaiseSuggestedActionsUpdated(QuerySuggestedActionCompletionStatus.Completed);
    // Only the earlier line remains, so the update after the pop wrote nothing.
    Assert.Single(Logger.Lines);
  }
}
