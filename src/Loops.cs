/*
 * Times different ways of summing every element of a buffer, each repeated CountIterations times,
 * so that only the loop shape, the element type or the container changes between tests. Each
 * private method checks the buffer's DataType, copies whatever it copies into locals, and brackets
 * just the nested loops with TestContext.Current.Timer Start and Stop, which keeps the check and
 * the setup out of the measured time. Each method is exposed twice: the Shared_ test takes a
 * SharedBuffer, and the Unshared_ test takes an UnsharedBuffer and passes it to
 * TestContext.Current.Add after the run. The int sum wraps in C#'s default unchecked arithmetic.
 */
using System;

using QgOne.Core;

namespace Cache_Test {
  [TestClass]
  public class Loops {

    /// <summary>
    /// Iterate over the array and get the sum of the integers.
    /// </summary>
    /// <param name="b">the array to get the sum of</param>
    void For1_For1(Buffer b) {
      // Only an IntArray buffer has intArray allocated, and every other type leaves it null, so
      // the type is checked before the loops touch it.
      Assert.AreEqual<BufferSpec.DataTypeEnum>(BufferSpec.DataTypeEnum.IntArray,
        b.spec.DataType, "For1_For1 called with wrong type {0}", b.spec.DataType);

      int sum = 0;

      // The timer starts only after the check, so a failed assertion happens before any timing
      // begins.
      TestContext.Current.Timer.Start();

      // Both loop bounds are read through b.spec properties on every loop test, rather than from
      // locals as in For3_For3.
      for (int execution = 0;  execution != b.spec.CountIterations;  ++execution) {
        for (int element = 0; element != b.spec.CountItems; ++element) {
          sum += b.intArray[element];
        }
      }

      TestContext.Current.Timer.Stop();
    }

    [TestMethod]
    public void Shared_For1_For1(SharedBuffer b) {
      For1_For1(b);
    }

    [TestMethod]
    public void Unshared_For1_For1(UnsharedBuffer b) {
      For1_For1(b);
      // Unlike Shared_For1_For1, this test hands the buffer to TestContext.Current.Add once the
      // run is done; every Unshared_ test below does the same.
      TestContext.Current.Add(b);
    }

    /// <summary>
    /// Iterate over the array and get the sum of the integers.
    /// </summary>
    /// <param name="b">the array to get the sum of</param>
    void For1_For2(Buffer b) {
      Assert.AreEqual<BufferSpec.DataTypeEnum>(BufferSpec.DataTypeEnum.IntArray,
        b.spec.DataType, "For1_For2 called with wrong type {0}", b.spec.DataType);

      int sum = 0;

      TestContext.Current.Timer.Start();

      // The outer bound still reads b.spec.CountIterations on each test, as in For1_For1.
      for (int execution = 0; execution != b.spec.CountIterations; ++execution) {
        // The inner bound is the array's own Length instead of CountItems. The two agree because
        // the constructor sized intArray to CountItems.
        for (int element = 0; element != b.intArray.Length; ++element) {
          sum += b.intArray[element];
        }
      }

      TestContext.Current.Timer.Stop();
    }

    [TestMethod]
    public void Shared_For1_For2(SharedBuffer b) {
      For1_For2(b);
    }

    [TestMethod]
    public void Unshared_For1_For2(UnsharedBuffer b) {
      For1_For2(b);
      TestContext.Current.Add(b);
    }

    /// <summary>
    /// Iterate over the array and get the sum of the integers.
    /// </summary>
    /// <param name="b">the array to get the sum of</param>
    void For3_For3(Buffer b) {
      Assert.AreEqual<BufferSpec.DataTypeEnum>(BufferSpec.DataTypeEnum.IntArray,
        b.spec.DataType, "For3_For3 called with wrong type {0}", b.spec.DataType);

      int sum = 0;
      // Both counts are copied into locals before the timer starts, so the loop tests compare
      // against locals instead of calling properties.
      int countIterations = b.spec.CountIterations;
      int countItems = b.spec.CountItems;

      TestContext.Current.Timer.Start();

      for (int execution = 0;  execution != countIterations;  ++execution) {
        for (int element = 0; element != countItems; ++element) {
          // Each read still loads b.intArray through the buffer's field, unlike For4_Unroll3,
          // which holds the array in a local.
          sum += b.intArray[element];
        }
      }

      TestContext.Current.Timer.Stop();
    }

    [TestMethod]
    public void Shared_For3_For3(SharedBuffer b) {
      For3_For3(b);
    }

    [TestMethod]
    public void Unshared_For3_For3(UnsharedBuffer b) {
      For3_For3(b);
      TestContext.Current.Add(b);
    }

    /// <summary>
    /// Iterate over the array and get the sum of the integers.
    /// </summary>
    /// <param name="b">the array to get the sum of</param>
    void For4_For4(Buffer b) {
      Assert.AreEqual<BufferSpec.DataTypeEnum>(BufferSpec.DataTypeEnum.IntArray,
        b.spec.DataType, "For4_For4 called with wrong type {0}", b.spec.DataType);

      int sum = 0;
      int countIterations = b.spec.CountIterations;
      int countItems = b.spec.CountItems;

      TestContext.Current.Timer.Start();

      for (int execution = 0;  execution != countIterations;  ++execution) {
        // This is the same nested loop over locals as For3_For3; only the spacing differs.
        for (int element = 0;  element != countItems;  ++element) {
          sum += b.intArray[element];
        }
      }

      TestContext.Current.Timer.Stop();
    }

    [TestMethod]
    public void Shared_For4_For4(SharedBuffer b) {
      For4_For4(b);
    }

    [TestMethod]
    public void Unshared_For4_For4(UnsharedBuffer b) {
      For4_For4(b);
      TestContext.Current.Add(b);
    }

    /// <summary>
    /// Iterate over the array and get the sum of the integers.
    /// </summary>
    /// <param name="b">the array to get the sum of</param>
    void For4_For5(Buffer b) {
      Assert.AreEqual<BufferSpec.DataTypeEnum>(BufferSpec.DataTypeEnum.IntArray,
        b.spec.DataType, "For4_For5 called with wrong type {0}", b.spec.DataType);

      int sum = 0;
      int countIterations = b.spec.CountIterations;
      int countItems = b.spec.CountItems;

      TestContext.Current.Timer.Start();

      for (int execution = 0; execution != countIterations; ++execution) {
        // This is again the same nested loop over locals, differing from For4_For4 only in
        // spacing.
        for (int element = 0; element != countItems; ++element) {
          sum += b.intArray[element];
        }
      }

      TestContext.Current.Timer.Stop();
    }

    [TestMethod]
    public void Shared_For4_For5(SharedBuffer b) {
      For4_For5(b);
    }

    [TestMethod]
    public void Unshared_For4_For5(UnsharedBuffer b) {
      For4_For5(b);
      TestContext.Current.Add(b);
    }

    /// <summary>
    /// Iterate over the array and get the sum of the integers.
    /// </summary>
    /// <param name="b">the array to get the sum of</param>
    void For4_Foreach(Buffer b) {
      Assert.AreEqual<BufferSpec.DataTypeEnum>(BufferSpec.DataTypeEnum.IntArray,
        b.spec.DataType, "For4_Foreach called with wrong type {0}", b.spec.DataType);

      int sum = 0;
      // Only the iteration count is copied into a local. foreach over an int[] walks from index 0
      // up to the array's Length, so CountItems is not needed.
      int countIterations = b.spec.CountIterations;

      TestContext.Current.Timer.Start();

      for (int execution = 0; execution != countIterations; ++execution) {
        foreach (int item in b.intArray) {
          sum += item;
        }
      }

      TestContext.Current.Timer.Stop();
    }

    [TestMethod]
    public void Shared_For4_Foreach(SharedBuffer b) {
      For4_Foreach(b);
    }

    [TestMethod]
    public void Unshared_For4_Foreach(UnsharedBuffer b) {
      For4_Foreach(b);
      TestContext.Current.Add(b);
    }

    /// <summary>
    /// Iterate over the array and get the sum of the integers.
    /// </summary>
    /// <param name="b">the list to get the sum of</param>
    void For4_Foreach_List(Buffer b) {
      // The check is for ListInt, because only that type allocates and fills listInts.
      Assert.AreEqual<BufferSpec.DataTypeEnum>(BufferSpec.DataTypeEnum.ListInt,
        b.spec.DataType, "For4_Foreach_List called with wrong type {0}", b.spec.DataType);

      int sum = 0;
      int countIterations = b.spec.CountIterations;

      TestContext.Current.Timer.Start();

      for (int execution = 0;  execution != countIterations;  ++execution) {
        // foreach over a List<int> goes through the list's enumerator rather than indexing an
        // array. The list must not change during the loop, or the enumerator throws.
        foreach (int item in b.listInts) {
          sum += item;
        }
      }

      TestContext.Current.Timer.Stop();
    }

    [TestMethod]
    public void Shared_For4_Foreach_List(SharedBuffer b) {
      For4_Foreach_List(b);
    }

    [TestMethod]
    public void Unshared_For4_Foreach_List(UnsharedBuffer b) {
      For4_Foreach_List(b);
      TestContext.Current.Add(b);
    }

    /// <summary>
    /// Iterate over the array and get the sum of the integers.
    /// </summary>
    /// <param name="b">the array to get the sum of</param>
    void For4_Unroll1(Buffer b) {
      Assert.AreEqual<BufferSpec.DataTypeEnum>(BufferSpec.DataTypeEnum.IntArray,
        b.spec.DataType, "For4_Unroll1 called with wrong type {0}", b.spec.DataType);

      int sum = 0;
      int countIterations = b.spec.CountIterations;
      int countItems = b.spec.CountItems;

      TestContext.Current.Timer.Start();

      for (int execution = 0; execution != countIterations; ++execution) {
        // Reads four elements per pass and steps by 4, so CountItems must be a multiple of 4,
        // which means Size of at least 16 bytes for ints. Otherwise element steps past countItems,
        // the != test never matches, and an index runs off the array. For k004 this is 1024 items
        // in 256 passes per iteration.
        for (int element = 0; element != countItems; element+=4) {
          sum += b.intArray[element];
          sum += b.intArray[element+1];
          sum += b.intArray[element+2];
          sum += b.intArray[element+3];
        }
      }

      TestContext.Current.Timer.Stop();
    }

    [TestMethod]
    public void Shared_For4_Unroll1(SharedBuffer b) {
      For4_Unroll1(b);
    }

    [TestMethod]
    public void Unshared_For4_Unroll1(UnsharedBuffer b) {
      For4_Unroll1(b);
      TestContext.Current.Add(b);
    }

    /// <summary>
    /// Iterate over the array and get the sum of the integers.
    /// </summary>
    /// <param name="b">the array to get the sum of</param>
    void For4_Unroll2(Buffer b) {
      Assert.AreEqual<BufferSpec.DataTypeEnum>(BufferSpec.DataTypeEnum.IntArray,
        b.spec.DataType, "For4_Unroll2 called with wrong type {0}", b.spec.DataType);

      int sum = 0;
      int countIterations = b.spec.CountIterations;
      int countItems = b.spec.CountItems;

      TestContext.Current.Timer.Start();

      for (int execution = 0;  execution != countIterations;  ++execution) {
        for (int element = 0; element != countItems;) {
          // Makes the same four reads per pass as For4_Unroll1, but the index advances with a
          // post-increment inside each read. The loop header has no step, so the same
          // multiple-of-4 rule holds.
          sum += b.intArray[element++];
          sum += b.intArray[element++];
          sum += b.intArray[element++];
          sum += b.intArray[element++];
        }
      }

      TestContext.Current.Timer.Stop();
    }

    [TestMethod]
    public void Shared_For4_Unroll2(SharedBuffer b) {
      For4_Unroll2(b);
    }

    [TestMethod]
    public void Unshared_For4_Unroll2(UnsharedBuffer b) {
      For4_Unroll2(b);
      TestContext.Current.Add(b);
    }

    /// <summary>
    /// Iterate over the array and get the sum of the integers.
    /// </summary>
    /// <param name="b">the array to get the sum of</param>
    void For4_Unroll3(Buffer b) {
      Assert.AreEqual<BufferSpec.DataTypeEnum>(BufferSpec.DataTypeEnum.IntArray,
        b.spec.DataType, "For4_Unroll3 called with wrong type {0}", b.spec.DataType);

      int sum = 0;
      int countIterations = b.spec.CountIterations;
      int countItems = b.spec.CountItems;
      // The array reference is also held in a local, so each read skips loading b.intArray through
      // the field.
      int[] array = b.intArray;

      TestContext.Current.Timer.Start();

      for (int execution = 0; execution != countIterations; ++execution) {
        // The three explicit increments plus the header's ++element move four slots per pass, so
        // the multiple-of-4 rule of For4_Unroll1 applies here too.
        for (int element = 0; element != countItems; ++element) {
          sum += array[element];
          ++element;
          sum += array[element];
          ++element;
          sum += array[element];
          ++element;
          sum += array[element];
        }
      }

      TestContext.Current.Timer.Stop();
    }

    [TestMethod]
    public void Shared_For4_Unroll3(SharedBuffer b) {
      For4_Unroll3(b);
    }

    [TestMethod]
    public void Unshared_For4_Unroll3(UnsharedBuffer b) {
      For4_Unroll3(b);
      TestContext.Current.Add(b);
    }

    /// <summary>
    /// Iterate over the array and get the sum of the integers.
    /// </summary>
    /// <param name="b">the array to get the sum of</param>
    void For4_Unroll4(Buffer b) {
      Assert.AreEqual<BufferSpec.DataTypeEnum>(BufferSpec.DataTypeEnum.IntArray,
        b.spec.DataType, "For4_Unroll4 called with wrong type {0}", b.spec.DataType);

      int sum = 0;
      int countIterations = b.spec.CountIterations;
      int countItems = b.spec.CountItems;

      TestContext.Current.Timer.Start();

      for (int execution = 0; execution != countIterations; ++execution) {
        // Makes sixteen reads per pass: fifteen explicit increments plus the header's. CountItems
        // must therefore be a multiple of 16, which means Size of at least 64 bytes for ints. A
        // 4096-byte buffer takes 64 passes per iteration.
        for (int element = 0; element != countItems; ++element) {
          sum += b.intArray[element];
          ++element;
          sum += b.intArray[element];
          ++element;
          sum += b.intArray[element];
          ++element;
          sum += b.intArray[element];
          ++element;
          sum += b.intArray[element];
          ++element;
          sum += b.intArray[element];
          ++element;
          sum += b.intArray[element];
          ++element;
          sum += b.intArray[element];
          ++element;
          sum += b.intArray[element];
          ++element;
          sum += b.intArray[element];
          ++element;
          sum += b.intArray[element];
          ++element;
          sum += b.intArray[element];
          ++element;
          sum += b.intArray[element];
          ++element;
          sum += b.intArray[element];
          ++element;
          sum += b.intArray[element];
          ++element;
          sum += b.intArray[element];
        }
      }

      TestContext.Current.Timer.Stop();
    }

    [TestMethod]
    public void Shared_For4_Unroll4(SharedBuffer b) {
      For4_Unroll4(b);
    }

    [TestMethod]
    public void Unshared_For4_Unroll4(UnsharedBuffer b) {
      For4_Unroll4(b);
      TestContext.Current.Add(b);
    }

    /// <summary>
    /// Iterate over the array and get the sum of the integers.
    /// </summary>
    /// <param name="b">the array to get the sum of</param>
    void For4_Unroll4_Long(Buffer b) {
      // Only a LongArray buffer allocates longArray. The constructor leaves its elements zero, so
      // the sum stays 0 and only the reads themselves matter.
      Assert.AreEqual<BufferSpec.DataTypeEnum>(BufferSpec.DataTypeEnum.LongArray,
        b.spec.DataType, "For4_Unroll4_Long called with wrong type {0}", b.spec.DataType);

      // sum is a long to match the element type.
      long sum = 0;
      int countIterations = b.spec.CountIterations;
      int countItems = b.spec.CountItems;

      TestContext.Current.Timer.Start();

      for (int execution = 0; execution != countIterations; ++execution) {
        // Each pass reads sixteen longs, which is 128 bytes, so Size must be a multiple of 128
        // bytes. A k004 buffer has 512 items and takes 32 passes per iteration.
        for (int element = 0; element != countItems; ++element) {
          sum += b.longArray[element];
          ++element;
          sum += b.longArray[element];
          ++element;
          sum += b.longArray[element];
          ++element;
          sum += b.longArray[element];
          ++element;
          sum += b.longArray[element];
          ++element;
          sum += b.longArray[element];
          ++element;
          sum += b.longArray[element];
          ++element;
          sum += b.longArray[element];
          ++element;
          sum += b.longArray[element];
          ++element;
          sum += b.longArray[element];
          ++element;
          sum += b.longArray[element];
          ++element;
          sum += b.longArray[element];
          ++element;
          sum += b.longArray[element];
          ++element;
          sum += b.longArray[element];
          ++element;
          sum += b.longArray[element];
          ++element;
          sum += b.longArray[element];
        }
      }

      TestContext.Current.Timer.Stop();
    }

    [TestMethod]
    public void Shared_For4_Unroll4_Long(SharedBuffer b) {
      For4_Unroll4_Long(b);
    }

    [TestMethod]
    public void Unshared_For4_Unroll4_Long(UnsharedBuffer b) {
      For4_Unroll4_Long(b);
      TestContext.Current.Add(b);
    }

    /// <summary>
    /// Iterate over the array and get the sum of the integers.
    /// </summary>
    /// <param name="b">the array to get the sum of</param>
    void For4_Unroll4_List(Buffer b) {
      // A ListInt buffer holds filled indices, so every value read is below CountItems.
      Assert.AreEqual<BufferSpec.DataTypeEnum>(BufferSpec.DataTypeEnum.ListInt,
        b.spec.DataType, "For4_Unroll4_List called with wrong type {0}", b.spec.DataType);

      int sum = 0;
      int countIterations = b.spec.CountIterations;
      int countItems = b.spec.CountItems;

      TestContext.Current.Timer.Start();

      for (int execution = 0; execution != countIterations; ++execution) {
        // Uses the same sixteen-per-pass unrolling as For4_Unroll4, but each read goes through
        // List<int>'s indexer, which also checks the index against the list's Count.
        for (int element = 0; element != countItems; ++element) {
          sum += b.listInts[element];
          ++element;
          sum += b.listInts[element];
          ++element;
          sum += b.listInts[element];
          ++element;
          sum += b.listInts[element];
          ++element;
          sum += b.listInts[element];
          ++element;
          sum += b.listInts[element];
          ++element;
          sum += b.listInts[element];
          ++element;
          sum += b.listInts[element];
          ++element;
          sum += b.listInts[element];
          ++element;
          sum += b.listInts[element];
          ++element;
          sum += b.listInts[element];
          ++element;
          sum += b.listInts[element];
          ++element;
          sum += b.listInts[element];
          ++element;
          sum += b.listInts[element];
          ++element;
          sum += b.listInts[element];
          ++element;
          sum += b.listInts[element];
        }
      }

      TestContext.Current.Timer.Stop();
    }

    [TestMethod]
    public void Shared_For4_Unroll4_List(SharedBuffer b) {
      For4_Unroll4_List(b);
    }

    [TestMethod]
    public void Unshared_For4_Unroll4_List(UnsharedBuffer b) {
      For4_Unroll4_List(b);
      TestContext.Current.Add(b);
    }

    /// <summary>
    /// Iterate over the array and get the sum of the integers.
    /// </summary>
    /// <param name="b">the array to get the sum of</param>
    void For4_While(Buffer b) {
      Assert.AreEqual<BufferSpec.DataTypeEnum>(BufferSpec.DataTypeEnum.IntArray,
        b.spec.DataType, "For4_While called with wrong type {0}", b.spec.DataType);

      int sum = 0;
      int countIterations = b.spec.CountIterations;
      int countItems = b.spec.CountItems;

      TestContext.Current.Timer.Start();

      for (int execution = 0; execution != countIterations; ++execution) {
        // The timed body is a nested for loop over locals, identical to For4_For4's.
        for (int element = 0; element != countItems; ++element) {
          sum += b.intArray[element];
        }
      }

      TestContext.Current.Timer.Stop();
    }

    [TestMethod]
    public void Shared_For4_While(SharedBuffer b) {
      For4_While(b);
    }

    [TestMethod]
    public void Unshared_For4_While(UnsharedBuffer b) {
      For4_While(b);
      TestContext.Current.Add(b);
    }

    /// <summary>
    /// Iterate over the array and get the sum of the integers.
    /// </summary>
    /// <param name="b">the array to get the sum of</param>
    void For4_DoWhile(Buffer b) {
      Assert.AreEqual<BufferSpec.DataTypeEnum>(BufferSpec.DataTypeEnum.IntArray,
        b.spec.DataType, "For4_DoWhile called with wrong type {0}", b.spec.DataType);

      int sum = 0;
      int countIterations = b.spec.CountIterations;
      int countItems = b.spec.CountItems;

      TestContext.Current.Timer.Start();

      for (int execution = 0;  execution != countIterations;  ++execution) {
        int element = 0;
        // element resets to 0 at the start of each iteration, and the body runs before the first
        // test. This relies on CountItems being at least 1, which every SizeEnum member gives for
        // ints: n004 is one item.
        do {
          sum += b.intArray[element];
          ++element;
        } while (element != countItems);
      }

      TestContext.Current.Timer.Stop();
    }

    [TestMethod]
    public void Shared_For4_DoWhile(SharedBuffer b) {
      For4_DoWhile(b);
    }

    [TestMethod]
    public void Unshared_For4_DoWhile(UnsharedBuffer b) {
      For4_DoWhile(b);
      TestContext.Current.Add(b);
    }
  }
}
