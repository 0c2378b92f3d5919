// Stand-in for Telerik.XamarinForms.ShapefileReader: locations, view rectangles and the shapes read from an ESRI shapefile (.shp) and its attribute table (.dbf).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Telerik.XamarinForms.ShapefileReader
{
    public struct Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct LocationRect
    {
        public LocationRect(Location northwest, Location southeast) { Northwest = northwest; Southeast = southeast; }
        public Location Northwest { get; }
        public Location Southeast { get; }
    }

    public interface IShape
    {
        object GetAttribute(string attributeName);
    }

    class Shape : IShape
    {
        public Dictionary<string, object> Attributes { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public double MinX, MinY, MaxX, MaxY;

        public object GetAttribute(string attributeName) => Attributes.TryGetValue(attributeName, out var value) ? value : null;
    }

    static class ShapefileParser
    {
        // Reads each record's bounding box from a .shp stream (points give a one-point box).
        public static List<Shape> ReadShapes(Stream shp)
        {
            var shapes = new List<Shape>();
            var data = ReadAll(shp);
            var position = 100;
            while (position + 12 <= data.Length)
            {
                var contentLength = BigEndianInt(data, position + 4) * 2;
                var content = position + 8;
                var shapeType = BitConverter.ToInt32(data, content);
                var shape = new Shape();
                // Only each record's bounding box is read here, while Telerik's reader loads the
                // full point geometry of each shape.
                if (shapeType == 1 || shapeType == 11 || shapeType == 21)
                {
                    shape.MinX = shape.MaxX = BitConverter.ToDouble(data, content + 4);
                    shape.MinY = shape.MaxY = BitConverter.ToDouble(data, content + 12);
                }
                else if (shapeType != 0)
                {
                    shape.MinX = BitConverter.ToDouble(data, content + 4);
                    shape.MinY = BitConverter.ToDouble(data, content + 12);
                    shape.MaxX = BitConverter.ToDouble(data, content + 20);
                    shape.MaxY = BitConverter.ToDouble(data, content + 28);
                }
                shapes.Add(shape);
                position = content + contentLength;
            }
            return shapes;
        }

        // Reads the attribute rows of a .dbf stream onto the shapes, in record order.
        public static void ReadAttributes(Stream dbf, List<Shape> shapes)
        {
            var data = ReadAll(dbf);
            var recordCount = BitConverter.ToInt32(data, 4);
            var headerLength = BitConverter.ToInt16(data, 8);
            var recordLength = BitConverter.ToInt16(data, 10);
            var fields = new List<(string Name, char Type, int Length)>();
            for (var p = 32; p < headerLength - 1 && data[p] != 0x0D; p += 32)
                fields.Add((Encoding.ASCII.GetString(data, p, 11).TrimEnd('\0', ' '), (char)data[p + 11], data[p + 16]));
            for (var r = 0; r < recordCount && r < shapes.Count; r++)
            {
                var offset = headerLength + r * recordLength + 1;
                foreach (var field in fields)
                {
                    var text = Encoding.UTF8.GetString(data, offset, field.Length).Trim('\0', ' ');
                    object value = text;
                    if ((field.Type == 'N' || field.Type == 'F') && double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number)) value = number;
                    shapes[r].Attributes[field.Name] = value;
                    offset += field.Length;
                }
            }
        }

        static int BigEndianInt(byte[] data, int index) => (data[index] << 24) | (data[index + 1] << 16) | (data[index + 2] << 8) | data[index + 3];

        static byte[] ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
