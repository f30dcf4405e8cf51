using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Happly
{
	/// <summary>
	/// How the data section of a PLY file is stored. Binary is binary_little_endian.
	/// </summary>
	public enum DataFormat
	{
		ASCII,
		Binary,
		BinaryBigEndian
	}

	/// <summary>
	/// A BinaryReader that can also read the text lines of a PLY header. Lines are read one byte at
	/// a time up to '\n' (a trailing '\r' is dropped), with no read-ahead, so the binary data that
	/// follows "end_header" is read from exactly where the header ended.
	/// </summary>
	public class BinTextStreamReader : BinaryReader
	{
		public BinTextStreamReader(Stream stream) : base(stream, Encoding.ASCII, true) { }

		/// <summary>The next line without its line ending, or null at the end of the stream.</summary>
		public string ReadLine()
		{
			var bytes = new List<byte>();
			int b;
			while ((b = BaseStream.ReadByte()) != -1 && b != '\n')
				bytes.Add((byte)b);
			if (b == -1 && bytes.Count == 0)
				return null;
			if (bytes.Count > 0 && bytes[^1] == '\r')
				bytes.RemoveAt(bytes.Count - 1);
			return Encoding.ASCII.GetString(bytes.ToArray());
		}
	}

	/// <summary>
	/// One element of a PLY file (such as "vertex" or "face"): Count rows, each holding one value
	/// of every property, in the order of Properties, which is also the header order.
	/// </summary>
	public class Element
	{
		public string Name { get; }
		public int Count { get; }
		public List<Property> Properties { get; } = new List<Property>();

		public Element(string name, int count)
		{
			Name = name;
			Count = count;
		}

		/// <summary>
		/// Throws on whitespace in a property name, on a repeated property name, or on a property
		/// whose row count is not Count.
		/// </summary>
		public void Validate()
		{
			foreach (var property in Properties)
			{
				if (property.Name.Any(char.IsWhiteSpace))
					throw new InvalidOperationException("Illegal whitespace in property name " + property.Name);
				if (property.RowCount != Count)
					throw new InvalidOperationException($"Property {property.Name} has {property.RowCount} rows, element {Name} has {Count}");
			}
			var multiProps = from g in Properties.GroupBy(p => p.Name) where g.Count() > 1 select g.Key;
			if (multiProps.Any())
				throw new InvalidOperationException("Multiple properties with name: " + string.Join(", ", multiProps));
		}

		public void WriteHeader(TextWriter writer)
		{
			writer.WriteLine("element " + Name + " " + Count);
			foreach (var property in Properties)
				writer.WriteLine(property.HeaderLine());
		}

		public void WriteDataASCII(TextWriter writer)
		{
			for (int row = 0; row < Count; row++)
				writer.WriteLine(string.Join(" ", Properties.Select(p => p.FormatRow(row))));
		}

		public void WriteDataBinary(BinaryWriter writer)
		{
			WriteDataBinary(writer, false);
		}

		public void WriteDataBinaryBigEndian(BinaryWriter writer)
		{
			WriteDataBinary(writer, true);
		}

		private void WriteDataBinary(BinaryWriter writer, bool bigEndian)
		{
			for (int row = 0; row < Count; row++)
				foreach (var property in Properties)
					property.WriteRow(writer, row, bigEndian);
		}

		/// <summary>The values of a scalar property; throws unless it exists with exactly type T.</summary>
		public List<T> GetProperty<T>(string name) where T : struct
		{
			if (FindProperty(name) is TypedProperty<T> typed)
				return typed.Data;
			throw new InvalidOperationException($"Property {name} of {Name} is not a {typeof(T).Name} property");
		}

		/// <summary>The values of a list property; throws unless it exists with exactly type T.</summary>
		public List<List<T>> GetListProperty<T>(string name) where T : struct
		{
			if (FindProperty(name) is TypedListProperty<T> typed)
				return typed.Data;
			throw new InvalidOperationException($"Property {name} of {Name} is not a list of {typeof(T).Name}");
		}

		/// <summary>Adds a scalar property, replacing one of the same name. Count is not changed.</summary>
		public void AddProperty<T>(string name, List<T> data) where T : struct
		{
			var property = new TypedProperty<T>(name);
			property.Data.AddRange(data);
			ReplaceProperty(property);
		}

		/// <summary>
		/// Adds a list property, replacing one of the same name. Its count prefix is as wide as the
		/// longest list needs: 1, 2 or 4 bytes.
		/// </summary>
		public void AddListProperty<T>(string name, List<List<T>> data) where T : struct
		{
			int longest = data.Count == 0 ? 0 : data.Max(l => l.Count);
			var property = new TypedListProperty<T>(name, longest <= byte.MaxValue ? 1 : longest <= ushort.MaxValue ? 2 : 4);
			property.Data.AddRange(data.Select(l => new List<T>(l)));
			ReplaceProperty(property);
		}

		private Property FindProperty(string name)
		{
			var property = Properties.FirstOrDefault(p => p.Name == name);
			if (property == null)
				throw new InvalidOperationException("No property with name: " + name);
			return property;
		}

		private void ReplaceProperty(Property property)
		{
			Properties.RemoveAll(p => p.Name == property.Name);
			Properties.Add(property);
		}
	}
}
