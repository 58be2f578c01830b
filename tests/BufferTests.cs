/*
 * Checks, through xUnit, the counts a BufferSpec derives from Size and DataType and the contents
 * UnsharedBuffer.Create leaves in the buffer it adds to TestContext.Current. Create installs a
 * fresh context before each call, so the single added object is the new buffer. Fill then reads
 * whichever of intArray or listInts is set as one IList<int>.
 */
using System.Collections.Generic;
using System.Linq;

using Cache_Test;
using Xunit;
using TestContext = QgOne.Core.TestContext;

// Main and the buffers share the Console and TestContext.Current, so no two tests overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cache_Test.Tests {
  public class BufferTests {
    static UnsharedBuffer Create(BufferSpec spec) {
      // Single expects exactly one added object, so a context left over from an earlier test would
      // make it throw.
      TestContext.Current = new TestContext();
      UnsharedBuffer.Create(spec);
      return (UnsharedBuffer)TestContext.Current.added.Single();
    }

    static IList<int> Fill(BufferSpec.DataTypeEnum dataType, BufferSpec.FillTypeEnum fillType,
        BufferSpec.SizeEnum size, BufferSpec.SizeEnum strideSize) {
      UnsharedBuffer buffer = Create(new BufferSpec { Size = size, DataType = dataType, FillType = fillType, StrideSize = strideSize });
      // The cast gives both operands the type IList<int>, so an int[] or a List<int> comes back; a
      // null intArray falls through to listInts.
      return (IList<int>)buffer.intArray ?? buffer.listInts;
    }

    /// <summary>
    /// In each row the item count times the item size is the size in bytes: 1024×1 = 1024, 262144×4
    /// = 1048576, 2×8 = 16.
    /// </summary>
    [Theory]
    [InlineData(BufferSpec.SizeEnum.k001, BufferSpec.DataTypeEnum.ByteArray, 1, 1024, 65536)]
    [InlineData(BufferSpec.SizeEnum.m001, BufferSpec.DataTypeEnum.ListInt, 4, 262144, 64)]
    [InlineData(BufferSpec.SizeEnum.n016, BufferSpec.DataTypeEnum.LongArray, 8, 2, 4194304)]
    public void SpecCountsFollowSizeAndDataType(BufferSpec.SizeEnum size, BufferSpec.DataTypeEnum dataType,
        int itemSize, int countItems, int countIterations) {
      BufferSpec spec = new BufferSpec { Size = size, DataType = dataType };

      Assert.Equal(itemSize, spec.ItemSize);
      Assert.Equal(countItems, spec.CountItems);
      Assert.Equal(countIterations, spec.CountIterations);
    }

    /// <summary>
    /// Sequential n016 holds four ints, each the next index and the last wrapping to 0; Stride n032
    /// holds eight, each pair pointing at the next pair's start and the last pair at 0.
    /// </summary>
    [Theory]
    [InlineData(BufferSpec.DataTypeEnum.IntArray, BufferSpec.FillTypeEnum.Sequential, BufferSpec.SizeEnum.n016,
      new int[] { 1, 2, 3, 0 })]
    [InlineData(BufferSpec.DataTypeEnum.ListInt, BufferSpec.FillTypeEnum.Stride, BufferSpec.SizeEnum.n032,
      new int[] { 2, 2, 4, 4, 6, 6, 0, 0 })]
    public void FillsGiveTheCommentsExamples(BufferSpec.DataTypeEnum dataType, BufferSpec.FillTypeEnum fillType,
        BufferSpec.SizeEnum size, int[] expected) {
      // StrideSize n008 is 2 four-byte items.
      Assert.Equal(expected, Fill(dataType, fillType, size, BufferSpec.SizeEnum.n008));
    }

    [Fact]
    public void HashSetBufferHoldsEachIndexInItsSet() {
      UnsharedBuffer buffer = Create(new BufferSpec { Size = BufferSpec.SizeEnum.n016, DataType = BufferSpec.DataTypeEnum.HashSetInt });

      // A HashSetInt spec leaves intArray unset; the four n016 indexes appear only in the set.
      Assert.Null(buffer.intArray);
      Assert.Equal(new HashSet<int> { 0, 1, 2, 3 }, buffer.hashSetInts);
    }

    [Fact]
    public void RandomFillIsAPermutation() {
      IList<int> list = Fill(BufferSpec.DataTypeEnum.IntArray, BufferSpec.FillTypeEnum.Random,
        BufferSpec.SizeEnum.k004, BufferSpec.SizeEnum.n004);

      // Sorted, the 1024 k004 ints must be exactly 0 to 1023, each once.
      Assert.Equal(Enumerable.Range(0, 1024), list.OrderBy(i => i));
      // Not being the sequential chain (i + 1) % 1024 shows the order really was shuffled.
      Assert.NotEqual(Enumerable.Range(0, 1024).Select(i => (i + 1) % 1024), list);
    }
  }
}
