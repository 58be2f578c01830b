/*
 * Walks a filled int buffer as a chain: each read uses the value just read as the next index, so
 * every read waits on the one before it. The fill decides the path. Sequential steps 0,1,2,…;
 * Stride jumps from block to block; Random follows the shuffled values. The number of reads is
 * CountIterations × CountItems, rounded down to a multiple of 16. The walk runs on an array, on a
 * List<int>, or on either one through IList<int>.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using QgOne.Core;

namespace Cache_Test {
  [TestClass]
  public class ReadBuffer {

    void ReadArray(Buffer b) {
      int i = 0;
      int index = 0;
      // Each pass makes 16 reads, hence the division: a k004 IntArray gives 16384 × 1024 / 16 =
      // 1048576 passes. The product equals 67108864 / ItemSize, so it fits in an int.
      int totalSteps = b.spec.CountIterations * b.spec.CountItems / 16;
      int[] array = b.intArray;

      for (;  i != totalSteps;  ++i) {
        // Every value the fill writes is below CountItems, so each result is itself a valid index
        // for the next read.
        index = array[index];
                index = array[index];
                index = array[index];
                index = array[index];
                index = array[index];
                index = array[index];
                index = array[index];
                index = array[index];
                index = array[index];
                index = array[index];
                index = array[index];
                index = array[index];
                index = array[index];
                index = array[index];
                index = array[index];
                index = array[index];
      }
    }

    void ReadList(Buffer b) {
      int i = 0;
      int index = 0;
      int totalSteps = b.spec.CountIterations * b.spec.CountItems / 16;
      List<int> list = b.listInts;

      for (;  i != totalSteps; ++i) {
        // This is the same chain as ReadArray, but each read goes through List<int>'s indexer
        // instead of a raw array access.
        index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
      }
    }

    /// <summary>
    /// Uses the same 16-read chain, but every read is an interface call on IList&lt;int&gt;,
    /// whether the list is an array or a List&lt;int&gt;. iterations is the total read count and is
    /// divided by 16 here.
    /// </summary>
    void ReadIList(IList<int> list, int iterations) {
      int i = 0;
      int index = 0;

      for (int n = iterations/16;  i != n; ++i) {
        index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
                index = list[index];
      }
    }

    [TestMethod]
    public void ReadUnshared(UnsharedBuffer b) {
      // Types other than IntArray and ListInt do no reading, but the buffer is still handed to
      // TestContext.Current.Add.
      if (b.DataType == BufferSpec.DataTypeEnum.IntArray) {
        ReadArray(b);
      }
      else if (b.DataType == BufferSpec.DataTypeEnum.ListInt) {
        ReadList(b);
      }
      TestContext.Current.Add(b);
    }

    [TestMethod]
    public void ReadUnsharedIList(UnsharedBuffer b) {
      if (b.DataType == BufferSpec.DataTypeEnum.IntArray) {
        ReadIList(b.intArray, b.spec.CountIterations * b.spec.CountItems);
      }
      else if (b.DataType == BufferSpec.DataTypeEnum.ListInt) {
        ReadIList(b.listInts, b.spec.CountIterations * b.spec.CountItems);
      }
      TestContext.Current.Add(b);
    }
  }
}
