// Stand-in for NReco.Csv's CsvWriter: writes delimited records to a TextWriter; a field holding
// the delimiter, a quote or a line break is quoted (quotes doubled); NextRecord ends the line.
using System.IO;

namespace NReco.Csv
{
	public class CsvWriter
	{
		readonly TextWriter writer;
		readonly string delimiter;
		bool first = true;

		public CsvWriter(TextWriter wr, string delimiter)
		{
			writer = wr;
			this.delimiter = delimiter;
		}

		public void WriteField(string field)
		{
			if (!first)
				writer.Write(delimiter);
			first = false;
			field = field ?? "";
			if (field.Contains(delimiter) || field.IndexOfAny(new[] { '"', '\r', '\n' }) >= 0)
				field = "\"" + field.Replace("\"", "\"\"") + "\"";
			writer.Write(field);
		}

		public void NextRecord()
		{
			writer.Write("\r\n");
			first = true;
		}
	}
}
