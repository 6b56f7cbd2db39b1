/*
 * Reads cell-tower location rows from a database file into LocationPoint objects and renders them
 * as CSV or KML text. The two readers run the same three-column query against different tables and
 * parse coordinates culture-invariantly. Both swallow every exception, so a failing read returns
 * only the rows added before the failure, possibly none. ReadAllLocations puts the CellLocation
 * rows first and the CdmaCellLocation rows after them, without sorting, and the result can be
 * passed to ToCsv or ToKml.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using App.Data;

namespace App.Data
{
	/// <summary>
	/// One timestamped coordinate; decimal keeps the parsed digits exactly instead of rounding them
	/// to a binary double.
	/// </summary>
	sealed class LocationPoint
	{
		public DateTime Timestamp;
		public decimal Latitude;
		public decimal Longitude;

		public LocationPoint(DateTime start, decimal lat, decimal lon)
		{
			this.Timestamp = start;
			this.Latitude = lat;
			this.Longitude = lon;
		}
	}
}

namespace App.Export
{
	static class LocationExporter
	{
		public static LocationPoint[] ReadCdmaLocations(string path)
		{
			List<LocationPoint> results = new List<LocationPoint>();
			try
			{
				Dictionary<int, string[]> rawResult = Database.GetTable(path, "SELECT timestamp, latitude, longitude from CdmaCellLocation", true);
				foreach (string[] rawSet in rawResult.Values)
				{
					string rawLat = rawSet[1];
					string rawLon = rawSet[2];
					decimal lat = 0;
					decimal lon = 0;
					// A coordinate that fails to parse is left at 0 by TryParse, so the row is
					// still added at 0,0 rather than skipped. NumberStyles.Number allows a sign, a
					// decimal point and thousands separators but no exponent, so "51.5074" parses
					// while "5.1E1" gives 0.
					Decimal.TryParse(rawLat, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out lat);
					Decimal.TryParse(rawLon, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out lon);
					// Column 0 goes through Database.PosixTimeMsToDateTime; if that throws, the
					// outer catch ends the loop and only the earlier rows are returned.
					results.Add(new LocationPoint(Database.PosixTimeMsToDateTime(rawSet[0]), lat, lon));
				}
			}
			catch (Exception) { }
			return results.ToArray();
		}

		public static LocationPoint[] ReadCellLocations(string path)
		{
			List<LocationPoint> results = new List<LocationPoint>();
			try
			{
				Dictionary<int, string[]> rawResult = Database.GetTable(path, "SELECT timestamp, latitude, longitude from CellLocation", true);
				foreach (string[] rawSet in rawResult.Values)
				{
					string rawLat = rawSet[1];
					string rawLon = rawSet[2];
					decimal lat = 0;
					decimal lon = 0;
					Decimal.TryParse(rawLat, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out lat);
					Decimal.TryParse(rawLon, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out lon);
					results.Add(new LocationPoint(Database.PosixTimeMsToDateTime(rawSet[0]), lat, lon));
				}
			}
			catch (Exception ) { }
			return results.ToArray();
		}

		public static LocationPoint[] ReadAllLocations(string path)
		{
			List<LocationPoint> allPoints = new List<LocationPoint>();
			// The two reads are independent, so an empty or missing table in one still lets the
			// other contribute.
			allPoints.AddRange(LocationExporter.ReadCellLocations(path));
			allPoints.AddRange(LocationExporter.ReadCdmaLocations(path));

			return allPoints.ToArray();
		}

		public static string ToCsv(LocationPoint[] points)
		{
			StringBuilder sb = new StringBuilder();

			// The header is quoted and rows end in a bare "\n", not CRLF.
			sb.Append("\"Timestamp\",\"Latitude\",\"Longitude\"\n");
			foreach (LocationPoint p in points)
			{
				// Timestamps are converted to UTC here, but ToKml formats them unconverted, so the
				// two outputs can differ by the local offset.
				Database.AppendDateTime(sb, p.Timestamp.ToUniversalTime());
				Database.AppendData(sb, p.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
				Database.AppendData(sb, p.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
				// Swaps the buffer's last character for '\n' to end the row. This relies on the
				// Append helpers ending each field with a one-character separator. Because the
				// header is always present, the buffer is never empty at this point.
				if (sb.Length > 0)
				{
					sb.Remove(sb.Length-1, 1).Append('\n');
				}
			}
			return sb.ToString();
		}

		public static string ToKml(LocationPoint[] points)
		{
			// The document is written to a MemoryStream so it can be read back as one string. The
			// StreamReader below detects the UTF-8 byte order mark that Encoding.UTF8 writes.
			System.Xml.XmlTextWriter xmlWriter = new System.Xml.XmlTextWriter(new MemoryStream(), Encoding.UTF8); 
			xmlWriter.Formatting = System.Xml.Formatting.Indented;
			xmlWriter.WriteStartDocument();
			// The root element carries the KML 2.2 namespace; the child elements are written
			// without a prefix and inherit it.
			xmlWriter.WriteStartElement("kml","http://www.opengis.net/kml/2.2");
			xmlWriter.WriteStartElement("Document");
			foreach (LocationPoint p in points)
			{
				xmlWriter.WriteStartElement("Placemark");
				xmlWriter.WriteElementString("description", String.Format("{0:yyyy-MM-dd HH:mm:ss}", p.Timestamp));
				xmlWriter.WriteStartElement("Point");
				// KML coordinates list longitude before latitude, and no altitude is given.
				xmlWriter.WriteElementString("coordinates", 
				                                String.Format("{0},{1}",
				                              p.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture),
				                              p.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)));
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndDocument();

			// Read the XML in to the string
      		xmlWriter.Flush(); 
      		// Flush moves the buffered XML into the stream, and rewinding to 0 is needed, or
      		// ReadToEnd would start at the end and return an empty string.
      		xmlWriter.BaseStream.Position = 0; 

			System.IO.StreamReader r = new System.IO.StreamReader(xmlWriter.BaseStream); 
			
			string s = r.ReadToEnd();
			// Closing the writer also closes the shared MemoryStream, so this must come after
			// ReadToEnd.
			xmlWriter.Close();
			r.Close();
			return s;
		}
	}
}
