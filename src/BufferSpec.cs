/*
 * Holds the settings for one buffer and keeps the derived counts in step with them. Setting Size
 * or DataType recomputes ItemSize, CountItems and CountIterations, so either one may be set first.
 * FillType and StrideSize are plain values, read only when a buffer is filled.
 */
using System;

using QgOne.Core;

namespace Cache_Test {
  [Settable]
  public class BufferSpec {

    public enum DataTypeEnum {
      ByteArray,
      IntArray,
      LongArray,
      ListInt,
      HashSetInt
    }

    public enum SizeEnum {
      n004    = 4,
      n008    = 8,
      n016    = 16,
      n032    = 32,
      n064    = 64,
      n128    = 128,
      n256    = 256,
      n512    = 512,
      k001    = 1024,
      k002    = 2048,
      k004    = 4096,
      k016    = 16384,
      k032    = 32768,
      k064    = 65536,
      k128    = 131072,
      k256    = 262144,
      k512    = 524288,
      m001    = 1048576,
      m002    = 2097152,
      m004    = 2*m002,
      m008    = 4*m002,
      m016    = 8*m002,
      m032    = 16*m002
    }

    public enum FillTypeEnum {
      Sequential, Random, Stride
    }

    private SizeEnum size;
    public SizeEnum Size {
      get {
        return this.size;
      }
      set {
        this.size = value;
        Recompute();
      }
    }

    private DataTypeEnum dataType;
    public DataTypeEnum DataType {
      get {
        return this.dataType;
      }
      set {
        this.dataType = value;
        Recompute();
      }
    }

    public FillTypeEnum FillType {
      get;
      set;
    }

    public SizeEnum StrideSize {
      get;
      set;
    }

    private int countItems;
    public int CountItems {
      get { return countItems; }
    }

    private int countIterations;
    public int CountIterations {
      get { return countIterations; }
    }

    private int itemSize;
    public int ItemSize {
      get { return this.itemSize; }
    }

    /// <summary>
    /// Bytes per item follow the data type: 1 for bytes, 8 for longs, otherwise 4. CountItems is
    /// Size divided by that, so k004 as an IntArray gives 1024. CountIterations is chosen so that
    /// CountIterations × Size is 67108864 bytes, which gives 16384 for k004.
    /// </summary>
    private void Recompute() {
      switch (DataType) {
      case DataTypeEnum.ByteArray:
        itemSize = 1;
        break;

      case DataTypeEnum.LongArray:
        itemSize = 8;
        break;

      case DataTypeEnum.HashSetInt:
      default:
        itemSize = 4;
        break;
      }

      countItems = (int)Size / itemSize;
      // Size stays 0 until it is first set, since no SizeEnum member is 0. This guard avoids
      // dividing by zero when DataType is set first.
      if ((int)Size == 0) {
        countIterations = 0;
      }
      else {
        countIterations = 67108864 / (int)Size;
      }
    }
  }
}
