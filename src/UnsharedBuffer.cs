/*
 * The same wrapper as SharedBuffer but without the Singleton mark. Create builds an instance from
 * a spec and adds it to TestContext.Current, and the properties expose the spec's settings.
 */
using System;

using QgOne.Core;

namespace Cache_Test {
  [TestClass]
  public class UnsharedBuffer : Buffer {

    UnsharedBuffer(BufferSpec spec) : base (spec) {
    }

    [TestMethod]
    public static void Create(BufferSpec spec) {
      TestContext.Current.Add(new UnsharedBuffer(spec));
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
