/*
 * Builds the data a cache test reads, from a BufferSpec. The constructor allocates only the
 * collection that matches spec.DataType, sized to spec.CountItems, and leaves the others null. Int
 * arrays and int lists are then filled by index according to spec.FillType, so each slot holds a
 * valid index into the same collection. Byte and long arrays keep their zero defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QgOne.Core;

namespace Cache_Test {
  public class Buffer {
    internal BufferSpec spec;
    internal byte[]   byteArray;
    internal int[]    intArray;
    internal long[]   longArray;
    internal List<int> listInts;
    internal HashSet<int> hashSetInts;

    void FillSequential(IList<int> list) {
      for (int i = 0;  i != list.Count;  ++i) {
        // Count 4 gives 1,2,3,0, so following the values from 0 visits every slot and returns to
        // 0.
        list[i] = (i+1) % list.Count;
      }
    }

    void FillStride(IList<int> list, int stride) {
      int nextIndex = 0;

      for (int i = 0;  i != list.Count; ++i) {
        if (i == nextIndex) {
          // nextIndex moves on only when i reaches it, so every slot in a block of stride slots
          // holds the start of the next block, and the modulo wraps the last block to 0. For
          // example, Count 8 with stride 4 gives 4,4,4,4,0,0,0,0.
          nextIndex = (nextIndex + stride) % list.Count;
        }
        list[i] = nextIndex;
      }
    }

    void Permute(IList<int> list) {
      Random r = new Random();

      for (int i = 0;  i != list.Count;  ++i) {
        // Picks j at or after i and swaps the two, which shuffles the values already present
        // without adding or losing any.
        int j = r.Next(i, list.Count);
        int t = list[j];
        list[j] = list[i];
        list[i] = t;
      }
    }

    void Fill(IList<int> list, BufferSpec spec) {
      switch (spec.FillType) {
      default:
        break;

      case BufferSpec.FillTypeEnum.Sequential:
        FillSequential(list);
        break;

      case BufferSpec.FillTypeEnum.Random:
        FillSequential(list);
        Permute(list);
        break;

      case BufferSpec.FillTypeEnum.Stride: {
        // StrideSize is in bytes, so it is divided by ItemSize to get slots: 64 bytes of ints is
        // 16 slots.
        int stride = (int)spec.StrideSize / spec.ItemSize;
        FillStride(list, stride);
        break;
      }
      }
    }
    protected Buffer(BufferSpec spec) {
      this.spec = spec;

      switch (spec.DataType) {
      case BufferSpec.DataTypeEnum.ByteArray:
        this.byteArray = new byte[spec.CountItems];
        break;

      case BufferSpec.DataTypeEnum.IntArray:
        this.intArray = new int[spec.CountItems];
        Fill(intArray, spec);
        break;

      case BufferSpec.DataTypeEnum.ListInt:
        // The capacity argument leaves Count at 0, and Fill writes through the indexer, so the
        // loop first adds CountItems entries for Fill to overwrite.
        this.listInts = new List<int>(spec.CountItems);
        for (int i = 0;  i != spec.CountItems;  ++i) {
          listInts.Add(i);
        }
        Fill(listInts, spec);
        break;

      case BufferSpec.DataTypeEnum.HashSetInt:
        // A set has no slots for Fill to write, so it holds each index 0..CountItems-1 once.
        this.hashSetInts = new HashSet<int>(Enumerable.Range(0, spec.CountItems));
        break;

      case BufferSpec.DataTypeEnum.LongArray:
        this.longArray = new long[spec.CountItems];
        break;
      }
    }
  }
}
