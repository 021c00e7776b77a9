// Stand-in for the add-in platform's localization (JetBrains.Application.I18n): resource managers
// over an assembly's embedded .resources, the current culture component and plural choices.
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using JetBrains.Application.I18n.Plurals;
using JetBrains.DataFlow;

namespace JetBrains.Application.I18n
{
  /// <summary>
  /// Reads the texts of <c>baseName</c>.resources embedded in an assembly, for one culture.
  /// </summary>
  public class JetResourceManager
  {
    private readonly ResourceManager myResourceManager;
    private readonly CultureInfo myCulture;

    public JetResourceManager(string baseName, Assembly assembly, CultureInfo culture)
    {
      myResourceManager = new ResourceManager(baseName, assembly);
      myCulture = culture;
      ChoiceFormatter = new ChoiceFormatter(culture);
    }

    protected JetResourceManager() { }

    public ChoiceFormatter ChoiceFormatter { get; protected set; }

    public virtual string GetString(string name, CultureInfo culture) => myResourceManager.GetString(name, culture ?? myCulture);
  }

  /// <summary>
  /// Used when there is no culture component: it has no texts and no choice formatter.
  /// </summary>
  public class ErrorJetResourceManager : JetResourceManager
  {
    public static ErrorJetResourceManager Instance { get; } = new();

    public override string GetString(string name, CultureInfo culture) => $"<no resources: {name}>";
  }

  /// <summary>
  /// The host's current UI culture.
  /// </summary>
  public class CultureContextComponent
  {
    private readonly CultureInfo myCulture;

    public CultureContextComponent(CultureInfo culture) => myCulture = culture;

    public static IProperty<CultureContextComponent> Instance { get; } =
      new Property<CultureContextComponent>(nameof(Instance), new CultureContextComponent(CultureInfo.CurrentUICulture));

    public JetResourceManager CreateResourceManager(string baseName, Assembly assembly) => new(baseName, assembly, myCulture);
  }
}

namespace JetBrains.Application.I18n.Plurals
{
  /// <summary>
  /// Formats "{0:one|other}" as the plural form for the number; other formats as usual.
  /// </summary>
  public class ChoiceFormatter : IFormatProvider, ICustomFormatter
  {
    private readonly CultureInfo myCulture;

    public ChoiceFormatter(CultureInfo culture) => myCulture = culture;

    public object GetFormat(Type formatType) => formatType == typeof(ICustomFormatter) ? this : null;

    public string Format(string format, object arg, IFormatProvider formatProvider)
    {
      if (format == null || !format.Contains("|"))
        return arg is IFormattable formattable ? formattable.ToString(format, myCulture) : arg?.ToString();

      var forms = format.Split('|');
      return Convert.ToDecimal(arg, myCulture) == 1 ? forms[0] : forms[1];
    }
  }
}
