// Stand-in for the add-in platform's utilities (logging, error policies, strings, lazy values,
// reflection helpers, collection and task helpers): written from the callers in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Util
{
  public interface ILogger
  {
    void Log(string level, string message);
  }

  public static class LoggerEx
  {
    public static void Trace(this ILogger logger, string message) => logger.Log("TRACE", message);
    public static void Verbose(this ILogger logger, object message) => logger.Log("VERBOSE", message?.ToString());
    public static void Warn(this ILogger logger, string message) => logger.Log("WARN", message);
    public static void Error(this ILogger logger, Exception exception, string message) => logger.Log("ERROR", $"{message} {exception}");

    /// <summary>
    /// Runs <paramref name="action"/>; an exception is logged and the default value returned.
    /// </summary>
    public static T Catch<T>(this ILogger logger, Func<T> action)
    {
      try
      {
        return action();
      }
      catch (Exception e)
      {
        logger.Error(e, "Caught:");
        return default;
      }
    }

    public static async Task<T> CatchAsync<T>(this ILogger logger, Func<Task<T>> action)
    {
      try
      {
        return await action();
      }
      catch (Exception e)
      {
        logger.Error(e, "Caught:");
        return default;
      }
    }
  }

  /// <summary>
  /// What a helper does with an exception it reports instead of throwing.
  /// </summary>
  public sealed class OnError
  {
    private readonly Action<Exception> myHandler;

    private OnError(Action<Exception> handler) => myHandler = handler;

    public static OnError Ignore { get; } = new(_ => { });
    public static OnError LogException { get; } = new(e => Logger.GetLogger("OnError").Error(e, "Reported:"));
    public static OnError Verbose(ILogger logger) => new(e => logger.Verbose(e));
    public static OnError Warn(ILogger logger) => new(e => logger.Warn(e.ToString()));

    public void Handle(Exception exception) => myHandler(exception);
  }

  public static class StringUtil
  {
    /// <summary>
    /// Quotes a text that is empty or holds white space; null gives "null".
    /// </summary>
    public static string QuoteIfNeeded(string text)
    {
      if (text == null) return "null";
      return text.Length == 0 || text.Any(char.IsWhiteSpace) ? "\"" + text + "\"" : text;
    }

    public static string GetStringOrErrorMessage(Func<string> getString)
    {
      try
      {
        return getString();
      }
      catch (Exception e)
      {
        return e.Message;
      }
    }
  }

  public static class Lazy
  {
    public static Lazy<T> Of<T>(Func<T> factory, bool isThreadSafe) => new(factory, isThreadSafe);
  }
}

namespace JetBrains.Util.Special
{
  public static class SpecialEx
  {
    public static string QuoteIfNeeded(this object value) => StringUtil.QuoteIfNeeded(value?.ToString());
  }
}

namespace JetBrains.Util.Logging
{
  /// <summary>
  /// Loggers write to <see cref="Lines"/>, where the host reads what was logged.
  /// </summary>
  public static class Logger
  {
    /// <summary>
    /// In this stub, every line from every category is appended to this one in-memory list, and
    /// nothing here removes lines. The platform's Logger instead passes lines on through its
    /// logging configuration.
    /// </summary>
    public static List<string> Lines { get; } = new();

    public static ILogger GetLogger(string category) => new CategoryLogger(category);
    public static ILogger GetLogger<T>() => GetLogger(typeof(T).FullName);

    private class CategoryLogger : ILogger
    {
      private readonly string myCategory;

      public CategoryLogger(string category) => myCategory = category;

      public void Log(string level, string message)
      {
        lock (Lines) Lines.Add($"{level} {myCategory}: {message}");
      }
    }
  }
}

namespace JetBrains.Reflection
{
  /// <summary>
  /// Reaches members by name; a failure is reported through <see cref="OnError"/> and gives null.
  /// </summary>
  public static class ReflectionEx
  {
    private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static object GetDynamicFieldOrProperty(this object instance, string name, OnError onError) =>
      Invoke(onError, () =>
      {
        var type = instance.GetType();
        var field = type.GetField(name, AnyInstance);
        if (field != null) return field.GetValue(instance);
        var property = type.GetProperty(name, AnyInstance) ?? throw new MissingMemberException(type.FullName, name);
        return property.GetValue(instance);
      });

    public static object InvokeDynamicMethodInfo(this object instance, string name, OnError onError, params object[] args) =>
      Invoke(onError, () => FindMethod(instance, name, args.Length, false).Invoke(instance, args));

    public static object InvokeDynamicGenericMethodInfo<T>(this object instance, string name, OnError onError, params object[] args) =>
      Invoke(onError, () => FindMethod(instance, name, args.Length, true).MakeGenericMethod(typeof(T)).Invoke(instance, args));

    private static MethodInfo FindMethod(object instance, string name, int parameterCount, bool generic) =>
      instance.GetType().GetMethods(AnyInstance).FirstOrDefault(method =>
        method.Name == name && method.IsGenericMethodDefinition == generic && method.GetParameters().Length == parameterCount)
      ?? throw new MissingMethodException(instance.GetType().FullName, name);

    private static object Invoke(OnError onError, Func<object> action)
    {
      try
      {
        return action();
      }
      catch (Exception e)
      {
        onError.Handle(e is TargetInvocationException { InnerException: { } inner } ? inner : e);
        return null;
      }
    }
  }
}

namespace JetBrains.Collections
{
  public static class KeyValuePairEx
  {
    public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
    {
      key = pair.Key;
      value = pair.Value;
    }
  }
}

namespace JetBrains.Threading
{
  public static class TaskEx
  {
    /// <summary>
    /// Lets a task run on without awaiting it; a failure is logged instead of going unobserved.
    /// </summary>
    public static void NoAwait(this Task task) =>
      task.ContinueWith(t => Logger.GetLogger("NoAwait").Error(t.Exception, "Task failed:"), TaskContinuationOptions.OnlyOnFaulted);
  }
}
