using System;

namespace QgOne.Core {
  /// <summary>
  /// Marks the class whose public settable properties are taken from the command line.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class SettableAttribute : Attribute {
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class TestClassAttribute : Attribute {
  }

  [AttributeUsage(AttributeTargets.Method)]
  public class TestMethodAttribute : Attribute {
  }

  /// <summary>
  /// A test class whose object is made once per spec and handed to every method that takes it.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class SingletonAttribute : Attribute {
  }
}
