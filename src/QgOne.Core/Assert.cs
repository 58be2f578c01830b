/*
 * Throws an Exception with the formatted message when the type's default equality comparer finds
 * the values unequal.
 */
using System;
using System.Collections.Generic;

namespace QgOne.Core {
  public static class Assert {
    public static void AreEqual<T>(T expected, T actual, string format, params object[] args) {
      if (!EqualityComparer<T>.Default.Equals(expected, actual)) {
        throw new Exception(string.Format(format, args));
      }
    }
  }
}
