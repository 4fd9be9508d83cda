/*
 * Element accessors over raw Fusion buffer memory. Read and Write cast the byte pointer at index
 * times the element size, with no bounds check, and GetElementWordCount gives that size in 4-byte
 * words. GetInstance boxes a default struct into the static Instance on the first call and returns
 * that same object afterwards.
 */
using System;
using System.Runtime.CompilerServices;
namespace Fusion.CodeGen {
  #pragma warning disable 1591
  internal unsafe struct Int32ReaderWriter : IElementReaderWriter<Int32> {
    public static IElementReaderWriter<Int32> Instance;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Int32 Read(byte* data, int index) {
      // Stride is 4 bytes, one word; index 3 covers bytes 12 to 15.
      return *((Int32*)(data + index * 4));
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Write(byte* data, int index, Int32 val) {
      *((Int32*)(data + index * 4)) = val;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetElementWordCount() {
      return 1;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IElementReaderWriter<Int32> GetInstance() {
      if (Instance == null) {
        Instance = default(Int32ReaderWriter);
      }
      return Instance;
    }
  }
  internal unsafe struct AnimNetParamReaderWriter : IElementReaderWriter<global::AnimNetParam> {
    public static IElementReaderWriter<global::AnimNetParam> Instance;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public global::AnimNetParam Read(byte* data, int index) {
      // Stride is 20 bytes, matching 5 words; index 2 starts at byte 40.
      return *((global::AnimNetParam*)(data + index * 20));
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Write(byte* data, int index, global::AnimNetParam val) {
      *((global::AnimNetParam*)(data + index * 20)) = val;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetElementWordCount() {
      return 5;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IElementReaderWriter<global::AnimNetParam> GetInstance() {
      if (Instance == null) {
        Instance = default(AnimNetParamReaderWriter);
      }
      return Instance;
    }
  }
}
