// Stand-in for the add-in platform's lifetimes, signals and properties (JetBrains.Lifetimes,
// JetBrains.Collections.Viewable, JetBrains.DataFlow): written from the callers in src/.
using System;
using System.Collections.Generic;
using JetBrains.Collections.Viewable;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Special;

namespace JetBrains.Lifetimes
{
  /// <summary>
  /// Owns a lifetime; terminating it runs the termination actions in reverse order, once.
  /// </summary>
  public class LifetimeDefinition
  {
    private readonly List<Action> myActions = new();

    public LifetimeDefinition() { }

    /// <summary>
    /// A nested definition ends when its parent ends.
    /// </summary>
    public LifetimeDefinition(Lifetime parent) => parent.OnTermination(Terminate);

    public Lifetime Lifetime => new(this);
    public bool IsAlive { get; private set; } = true;

    public void Terminate()
    {
      Action[] actions;
      lock (myActions)
      {
        if (!IsAlive) return;
        IsAlive = false;
        actions = myActions.ToArray();
        myActions.Clear();
      }

      for (var i = actions.Length - 1; i >= 0; i--)
        actions[i]();
    }

    internal void Add(Action action)
    {
      lock (myActions)
        if (IsAlive)
        {
          myActions.Add(action);
          return;
        }

      action();
    }
  }

  /// <summary>
  /// The default lifetime is <see cref="Eternal"/>: it never ends.
  /// </summary>
  public readonly struct Lifetime
  {
    private readonly LifetimeDefinition myDefinition;

    internal Lifetime(LifetimeDefinition definition) => myDefinition = definition;

    public static Lifetime Eternal => default;
    public bool IsAlive => myDefinition?.IsAlive ?? true;

    public void OnTermination(Action action) => myDefinition?.Add(action);

    public void Bracket(Action opening, Action closing)
    {
      if (!IsAlive) return;
      opening();
      OnTermination(closing);
    }
  }
}

namespace JetBrains.Collections.Viewable
{
  public interface ISignal<T>
  {
    void Advise(Lifetime lifetime, Action<T> handler);
  }

  public class Signal<T> : ISignal<T>
  {
    private readonly List<Action<T>> myHandlers = new();

    public virtual void Advise(Lifetime lifetime, Action<T> handler)
    {
      lock (myHandlers) myHandlers.Add(handler);
      lifetime.OnTermination(() => { lock (myHandlers) myHandlers.Remove(handler); });
    }

    public void Fire(T value)
    {
      Action<T>[] handlers;
      lock (myHandlers) handlers = myHandlers.ToArray();
      foreach (var handler in handlers) handler(value);
    }
  }

  public static class ViewableEx
  {
    /// <summary>
    /// Runs <paramref name="action"/> with a nested lifetime each time the value turns true; that
    /// lifetime ends when the value turns false or <paramref name="lifetime"/> ends.
    /// </summary>
    public static void WhenTrue(this IProperty<bool> property, Lifetime lifetime, Action<Lifetime> action)
    {
      LifetimeDefinition definition = null;
      property.Change.Advise(lifetime, args =>
      {
        if (args.New && definition == null)
        {
          definition = new LifetimeDefinition(lifetime);
          action(definition.Lifetime);
        }
        else if (!args.New && definition != null)
        {
          var ending = definition;
          definition = null;
          ending.Terminate();
        }
      });
    }
  }
}

namespace JetBrains.DataFlow
{
  public class PropertyChangedEventArgs<T>
  {
    public PropertyChangedEventArgs(bool hasOld, T old, T @new)
    {
      HasOld = hasOld;
      Old = old;
      New = @new;
    }

    public bool HasOld { get; }
    public T Old { get; }
    public bool HasNew => true;
    public T New { get; }
  }

  public interface IProperty<T>
  {
    string Id { get; }
    T Value { get; set; }

    /// <summary>
    /// Advising calls the handler at once with the current value, then on every change.
    /// </summary>
    ISignal<PropertyChangedEventArgs<T>> Change { get; }

    void SetValue(T value);
  }

  public class Property<T> : IProperty<T>
  {
    private readonly ChangeSignal myChange;
    private T myValue;

    public Property(string id, T value = default)
    {
      Id = id;
      myValue = value;
      myChange = new ChangeSignal(this);
    }

    public string Id { get; }
    public ISignal<PropertyChangedEventArgs<T>> Change => myChange;

    public T Value
    {
      get => myValue;
      set
      {
        var old = myValue;
        if (EqualityComparer<T>.Default.Equals(old, value)) return;
        myValue = value;
        myChange.Fire(new PropertyChangedEventArgs<T>(true, old, value));
      }
    }

    public void SetValue(T value) => Value = value;

    private class ChangeSignal : Signal<PropertyChangedEventArgs<T>>
    {
      private readonly Property<T> myOwner;

      public ChangeSignal(Property<T> owner) => myOwner = owner;

      public override void Advise(Lifetime lifetime, Action<PropertyChangedEventArgs<T>> handler)
      {
        base.Advise(lifetime, handler);
        handler(new PropertyChangedEventArgs<T>(false, default, myOwner.Value));
      }
    }
  }

  public static class PropertyEx
  {
    /// <summary>
    /// Logs each change of the value, with the old and the new value.
    /// </summary>
    public static void LogChanges<T>(this IProperty<T> property, Lifetime lifetime, ILogger logger) =>
      property.Change.Advise(lifetime, args =>
      {
        if (args.HasOld)
          logger.Verbose($"{property.Id} changed: {args.Old.QuoteIfNeeded()} -> {args.New.QuoteIfNeeded()}");
      });
  }
}
