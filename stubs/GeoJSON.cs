// Stand-in for GeoJSON.Net, which the registry does not serve: only the members MelteNix calls,
// read from a GeoJSON text by Newtonsoft.Json (JsonConvert.DeserializeObject<FeatureCollection>).
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GeoJSON.Net
{
    public enum GeoJSONObjectType
    {
        Point, MultiPoint, LineString, MultiLineString, Polygon, MultiPolygon, GeometryCollection, Feature, FeatureCollection
    }
}

namespace GeoJSON.Net.Feature
{
    public class Feature
    {
        [JsonConverter(typeof(GeometryConverter))]
        public IGeometryObject Geometry { get; set; }
        public IDictionary<string, object> Properties { get; set; }
    }

    public class FeatureCollection
    {
        public List<Feature> Features { get; set; }
    }
}

namespace GeoJSON.Net.Geometry
{
    public interface IGeometryObject
    {
        GeoJSONObjectType Type { get; }
    }

    public interface IPosition
    {
        double Longitude { get; }
        double Latitude { get; }
    }

    public class Position : IPosition
    {
        public Position(double longitude, double latitude) { Longitude = longitude; Latitude = latitude; }
        public double Longitude { get; }
        public double Latitude { get; }
    }

    public class GeometryObject : IGeometryObject
    {
        public GeometryObject(GeoJSONObjectType type) { Type = type; }
        public GeoJSONObjectType Type { get; }
    }

    public class Point : GeometryObject
    {
        public Point(IPosition coordinates) : base(GeoJSONObjectType.Point) { Coordinates = coordinates; }
        public IPosition Coordinates { get; }
    }

    public class LineString : GeometryObject
    {
        public LineString(IEnumerable<IPosition> coordinates) : base(GeoJSONObjectType.LineString) { Coordinates = coordinates.ToList(); }
        public IReadOnlyList<IPosition> Coordinates { get; }
    }

    public class MultiLineString : GeometryObject
    {
        public MultiLineString(IEnumerable<LineString> coordinates) : base(GeoJSONObjectType.MultiLineString) { Coordinates = coordinates.ToList(); }
        public IReadOnlyList<LineString> Coordinates { get; }
    }

    /// <summary>Reads a GeoJSON geometry object; a type MelteNix does not draw keeps only its Type.</summary>
    public class GeometryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(IGeometryObject).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            JObject geometry = JObject.Load(reader);
            GeoJSONObjectType type = (GeoJSONObjectType)Enum.Parse(typeof(GeoJSONObjectType), (string)geometry["type"]);
            JToken coordinates = geometry["coordinates"];
            switch (type)
            {
                case GeoJSONObjectType.Point:
                    return new Point(ToPosition(coordinates));
                case GeoJSONObjectType.LineString:
                    return ToLineString(coordinates);
                case GeoJSONObjectType.MultiLineString:
                    return new MultiLineString(coordinates.Select(ToLineString));
                default:
                    // Polygon, MultiPolygon and the other remaining types come back as a bare
                    // GeometryObject without coordinates, unlike GeoJSON.Net, which builds a typed
                    // geometry holding them.
                    return new GeometryObject(type);
            }
        }

        /// <summary>
        /// Only the first two numbers are read, so a third (altitude) is dropped here, whereas
        /// GeoJSON.Net keeps it on the Position.
        /// </summary>
        static IPosition ToPosition(JToken position) => new Position((double)position[0], (double)position[1]);

        static LineString ToLineString(JToken positions) => new LineString(positions.Select(ToPosition));

        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
    }
}
