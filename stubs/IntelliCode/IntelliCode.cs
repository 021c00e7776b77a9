// Stand-in for Visual Studio's IntelliCode assembly: its options singleton and its inline suggestion
// broker with a suggestion session, which the product reaches only by name.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.VisualStudio.IntelliCode.Core.Settings
{
  public class IntelliCodeOptions
  {
    private readonly Dictionary<string, object> myUserValues = new();

    public static IntelliCodeOptions Instance { get; } = new();

    public bool WholeLineCompletions => myUserValues.TryGetValue(nameof(WholeLineCompletions), out var value) && (bool) value;

    public void SetUserValue<T>(string optionName, bool isUserOption, T value, bool save) => myUserValues[optionName] = value;
  }
}

namespace Microsoft.VisualStudio.IntelliCode.SuggestionService.Implementation
{
  public class SuggestionBroker
  {
    public SuggestionSession Session { get; set; }
  }

  public class SuggestionSession
  {
    /// <summary>
    /// The reason of the dismissal, null while the session is active.
    /// </summary>
    public int? DismissReason { get; private set; }

    public Task DismissAsync(int reason, CancellationToken cancellationToken)
    {
      DismissReason = reason;
      return Task.CompletedTask;
    }
  }
}
