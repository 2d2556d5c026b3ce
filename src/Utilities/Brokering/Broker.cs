/*
 * Creates objects by name through reflection: a context entry in a table loaded once from the
 * config file, then the "DEFAULT" entry, then the name itself as a type name. One Broker per
 * context name is kept in a locked static map and is never removed. Each broker also has its own
 * cache, which CreateInstanceFromCache uses to return a single instance per name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Brokering
{
  /// <summary>
  /// Creates instances by name per context. The name-to-class table is the file "Broker.config"
  /// beside the assembly: one "context name class" line per entry, '#' starts a comment. A name
  /// that a context does not map is looked up in "DEFAULT", and else tried as a full type name.
  /// </summary>
  public sealed class Broker : IBroker
  {
    public const string DefaultContext = "DEFAULT";

    /// <summary>
    /// Keys are "context name", joined by one space, and compared case-sensitively.
    /// </summary>
    private static readonly Dictionary<string, string> table = LoadTable();

    private static readonly Dictionary<string, Broker> brokers = new Dictionary<string, Broker>();

    private readonly string context;

    private readonly Dictionary<string, object> cache = new Dictionary<string, object>();

    private Broker(string context)
    {
      this.context = context;
    }

    private static Dictionary<string, string> LoadTable()
    {
      var result = new Dictionary<string, string>();
      string path = Path.Combine(AppContext.BaseDirectory, "Broker.config");
      if (File.Exists(path))
      {
        foreach (string rawLine in File.ReadAllLines(path))
        {
          string line = rawLine.Trim();
          if (line.Length == 0 || line.StartsWith("#"))
          {
            continue;
          }
          // A null separator array splits on any whitespace; lines that do not have exactly three
          // tokens are ignored, and a later line with the same context and name replaces an
          // earlier one.
          string[] parts = line.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);
          if (parts.Length == 3)
          {
            result[parts[0] + " " + parts[1]] = parts[2];
          }
        }
      }
      return result;
    }

    public string ContextName
    {
      get { return context; }
    }

    /// <summary>The broker of a context; null means "DEFAULT".</summary>
    public static Broker GetBroker(string context)
    {
      context = context ?? DefaultContext;
      // The lock makes concurrent callers with the same context get the same Broker.
      lock (brokers)
      {
        Broker broker;
        if (!brokers.TryGetValue(context, out broker))
        {
          broker = new Broker(context);
          brokers[context] = broker;
        }
        return broker;
      }
    }

    public static object CreateInstance(string name, string context)
    {
      return GetBroker(context).CreateInstance(name);
    }

    public object CreateInstance(string name)
    {
      string className;
      // For context "X" and name "Foo" the lookups are "X Foo", then "DEFAULT Foo", then "Foo" as
      // a class name.
      if (!table.TryGetValue(context + " " + name, out className) && !table.TryGetValue(DefaultContext + " " + name, out className))
      {
        className = name;
      }
      Type type = FindType(className);
      if (type == null)
      {
        throw new BrokerObjectCreationException("No class for '" + name + "' in broker context '" + context + "'");
      }
      try
      {
        // Passing true lets a non-public parameterless constructor be used.
        return Activator.CreateInstance(type, true);
      }
      catch (Exception e)
      {
        throw new BrokerObjectCreationException("Could not create '" + className + "' for '" + name + "' in broker context '" + context + "'", e);
      }
    }

    public object CreateInstanceFromCache(string name)
    {
      lock (cache)
      {
        object instance;
        if (!cache.TryGetValue(name, out instance))
        {
          // Creation runs inside the lock; if it throws, nothing is cached and the next call tries
          // again.
          instance = CreateInstance(name);
          cache[name] = instance;
        }
        return instance;
      }
    }

    private static Type FindType(string className)
    {
      // Type.GetType resolves assembly-qualified names and types in the calling assembly or core
      // library; otherwise the first loaded assembly that defines the name wins.
      Type type = Type.GetType(className);
      if (type != null)
      {
        return type;
      }
      foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        type = assembly.GetType(className);
        if (type != null)
        {
          return type;
        }
      }
      return null;
    }
  }
}
