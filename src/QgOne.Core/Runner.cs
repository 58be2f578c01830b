using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace QgOne.Core {
  /// <summary>
  /// Runs every [TestMethod] of the [TestClass]es in this assembly once for each spec
  /// that the command line's Name=Value[,Value...] settings give, one line a call.
  /// </summary>
  public static class Runner {
    public static int Main(string[] args) {
      Type[] types = typeof(Runner).Assembly.GetTypes();
      Type settable = types.First(t => t.IsDefined(typeof(SettableAttribute)));
      PropertyInfo[] properties = settable.GetProperties().Where(p => p.GetSetMethod() != null).ToArray();
      // A property that is not named takes every value of its enum.
      Dictionary<string, object[]> values = properties.ToDictionary(p => p.Name,
        p => Enum.GetValues(p.PropertyType).Cast<object>().ToArray());

      foreach (string arg in args) {
        string[] pair = arg.Split('=', 2);
        PropertyInfo property = properties.FirstOrDefault(p => p.Name == pair[0]);
        if (property == null || pair.Length != 2) {
          Console.Error.WriteLine("unknown setting " + pair[0]);
          return 1;
        }
        string[] names = pair[1].Split(',');
        string unknown = names.FirstOrDefault(n => !Enum.IsDefined(property.PropertyType, n));
        if (unknown != null) {
          Console.Error.WriteLine("unknown value " + unknown + " for " + property.Name);
          return 1;
        }
        values[property.Name] = names.Select(n => Enum.Parse(property.PropertyType, n)).ToArray();
      }

      List<object[]> combinations = new List<object[]> { new object[0] };
      foreach (PropertyInfo property in properties) {
        combinations = combinations.SelectMany(c => values[property.Name].Select(v => c.Append(v).ToArray())).ToList();
      }

      Type[] testClasses = types.Where(t => t.IsDefined(typeof(TestClassAttribute))).ToArray();
      foreach (object[] combination in combinations) {
        object spec = Activator.CreateInstance(settable);
        for (int i = 0;  i != properties.Length;  ++i) {
          properties[i].SetValue(spec, combination[i]);
        }
        string settings = string.Join(" ", properties.Select((p, i) => p.Name + "=" + combination[i]));
        RunSpec(spec, settings, testClasses);
      }
      return 0;
    }

    static void RunSpec(object spec, string settings, Type[] testClasses) {
      Dictionary<Type, object> singletons = new Dictionary<Type, object>();
      foreach (Type type in testClasses) {
        foreach (MethodInfo method in TestMethods(type, BindingFlags.Instance)) {
          object[] arguments = method.GetParameters()
            .Select(p => Argument(p.ParameterType, spec, settings, singletons)).ToArray();
          Call(method, Activator.CreateInstance(type), arguments, settings);
        }
      }
    }

    static IEnumerable<MethodInfo> TestMethods(Type type, BindingFlags binding) {
      return type.GetMethods(BindingFlags.Public | binding).Where(m => m.IsDefined(typeof(TestMethodAttribute)));
    }

    /// <summary>
    /// The spec itself, or the object that a test class's static [TestMethod] adds for the spec:
    /// made once per spec for a [Singleton] class, afresh for each call otherwise.
    /// </summary>
    static object Argument(Type type, object spec, string settings, Dictionary<Type, object> singletons) {
      if (type.IsInstanceOfType(spec)) {
        return spec;
      }
      object made;
      if (!singletons.TryGetValue(type, out made)) {
        TestContext context = Call(TestMethods(type, BindingFlags.Static).First(), null, new object[] { spec }, settings);
        made = context.added.FirstOrDefault(type.IsInstanceOfType);
        if (type.IsDefined(typeof(SingletonAttribute))) {
          singletons[type] = made;
        }
      }
      return made;
    }

    /// <summary>
    /// Calls the method with a new TestContext and prints its line: the Timer's time where the
    /// method used it, else the whole call's, or the failure.
    /// </summary>
    static TestContext Call(MethodInfo method, object target, object[] arguments, string settings) {
      TestContext context = new TestContext();
      TestContext.Current = context;
      string result;
      Stopwatch whole = Stopwatch.StartNew();
      try {
        method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, arguments, null);
        whole.Stop();
        TimeSpan time = context.Timer.ElapsedTicks != 0 ? context.Timer.Elapsed : whole.Elapsed;
        result = time.TotalMilliseconds.ToString("F3", CultureInfo.InvariantCulture) + " ms";
      }
      catch (Exception e) {
        result = "failed: " + e.Message;
      }
      Console.WriteLine(method.DeclaringType.Name + "." + method.Name + " " + settings + " " + result);
      return context;
    }
  }
}
