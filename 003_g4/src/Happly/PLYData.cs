/*
 * Reads and writes PLY mesh files held as a list of named elements, each carrying typed scalar or
 * list properties. Parsing reads the text header line by line to build elements and properties in
 * file order, then hands the same reader to an ASCII, little-endian or big-endian pass that fills
 * every property of every element instance in that order. Writing stores the chosen format,
 * validates names, emits the header through a text writer, flushes it, and then writes the body as
 * text or through a binary writer on the same stream. Convenience methods copy vertex positions,
 * colors, normals and face indices between tuple lists and the "vertex" and "face" elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Happly
{
	public class PLYData
	{
		/// <summary>
		/// Header comment lines with the "comment " prefix removed, kept in file order; Write puts
		/// them back ahead of the obj_info lines.
		/// </summary>
		public List<string> Comments { get; } = new List<string>();
		public List<string> ObjInfoComments { get; } = new List<string>();

		private List<Element> elements = new List<Element>();
		private readonly int majorVersion = 1;
		private readonly int minorVersion;

		/// <summary>
		/// Set by each Write call just before WritePLY reads it, so it has no meaning before the
		/// first Write.
		/// </summary>
		private DataFormat outputDataFormat;

		public PLYData() { }

		public PLYData(string filename, bool verbose = false)
		{
			// The file stream is closed as soon as parsing returns, so all data has been loaded
			// into elements before the constructor ends.
			using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				ParsePLY(fs, verbose);
			}
		}

		public PLYData(Stream stream, bool verbose = false)
		{
			ParsePLY(stream, verbose);
		}

		public void Write(string filename, DataFormat format = DataFormat.ASCII)
		{
			// Stored before Validate and WritePLY because WritePLY takes the format from this
			// field, not from a parameter.
			outputDataFormat = format;
			Validate();

			using (var fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
			{
				WritePLY(fs);
			}
		}

		public void Write(Stream stream, DataFormat format = DataFormat.ASCII)
		{
			outputDataFormat = format;
			Validate();
			WritePLY(stream);
		}

		public Element GetElement(string target)
		{
			// Returns the first match only; parsing does not reject repeated element names, so a
			// later element with the same name cannot be reached here.
			var element = elements.FirstOrDefault(e => e.Name == target);
			if (element == null)
				throw new InvalidOperationException("No element with name: " + target);
			return element;
		}

		public bool HasElement(string target)
		{
			return elements.Any(e => e.Name == target);
		}

		public List<string> GetElementNames()
		{
			return elements.Select(e => e.Name).ToList();
		}

		public void AddElement(string name, int count)
		{
			elements.Add(new Element(name, count));
		}

		/// <summary>
		/// Checks run in this order: whitespace in any element name, then repeated names (all
		/// listed together, e.g. "vertex, face"), then each element's own checks; the first failure
		/// throws.
		/// </summary>
		public void Validate()
		{
			foreach (var element in elements)
			{
				if (element.Name.Any(char.IsWhiteSpace))
				{
					throw new InvalidOperationException("Illegal whitespace in element name " + element.Name);
				}
			}

			var multiElems = from g in elements.GroupBy(e => e.Name) where g.Count() > 1 select g.Key;
			if (multiElems.Any())
			{
				throw new InvalidOperationException("Multiple elements with name: " + string.Join(", ", multiElems));
			}

			foreach (var element in elements)
			{
				element.Validate();
			}
		}

		#region Parsing

		private void ParsePLY(Stream stream, bool verbose)
		{
			using (var reader = new BinTextStreamReader(stream))
			{
				// Verify magic line
				string line = reader.ReadLine()?.Trim();
				if (line != "ply") throw new InvalidOperationException("File does not appear to be a PLY file");

				// Parse format line
				line = reader.ReadLine()?.Trim();
				if (line == null) throw new InvalidOperationException("Invalid PLY format line");
				// Splitting is on single spaces, so "format binary_little_endian 1.0" gives
				// exactly three tokens, while a doubled space produces an empty token and fails
				// the length check.
				var format = line.Split(' ');
				if (format.Length != 3 || format[0] != "format")
				{
					throw new InvalidOperationException("Invalid PLY format line");
				}
				var dataFormat = format[1] switch
				{
					"ascii" => DataFormat.ASCII,
					"binary_little_endian" => DataFormat.Binary,
					"binary_big_endian" => DataFormat.BinaryBigEndian,
					_ => throw new InvalidOperationException("Unsupported PLY format"),
				};
				if (format[2] != "1.0")
				{
					throw new InvalidOperationException("Unsupported PLY version");
				}

				// Parse the rest of the header lines
				while (true)
				{
					line = reader.ReadLine()?.Trim();
					// If end_header never appears, the header ends at end of stream and data
					// parsing starts with whatever elements were declared.
					if (line == null || line == "end_header") break;

					// The prefixes include the trailing space, and lines matching none of the four
					// keywords are skipped without error.
					if (line.StartsWith("comment "))
					{
						Comments.Add(line.Substring(8));
					}
					else if (line.StartsWith("obj_info "))
					{
						ObjInfoComments.Add(line.Substring(9));
					}
					else if (line.StartsWith("element "))
					{
						var tokens = line.Split(' ');
						if (tokens.Length != 3) throw new InvalidOperationException("Invalid element line");
						string name = tokens[1];
						if (!int.TryParse(tokens[2], out int count))
						{
							throw new InvalidOperationException("Invalid element count");
						}
						elements.Add(new Element(name, count));
					}
					else if (line.StartsWith("property "))
					{
						if (elements.Count == 0)
						{
							throw new InvalidOperationException("Property without element");
						}

						// A property always attaches to the most recently declared element, so
						// property lines must follow their element line.
						var element = elements[^1];
						var tokens = line.Split(' ');
						if (tokens[1] == "list")
						{
							if (tokens.Length != 5)
								throw new InvalidOperationException("Invalid property list line");

							string countTypeStr = tokens[2];
							string dataTypeStr = tokens[3];
							string propName = tokens[4];

							// Example: "property list uchar int vertex_indices" gives countBytes 1
							// and a TypedListProperty<int> named vertex_indices; only 1-, 2- and
							// 4-byte integer count types are accepted.
							int countBytes = countTypeStr switch
							{
								"uchar" or "uint8" or "char" or "int8" => 1,
								"short" or "int16" or "ushort" or "uint16" => 2,
								"int32" or "uint" or "uint32" or "int" => 4,
								_ => throw new InvalidOperationException("Unsupported list count type: " + countTypeStr),
							};

							var property = CreatePropertyWithType(propName, dataTypeStr, isList: true, countBytes);
							element.Properties.Add(property);
						}
						else
						{
							if (tokens.Length != 3) throw new InvalidOperationException("Invalid property line");
							string dataTypeStr = tokens[1];
							string propName = tokens[2];
							var property = CreatePropertyWithType(propName, dataTypeStr, false, 0);
							element.Properties.Add(property);
						}
					}
				}

				// Parse the data
				if (dataFormat == DataFormat.ASCII)
				{
					// The reader sits just after end_header here, so each body pass continues from
					// that position in the same stream.
					ParseDataASCII(reader);
				}
				else if (dataFormat == DataFormat.Binary)
				{
					ParseDataBinary(reader);
				}
				else
				{
					ParseDataBinaryBigEndian(reader);
				}
			}
		}

		private void ParseDataASCII(BinTextStreamReader reader)
		{
			foreach (var element in elements)
			{
				for (int i = 0; i < element.Count; i++)
				{
					string line = reader.ReadLine();
					if (line == null) throw new InvalidOperationException("Unexpected end of file");
					string[] tokens = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
					// tokenIdx is shared by all properties of one row and advanced by each
					// ParseNext, so a list property can consume its count token and its values
					// before the next property reads.
					int tokenIdx = 0;
					foreach (var prop in element.Properties)
					{
						prop.ParseNext(tokens, ref tokenIdx);
					}
				}
			}
		}

		/// <summary>
		/// Binary rows have no delimiters; each property reads its own bytes, so the declared
		/// property order must match the data exactly.
		/// </summary>
		private void ParseDataBinary(BinaryReader reader)
		{
			foreach (var element in elements)
			{
				for (int i = 0; i < element.Count; i++)
				{
					foreach (var prop in element.Properties)
					{
						prop.ReadNext(reader);
					}
				}
			}
		}

		private void ParseDataBinaryBigEndian(BinaryReader reader)
		{
			foreach (var element in elements)
			{
				for (int i = 0; i < element.Count; i++)
				{
					foreach (var prop in element.Properties)
					{
						prop.ReadNextBigEndian(reader);
					}
				}
			}
		}
		#endregion

		#region Writing
		private void WritePLY(Stream stream)
		{
			// leaveOpen keeps the caller's stream open after this writer is disposed; -1 selects
			// the default buffer size.
			using (var writer = new StreamWriter(stream, null, -1, true))
			{
				// Write header
				writer.WriteLine("ply");
				writer.WriteLine("format " + GetFormatString(outputDataFormat) + " 1.0");
				foreach (string comment in Comments)
				{
					writer.WriteLine("comment " + comment);
				}
				foreach (string info in ObjInfoComments)
				{
					writer.WriteLine("obj_info " + info);
				}
				foreach (var element in elements)
				{
					element.WriteHeader(writer);
				}
				writer.WriteLine("end_header");
				// The header text must be flushed before the BinaryWriter writes to the same
				// stream, or buffered header bytes could land after the binary data.
				writer.Flush();
				// Write data
				if (outputDataFormat == DataFormat.ASCII)
				{
					foreach (var element in elements)
					{
						element.WriteDataASCII(writer);
					}
				}
				else
				{
					// Also leaves the stream open, so the caller still owns it once writing ends.
					using (var binWriter = new BinaryWriter(stream, Encoding.Default, true))
					{
						if (outputDataFormat == DataFormat.Binary)
						{
							foreach (var element in elements)
							{
								element.WriteDataBinary(binWriter);
							}
						}
						else
						{
							foreach (var element in elements)
							{
								element.WriteDataBinaryBigEndian(binWriter);
							}
						}
					}
				}
			}
		}

		private static string GetFormatString(DataFormat format)
		{
			return format switch
			{
				DataFormat.ASCII => "ascii",
				DataFormat.Binary => "binary_little_endian",
				DataFormat.BinaryBigEndian => "binary_big_endian",
				_ => throw new ArgumentException("Invalid format"),
			};
		}
		#endregion

		private static Property CreatePropertyWithType(string name, string typeStr, bool isList, int listCountBytes)
		{
			// Aliases map to one CLR type, e.g. "uchar" and "uint8" both give byte; any other type
			// name throws ArgumentException.
			return typeStr switch
			{
				"char" or "int8" => isList ? new TypedListProperty<sbyte>(name, listCountBytes) : new TypedProperty<sbyte>(name),
				"uchar" or "uint8" => isList ? new TypedListProperty<byte>(name, listCountBytes) : new TypedProperty<byte>(name),
				"short" or "int16" => isList ? new TypedListProperty<short>(name, listCountBytes) : new TypedProperty<short>(name),
				"ushort" or "uint16" => isList ? new TypedListProperty<ushort>(name, listCountBytes) : new TypedProperty<ushort>(name),
				"int32" or "int" => isList ? new TypedListProperty<int>(name, listCountBytes) : new TypedProperty<int>(name),
				"uint" or "uint32" => isList ? new TypedListProperty<uint>(name, listCountBytes) : new TypedProperty<uint>(name),
				"float" or "float32" => isList ? new TypedListProperty<float>(name, listCountBytes) : new TypedProperty<float>(name),
				"double" or "float64" => isList ? new TypedListProperty<double>(name, listCountBytes) : new TypedProperty<double>(name),
				_ => throw new ArgumentException($"Data type: {typeStr} cannot be mapped to .ply format"),
			};
		}

		#region Convenience methods
		public List<(double X, double Y, double Z)> GetVertexPositions(string vertexElementName = "vertex")
		{
			var xPos = GetElement(vertexElementName).GetProperty<double>("x");
			var yPos = GetElement(vertexElementName).GetProperty<double>("y");
			var zPos = GetElement(vertexElementName).GetProperty<double>("z");

			// The count comes from x, and y and z are read at the same indices.
			return Enumerable.Range(0, xPos.Count)
				.Select(i => (xPos[i], yPos[i], zPos[i]))
				.ToList();
		}

		public List<(double X, double Y, double Z)> GetVertexPositionsFloat(string vertexElementName = "vertex")
		{
			// Reads float-typed coordinate properties and widens each value to double.
			var xPos = GetElement(vertexElementName).GetProperty<float>("x");
			var yPos = GetElement(vertexElementName).GetProperty<float>("y");
			var zPos = GetElement(vertexElementName).GetProperty<float>("z");

			return Enumerable.Range(0, xPos.Count)
				.Select(i => ((double)xPos[i], (double)yPos[i], (double)zPos[i]))
				.ToList();
		}


		public List<(byte R, byte G, byte B)> GetVertexColors(string vertexElementName = "vertex")
		{
			var reds = GetElement(vertexElementName).GetProperty<byte>("red");
			var greens = GetElement(vertexElementName).GetProperty<byte>("green");
			var blues = GetElement(vertexElementName).GetProperty<byte>("blue");

			return Enumerable.Range(0, reds.Count)
				.Select(i => (reds[i], greens[i], blues[i]))
				.ToList();
		}

		public List<List<T>> GetFaceIndices<T>() where T : struct
		{
			// Each index property name is tried in turn under "face"; any exception from the
			// lookup, such as a missing element or a type mismatch, moves on to the next name.
			var possibleNames = new[] { "face" };
			var indexNames = new[] { "vertex_indices", "vertex_index" };

			foreach (var name in possibleNames)
			{
				foreach (var indexName in indexNames)
				{
					try
					{
						return GetElement(name).GetListProperty<T>(indexName);
					}
					catch { continue; }
				}
			}
			throw new InvalidOperationException("Could not find face vertex indices under any common name");
		}

		public void AddVertexPositions(List<(double X, double Y, double Z)> positions)
		{
			string elemName = "vertex";
			int count = positions.Count;

			// An existing vertex element keeps its count; only a newly created one takes the count
			// of this list.
			if (!HasElement(elemName))
			{
				AddElement(elemName, count);
			}

			var xVals = positions.Select(p => p.X).ToList();
			var yVals = positions.Select(p => p.Y).ToList();
			var zVals = positions.Select(p => p.Z).ToList();

			GetElement(elemName).AddProperty("x", xVals);
			GetElement(elemName).AddProperty("y", yVals);
			GetElement(elemName).AddProperty("z", zVals);
		}

		public void AddVertexColors(List<(byte R, byte G, byte B)> colors)
		{
			string elemName = "vertex";
			int count = colors.Count;

			if (!HasElement(elemName))
			{
				AddElement(elemName, count);
			}

			var rVals = colors.Select(c => c.R).ToList();
			var gVals = colors.Select(c => c.G).ToList();
			var bVals = colors.Select(c => c.B).ToList();

			GetElement(elemName).AddProperty("red", rVals);
			GetElement(elemName).AddProperty("green", gVals);
			GetElement(elemName).AddProperty("blue", bVals);
		}

		public void AddVertexColors(List<(double R, double G, double B)> colors)
		{
			// Each channel is scaled to 0–255, clamped, then truncated by the cast: 0.5 gives
			// 127.5 and then 127, 1.2 gives 306 and then 255, and negatives give 0.
			var byteColors = colors.Select(c => (
				R: (byte)Math.Clamp(c.R * 255.0, 0.0, 255.0),
				G: (byte)Math.Clamp(c.G * 255.0, 0.0, 255.0),
				B: (byte)Math.Clamp(c.B * 255.0, 0.0, 255.0)
			)).ToList();
			AddVertexColors(byteColors);
		}

		public void AddVertexNormals(List<(float Nx, float Ny, float Nz)> normals)
		{
			string elemName = "vertex";
			int count = normals.Count;

			if (!HasElement(elemName))
			{
				AddElement(elemName, count);
			}

			var nxs = normals.Select(c => c.Nx).ToList();
			var nys = normals.Select(c => c.Ny).ToList();
			var nzs = normals.Select(c => c.Nz).ToList();

			GetElement(elemName).AddProperty("nx", nxs);
			GetElement(elemName).AddProperty("ny", nys);
			GetElement(elemName).AddProperty("nz", nzs);
		}
		
		public void AddFaceIndices<T>(List<List<T>> indices) where T : struct
		{
			string elemName = "face";
			int count = indices.Count;

			if (!HasElement(elemName))
			{
				AddElement(elemName, count);
			}

			// Every index is converted to int whatever T is, so faces are always stored as int
			// lists under "vertex_indices".
			var intIndices = indices.Select(face => face.Select(idx => Convert.ToInt32(idx)).ToList()).ToList();
			GetElement(elemName).AddListProperty("vertex_indices", intIndices);
		}
		#endregion

	}
}
