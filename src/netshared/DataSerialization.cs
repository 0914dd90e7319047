/*
 * Pairs a BinaryWriter subclass with a BinaryReader wrapper, so values and lists written by one
 * can be read back by the other in the same order. Each list goes out as a 16-bit count followed
 * by every item, written through a caller-supplied delegate. The reader mirrors this, so both
 * sides must use matching item callbacks. Scalar reads forward straight to BinaryReader, in both
 * out-parameter and returning forms.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace netshared {
  public class NetWriter : BinaryWriter {
    public NetWriter(Stream output) : base(output) { }

    /// <summary>
    /// Writes one item through whatever writer the delegate already captures; the other delegate
    /// form is handed this NetWriter explicitly.
    /// </summary>
    public delegate void ItemWriterMethod<T>(T t);

    public delegate void ItemWriter<T>(T t, NetWriter writer);

    public void Write<T>(List<T> list, ItemWriter<T> itemWriter) {
      // A null list is written as count 0, so the reader rebuilds it as an empty list, never as
      // null.
      if (list == null) {
        Write((UInt16) 0);
        return;
      }
      // The count is cast to 16 bits, so a list must hold at most 65535 items for the reader to
      // see the same length.
      Write((UInt16) list.Count);
      foreach (var item in list) {
        itemWriter(item, this);
      }
    }

    public void Write<T>(List<T> list, ItemWriterMethod<T> itemWriter) {
      if (list == null) {
        Write((UInt16) 0);
        return;
      }
      Write((UInt16) list.Count);
      foreach (var item in list) {
        itemWriter(item);
      }
    }
  }

  public class NetReader : IDisposable {
    private BinaryReader _reader;

    public NetReader(Stream stream) {
      _reader = new BinaryReader(stream);
    }

    public Stream BaseStream { get { return _reader.BaseStream; } }

    public BinaryReader Reader { get { return _reader; } }

    public void Read(out byte v) {
      v = _reader.ReadByte();
    }

    public void Read(out Boolean v) {
      v = _reader.ReadBoolean();
    }

    public void Read(out SByte v) {
      v = _reader.ReadSByte();
    }

    public void Read(out short v) {
      v = _reader.ReadInt16();
    }

    public void Read(out ushort v) {
      v = _reader.ReadUInt16();
    }

    public void Read(out int v) {
      v = _reader.ReadInt32();
    }

    public void Read(out uint v) {
      v = _reader.ReadUInt32();
    }

    public void Read(out long v) {
      v = _reader.ReadInt64();
    }

    public void Read(out ulong v) {
      v = _reader.ReadUInt64();
    }

    public void Read(out float v) {
      v = _reader.ReadSingle();
    }

    public void Read(out double v) {
      v = _reader.ReadDouble();
    }

    public void Read(out string v) {
      v = _reader.ReadString();
    }

    public string ReadString() {
      return _reader.ReadString();
    }

    public byte[] ReadBytes(int count) {
      return _reader.ReadBytes(count);
    }

    /// <summary>
    /// Closing the BinaryReader also closes the stream it wraps.
    /// </summary>
    public void Dispose() {
      _reader.Close();
    }

    public byte ReadByte() {
      return _reader.ReadByte();
    }

    public ushort ReadUShort() {
      return _reader.ReadUInt16();
    }

    public int ReadInt() {
      return _reader.ReadInt32();
    }

    public long ReadLong() {
      return _reader.ReadInt64();
    }

    public delegate T ItemReaderMethod<T>();

    public delegate T ItemReader<T>(NetReader r);

    public void Read<T>(out List<T> list, ItemReader<T> itemReader) {
      var len = ReadUShort();
      // A zero count yields a fresh empty list rather than null, whether the writer had a null
      // list or an empty one.
      if (len == 0) {
        list = new List<T>();
        return;
      }
      // Capacity is preset from the count, and items are read strictly in order, so each callback
      // must consume exactly the bytes its writer produced.
      list = new List<T>(len);
      for (var i = 0; i < len; ++i) {
        list.Add(itemReader(this));
      }
    }

    public void Read<T>(out List<T> list, ItemReaderMethod<T> itemReader) {
      var len = ReadUShort();
      if (len == 0) {
        list = new List<T>();
        return;
      }
      list = new List<T>(len);
      for (var i = 0; i < len; ++i) {
        list.Add(itemReader());
      }
    }
  }
}
