/*
 * Tests how the quick info component merges add-in content with the native quick info. Each case
 * builds a native item as a stacked container holding a description and an inner container, then
 * runs the component with a provider that returns fixed content. In one shape, the native item is
 * removed and only its inner container is kept, placed after the add-in content. Other shapes keep
 * the native item first and append the content. Null content adds nothing.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Lifetimes;
using JetBrains.Platform.VisualStudio.SinceVs10.TextControl.Intellisense;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.TextControl.Intellisense;
using JetBrains.Util.Logging;
using Microsoft.VisualStudio.Text.Adornments;
using Xunit;

public class QuickInfoTests
{
  /// <summary>
  /// Returns the same Content for any data, so each test decides what the add-in supplies; null
  /// stands for no content.
  /// </summary>
  private class ContentProvider : IQuickInfoContentProvider
  {
    public object Content;

    public object GetContent(QuickInfoData data) => Content;
  }

  /// <summary>
  /// Builds a single-run element whose classification defaults to "text".
  /// </summary>
  private static ClassifiedTextElement Text(string text, string classification = "text") => new(new ClassifiedTextRun(classification, text));

  private static ContainerElement NativeQuickInfo(ContainerElementStyle wrappedStyle, params object[] wrapped) =>
    new(ContainerElementStyle.Stacked, Text("description"), new ContainerElement(wrappedStyle, wrapped));

  /// <summary>
  /// The list starts with only the native item; the component edits it in place, and the list is
  /// returned for comparison.
  /// </summary>
  private static List<object> Augment(ContainerElement nativeQuickInfo, object content)
  {
    var items = new List<object> { nativeQuickInfo };
    new VsQuickInfoComponentSinceVs17(Lifetime.Eternal, null, null, new[] { new ContentProvider { Content = content } }, null,
      Logger.GetLogger("QuickInfo"), null).AugmentQuickInfoSession(items, new QuickInfoData());
    return items;
  }

  [Fact]
  public void TheNativeDuplicateIsReplacedByItsWrappedPartAfterTheAddInsContent()
  {
    var native = NativeQuickInfo(ContainerElementStyle.Wrapped, Text("(Extension) IEnumerable<TSource> | System.Linq"),
      new ClassifiedTextElement(new ClassifiedTextRun("text", "System", () => { }, null, default)));

    var items = Augment(native, "content");

    // The native item is gone: the content comes first, then the inner container, which is the
    // native item's last element.
    Assert.Equal(new[] { "content", native.Elements.Last() }, items);
  }

  [Fact]
  public void OtherShapesOrNoContentOfTheAddInLeaveTheNativeQuickInfo()
  {
    var shapes = new[]
    {
      NativeQuickInfo(ContainerElementStyle.Wrapped, Text("(Extension) IEnumerable<TSource> | System.Linq", "keyword")),
      NativeQuickInfo(ContainerElementStyle.Stacked, Text("(Extension) IEnumerable<TSource> | System.Linq")),
      NativeQuickInfo(ContainerElementStyle.Wrapped, Text("no separator and no navigation")),
      NativeQuickInfo(ContainerElementStyle.Wrapped, "not a classified text"),
    };
    // Each variant stays first, with the content appended after it.
    foreach (var native in shapes)
      Assert.Equal(new object[] { native, "content" }, Augment(native, "content"));

    var duplicate = NativeQuickInfo(ContainerElementStyle.Wrapped, Text("(Extension) IEnumerable<TSource> | System.Linq"));
    // With null content, even this native item is kept, and nothing is added.
    Assert.Equal(new object[] { duplicate }, Augment(duplicate, null));
  }
}
