using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace QgOne.Core {
  /// <summary>
  /// The context of one test method call: its Timer and the objects it adds.
  /// </summary>
  public class TestContext {
    internal List<object> added = new List<object>();

    public static TestContext Current {
      get;
      internal set;
    }

    public Stopwatch Timer {
      get;
    } = new Stopwatch();

    public void Add(object item) {
      added.Add(item);
    }
  }
}
