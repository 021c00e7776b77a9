// Stand-in for Visual Studio's editor objects: a text view with its properties, the IntelliSense
// session stack with its map service, and a light-bulb session whose updates the host raises.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace VisualStudio.Stubs
{
  /// <summary>
  /// Hands out one session stack for every text view; that stack's top is the session pushed last.
  /// The light-bulb session raises its update event only when the host calls
  /// RaiseSuggestedActionsUpdated, always with no action sets, and its other members throw
  /// NotSupportedException.
  /// </summary>
  public class VsTextView : IPropertyOwner
  {
    public PropertyCollection Properties { get; } = new();
  }

  /// <summary>
  /// One session stack, whatever the text view.
  /// </summary>
  public class VsSessionStackMapService : IIntellisenseSessionStackMapService
  {
    public VsSessionStack Stack { get; } = new();

    public IIntellisenseSessionStack GetStackForTextView(ITextView textView) => Stack;
  }

  public class VsSessionStack : IIntellisenseSessionStack
  {
    private readonly ObservableCollection<IIntellisenseSession> mySessions = new();

    public VsSessionStack() => Sessions = new ReadOnlyObservableCollection<IIntellisenseSession>(mySessions);

    public ReadOnlyObservableCollection<IIntellisenseSession> Sessions { get; }
    public IIntellisenseSession TopSession => mySessions.FirstOrDefault();

    public void PushSession(IIntellisenseSession session) => mySessions.Insert(0, session);

    public IIntellisenseSession PopSession()
    {
      var top = TopSession;
      mySessions.Remove(top);
      return top;
    }

    public void MoveSessionToTop(IIntellisenseSession session) => throw new NotSupportedException();
    public void CollapseAllSessions() => throw new NotSupportedException();
  }

  public class VsLightBulbSession : IAsyncLightBulbSession
  {
    public event EventHandler<SuggestedActionsUpdatedArgs> SuggestedActionsUpdated;

    public void RaiseSuggestedActionsUpdated(QuerySuggestedActionCompletionStatus status) =>
      SuggestedActionsUpdated?.Invoke(this, new SuggestedActionsUpdatedArgs(status, Enumerable.Empty<SuggestedActionSet>()));

#pragma warning disable CS0067 // No caller uses these.
    public event EventHandler PresenterChanged, Dismissed, Recalculated, Collapsed, Expanded;
#pragma warning restore CS0067
    public PropertyCollection Properties => throw new NotSupportedException();
    public ITextView TextView => throw new NotSupportedException();
    public IIntellisensePresenter Presenter => throw new NotSupportedException();
    public bool IsDismissed => throw new NotSupportedException();
    public bool IsCollapsed => throw new NotSupportedException();
    public bool IsExpanded => throw new NotSupportedException();
    public bool TrackMouse => throw new NotSupportedException();
    public SnapshotSpan ApplicableToSpan => throw new NotSupportedException();
    public ISuggestedActionCategorySet ActionCategories => throw new NotSupportedException();
    public QuerySuggestedActionCompletionStatus CurrentStatus => throw new NotSupportedException();
    public ITrackingPoint GetTriggerPoint(ITextBuffer textBuffer) => throw new NotSupportedException();
    public SnapshotPoint? GetTriggerPoint(ITextSnapshot textSnapshot) => throw new NotSupportedException();
    public void Start() => throw new NotSupportedException();
    public void Dismiss() => throw new NotSupportedException();
    public void Recalculate() => throw new NotSupportedException();
    public bool Match() => throw new NotSupportedException();
    public void Collapse() => throw new NotSupportedException();
    public void Expand() => throw new NotSupportedException();
    public void Reset() => throw new NotSupportedException();
    public QuerySuggestedActionCompletionStatus TryGetSuggestedActionSets(out IEnumerable<SuggestedActionSet> actionSets) => throw new NotSupportedException();
    public void PopulateWithData(ISuggestedActionCategorySet categories, IUIThreadOperationContext context) => throw new NotSupportedException();
    public Task<ImmutableArray<SuggestedActionSet>> PopulateWithDataAsync(ISuggestedActionCategorySet categories, IUIThreadOperationContext context) => throw new NotSupportedException();
  }
}
