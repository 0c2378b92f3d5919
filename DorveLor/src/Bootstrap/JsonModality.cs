/*
 * Plain data classes shaped for JSON. A modality carries an optional user id, a device id, a type,
 * a folder and worksheets. Each worksheet has column names and cells, and each cell holds a column
 * number, a text value and optional image bytes with a filename.
 */
using System;
using System.Collections.Generic;

namespace DorveLor.Bootstrap
{
	public class JsonModality
	{
		public Guid? UserId { get; set; }
		public string DeviceId { get; set; }
		public List<JsonWorksheet> Worksheets { get; set; }

		public string Type { get; set; }
		public string Folder { get; set; }

	}

	public class JsonWorksheet
	{
		public string Name { get; set; }
		public List<string> Columns { get; set; }
		public List<JsonWorksheetData> Data { get; set; }

	}

	public class JsonWorksheetData
	{
		
		public int ColNumber { get; set; }
		public string Value { get; set; }
		public JsonImageData ImageData { get; set; }
	}

	public class JsonImageData
	{
		public byte[] Data { get; set; }
		public string Filename { get; set; }
	}
}
