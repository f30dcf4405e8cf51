using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Happly
{
	/// <summary>
	/// One named column of an element. Rows are parsed and written one at a time in header order:
	/// ASCII tokens in the invariant culture, binary values in little or big endian byte order.
	/// </summary>
	public abstract class Property
	{
		public string Name { get; }

		protected Property(string name)
		{
			Name = name;
		}

		public abstract int RowCount { get; }

		/// <summary>Reads the next row from tokens[idx], advancing idx past what it used.</summary>
		public abstract void ParseNext(string[] tokens, ref int idx);

		public abstract void ReadNext(BinaryReader reader);

		public abstract void ReadNextBigEndian(BinaryReader reader);

		public abstract string HeaderLine();

		public abstract string FormatRow(int row);

		public abstract void WriteRow(BinaryWriter writer, int row, bool bigEndian);

		/// <summary>The PLY type name of each element type a property can hold.</summary>
		protected static string TypeName<T>()
		{
			return Type.GetTypeCode(typeof(T)) switch
			{
				TypeCode.SByte => "char",
				TypeCode.Byte => "uchar",
				TypeCode.Int16 => "short",
				TypeCode.UInt16 => "ushort",
				TypeCode.Int32 => "int",
				TypeCode.UInt32 => "uint",
				TypeCode.Single => "float",
				TypeCode.Double => "double",
				_ => throw new ArgumentException($"Data type: {typeof(T).Name} cannot be mapped to .ply format"),
			};
		}

		protected static T Parse<T>(string token)
		{
			return (T)Convert.ChangeType(token, typeof(T), CultureInfo.InvariantCulture);
		}

		protected static string Format<T>(T value)
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>Reads sizeof(T) bytes as a T in the given byte order.</summary>
		protected static T Read<T>(BinaryReader reader, bool bigEndian) where T : struct
		{
			byte[] bytes = reader.ReadBytes(Unsafe.SizeOf<T>());
			if (bytes.Length < Unsafe.SizeOf<T>())
				throw new EndOfStreamException("Unexpected end of file");
			if (bigEndian == BitConverter.IsLittleEndian)
				Array.Reverse(bytes);
			return MemoryMarshal.Read<T>(bytes);
		}

		protected static void Write<T>(BinaryWriter writer, T value, bool bigEndian) where T : struct
		{
			byte[] bytes = new byte[Unsafe.SizeOf<T>()];
			MemoryMarshal.Write(bytes, in value);
			if (bigEndian == BitConverter.IsLittleEndian)
				Array.Reverse(bytes);
			writer.Write(bytes);
		}
	}

	/// <summary>A property with one value of type T per row.</summary>
	public class TypedProperty<T> : Property where T : struct
	{
		public List<T> Data { get; } = new List<T>();

		public TypedProperty(string name) : base(name) { }

		public override int RowCount => Data.Count;

		public override void ParseNext(string[] tokens, ref int idx) => Data.Add(Parse<T>(tokens[idx++]));

		public override void ReadNext(BinaryReader reader) => Data.Add(Read<T>(reader, false));

		public override void ReadNextBigEndian(BinaryReader reader) => Data.Add(Read<T>(reader, true));

		public override string HeaderLine() => "property " + TypeName<T>() + " " + Name;

		public override string FormatRow(int row) => Format(Data[row]);

		public override void WriteRow(BinaryWriter writer, int row, bool bigEndian) => Write(writer, Data[row], bigEndian);
	}

	/// <summary>
	/// A property with a list of T per row. Each list is stored after its length, an unsigned
	/// integer of ListCountBytes bytes (1, 2 or 4).
	/// </summary>
	public class TypedListProperty<T> : Property where T : struct
	{
		public List<List<T>> Data { get; } = new List<List<T>>();
		public int ListCountBytes { get; }

		public TypedListProperty(string name, int listCountBytes) : base(name)
		{
			ListCountBytes = listCountBytes;
		}

		public override int RowCount => Data.Count;

		public override void ParseNext(string[] tokens, ref int idx)
		{
			int count = int.Parse(tokens[idx++], CultureInfo.InvariantCulture);
			var row = new List<T>(count);
			for (int i = 0; i < count; i++)
				row.Add(Parse<T>(tokens[idx++]));
			Data.Add(row);
		}

		public override void ReadNext(BinaryReader reader) => ReadList(reader, false);

		public override void ReadNextBigEndian(BinaryReader reader) => ReadList(reader, true);

		private void ReadList(BinaryReader reader, bool bigEndian)
		{
			long count = ListCountBytes switch
			{
				1 => Read<byte>(reader, bigEndian),
				2 => Read<ushort>(reader, bigEndian),
				_ => Read<uint>(reader, bigEndian),
			};
			var row = new List<T>((int)count);
			for (long i = 0; i < count; i++)
				row.Add(Read<T>(reader, bigEndian));
			Data.Add(row);
		}

		public override string HeaderLine()
		{
			string countType = ListCountBytes switch { 1 => "uchar", 2 => "ushort", _ => "uint" };
			return "property list " + countType + " " + TypeName<T>() + " " + Name;
		}

		public override string FormatRow(int row)
		{
			return string.Join(" ", new[] { Data[row].Count.ToString(CultureInfo.InvariantCulture) }.Concat(Data[row].Select(v => Format(v))));
		}

		public override void WriteRow(BinaryWriter writer, int row, bool bigEndian)
		{
			int count = Data[row].Count;
			switch (ListCountBytes)
			{
				case 1: Write(writer, (byte)count, bigEndian); break;
				case 2: Write(writer, (ushort)count, bigEndian); break;
				default: Write(writer, (uint)count, bigEndian); break;
			}
			foreach (T value in Data[row])
				Write(writer, value, bigEndian);
		}
	}
}
