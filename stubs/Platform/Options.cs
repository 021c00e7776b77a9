// Stand-in for the add-in platform's options dialog: the options page attribute, a simple options
// page with its items, and the settings context the page edits.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using JetBrains.Application.UI.Options.OptionsDialog;
using JetBrains.Application.UI.Options.OptionsDialog.SimpleOptions.ViewModel;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.Options
{
  public sealed class OptionsPageAttribute : Attribute
  {
    public OptionsPageAttribute(string id, string name, object image)
    {
      Id = id;
      Name = name;
    }

    public string Id { get; }
    public string Name { get; }
    public string ParentId { get; set; }
    public OptionPageNestingType NestingType { get; set; }
  }

  /// <summary>
  /// The values of settings keys by member, as the options dialog edits them.
  /// </summary>
  public class OptionsSettingsSmartContext
  {
    private readonly Dictionary<string, object> myValues = new();

    /// <summary>
    /// Fired with the entry's name after a value changes.
    /// </summary>
    public Signal<string> Changed { get; } = new();

    /// <summary>
    /// A value that was never set is the default of the entry's type.
    /// </summary>
    public object GetValue(LambdaExpression entry) =>
      myValues.TryGetValue(NameOf(entry), out var value) ? value
      : entry.ReturnType.IsValueType ? Activator.CreateInstance(entry.ReturnType) : null;

    public void SetValue(LambdaExpression entry, object value)
    {
      myValues[NameOf(entry)] = value;
      Changed.Fire(NameOf(entry));
    }

    public static string NameOf(LambdaExpression entry) => entry.Parameters[0].Type.Name + "." + ((MemberExpression) entry.Body).Member.Name;
  }
}

namespace JetBrains.Application.UI.Options.OptionsDialog
{
  public enum OptionPageNestingType
  {
    Subpage
  }
}

namespace JetBrains.Application.UI.Options.OptionsDialog.SimpleOptions.ViewModel
{
  public enum BindingStyle
  {
    IsEnabledProperty
  }

  /// <summary>
  /// An item of a simple options page; a header is just its text.
  /// </summary>
  public class OptionItemViewModel
  {
    public OptionItemViewModel(string text) => Text = text;

    public string Text { get; }
    public bool IsEnabled { get; set; } = true;
  }

  /// <summary>
  /// A checkbox whose value is a bool entry of the settings key <typeparamref name="TKey"/>.
  /// </summary>
  public class BoolOptionViewModel<TKey> : OptionItemViewModel
  {
    private readonly OptionsSettingsSmartContext myContext;
    private readonly LambdaExpression myEntry;

    public BoolOptionViewModel(string text, OptionsSettingsSmartContext context, LambdaExpression entry) : base(text)
    {
      myContext = context;
      myEntry = entry;
    }

    public bool Checked
    {
      get => (bool) myContext.GetValue(myEntry);
      set => myContext.SetValue(myEntry, value);
    }
  }
}

namespace JetBrains.Application.UI.Options.OptionsDialog.SimpleOptions
{
  public class SimpleOptionsPage
  {
    private readonly Lifetime myLifetime;
    private readonly OptionsSettingsSmartContext myContext;

    public SimpleOptionsPage(Lifetime lifetime, OptionsSettingsSmartContext optionsSettingsSmartContext)
    {
      myLifetime = lifetime;
      myContext = optionsSettingsSmartContext;
    }

    public List<OptionItemViewModel> Items { get; } = new();

    protected void AddHeader(string text) => Items.Add(new OptionItemViewModel(text));

    protected BoolOptionViewModel<TKey> AddBoolOption<TKey, TEntry>(Expression<Func<TKey, TEntry>> entry, string text)
    {
      var option = new BoolOptionViewModel<TKey>(text, myContext, entry);
      Items.Add(option);
      return option;
    }

    /// <summary>
    /// Keeps the option's enabled state equal to the converted setting while the page lives.
    /// </summary>
    protected void AddBinding<TKey, TEntry>(BoolOptionViewModel<TKey> option, BindingStyle style,
      Expression<Func<TKey, TEntry>> entry, Func<TEntry, object> converter)
    {
      void Update() => option.IsEnabled = (bool) converter((TEntry) myContext.GetValue(entry));
      myContext.Changed.Advise(myLifetime, name =>
      {
        if (name == OptionsSettingsSmartContext.NameOf(entry)) Update();
      });
      Update();
    }
  }
}
