/*
 * Wraps a Buffer in a type marked Singleton that can be built only through the static Create,
 * which adds the new instance to TestContext.Current. Its read-only properties expose the spec's
 * Size, DataType, FillType and StrideSize.
 */
using System;

using QgOne.Core;

namespace Cache_Test {
  [Singleton]
  [TestClass]
  public class SharedBuffer : Buffer {

    SharedBuffer(BufferSpec spec) : base (spec) {
    }

    [TestMethod]
    public static void Create(BufferSpec spec) {
      TestContext.Current.Add(new SharedBuffer(spec));
    }

    public BufferSpec.SizeEnum Size {
      get { return spec.Size; }
    }

    public BufferSpec.DataTypeEnum DataType {
      get { return spec.DataType; }
    }

    public BufferSpec.FillTypeEnum FillType {
      get { return spec.FillType; }
    }

    public BufferSpec.SizeEnum StrideSize {
      get { return spec.StrideSize; }
    }
  }
}
