/*
 * Turns GeoJSON features into parcel records that carry NetTopologySuite geometry and MicroStation
 * display resources, and indexes those records in a quadtree by bounding envelope. buildTree walks
 * the features in order and converts line work into polygons with a Polygonizer where it can,
 * keeping the raw lines when no ring closes; points are built directly. For each kept feature,
 * FeatureToParcelInfo reads the attribute properties and resolves the font, level and line style
 * against the given design file. The three static dictionaries cache those name lookups for the
 * whole class, and buildTree clears them at the start of each run so that objects found in one
 * design file are not reused for the next.
 */
using Bentley.Interop.MicroStationDGN;
using GeoJSON.Net.Feature;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using IGeometry = NetTopologySuite.Geometries.Geometry;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Quadtree;
using NetTopologySuite.Operation.Polygonize;

namespace MelteNix.Common
{
    /// <summary>
    /// One feature's attributes, its converted geometry and the display resources resolved for it;
    /// area stays 0 and the strings stay null when the matching property is absent.
    /// </summary>
    public class Parcelinfo
    {
        public string number { get; set; }
        public double area { get; set; }
        public string type { get; set; }
        public string owner { get; set; }

        /// <summary>
        /// Set only when the converted shape is non-empty: a Polygon, MultiPolygon,
        /// MultiLineString, LineString or Point, depending on the input type and on how many rings
        /// the polygonizer finds.
        /// </summary>
        public Geometry geom { get; set; }

        public Font font { get; set; }
        public Level level { get; set; }
        public LineStyle linestyle { get; set; }
        public List<ParcelLabel> labels { get; set; }
    }
    public class ParcelLabel
    {
        public IGeometry bound { get; set; }
        public IGeometry center { get; set; }
        public double angle { get; set; }
        public Level level { get; set; }
    }
    public static class TreeUtils
    {
        /// <summary>
        /// Name-keyed caches shared by every call to FeatureToParcelInfo, so each font, level or
        /// line style name is looked up in the design file once per build.
        /// </summary>
        static Dictionary<string, Level> dictLevels = new Dictionary<string, Level>();
        static Dictionary<string, Font> dictFonts = new Dictionary<string, Font>();
        static Dictionary<string, LineStyle> dictLineStyles = new Dictionary<string, LineStyle>();

        /// <summary>
        /// Hàm tạo cây từ tọa độ từ local
        /// </summary>
        public static Quadtree<Parcelinfo> buildTree(DesignFile designFile, List<Feature> features, out List<Parcelinfo> listParcels, out Envelope envelope)
        {
            // Builds the parcel list and quadtree together; the list gets an entry for every
            // handled feature, while the tree gets only those whose geometry is non-empty.
            List<Parcelinfo> listParcelInfo = new List<Parcelinfo>();

            // Stays null until the first non-empty geometry, so the envelope returned for an empty
            // or all-empty input is null.
            Envelope fullEnvelope = null;
            Quadtree<Parcelinfo> result = new Quadtree<Parcelinfo>();
            // Clearing here ties the caches to this designFile; without it, Level or Font objects
            // from an earlier file would be handed out.
            dictLevels.Clear();
            dictFonts.Clear();
            dictLineStyles.Clear();

            
            for (int i = 0; i < features.Count; i++)
            {
                var fea = features[i];
                // Null features are skipped, but a feature with a null Geometry would fail on the
                // switch below.
                if (fea == null) continue;
                // Geometry types other than the three cases (for example Polygon or MultiPolygon)
                // match no case and are left out of both the list and the tree.
                switch (fea.Geometry.Type.ToString())
                {
                    case "MultiLineString":
                        GeoJSON.Net.Geometry.MultiLineString line = fea.Geometry as GeoJSON.Net.Geometry.MultiLineString;

                        // The polygonizer collects every member line and then builds polygons from
                        // the closed rings their segments form.
                        Polygonizer polygonier = new Polygonizer();
                        List<LineString> listLineString = new List<LineString>();
                        foreach (GeoJSON.Net.Geometry.LineString child in line.Coordinates)
                        {
                            var lineClone = new List<Coordinate>();
                            foreach (GeoJSON.Net.Geometry.IPosition item in child.Coordinates)
                                lineClone.Add(new Coordinate(item.Longitude, item.Latitude));
                            LineString newLine = new LineString(lineClone.ToArray());
                            listLineString.Add(newLine);
                            polygonier.Add(newLine);
                        }

                        // For example, one closed ring gives one polygon; two rings that share an
                        // edge give two polygons and take the MultiPolygon branch; open lines give
                        // none and fall through to the raw-line branch.
                        var polygons = polygonier.GetPolygons().ToList();
                        // The first test is implied by the second, so this branch runs exactly
                        // when one polygon was formed.
                        if ((polygons.Count > 0) && (polygons.Count == 1))
                        {
                            Polygon pol = ((Polygon)polygons[0]);
                            Parcelinfo parce = FeatureToParcelInfo(designFile, fea);

                            if (!pol.IsEmpty)
                            {
                                parce.geom = pol;

                                if (fullEnvelope == null) fullEnvelope = pol.EnvelopeInternal;
                                else fullEnvelope.ExpandToInclude(pol.EnvelopeInternal);

                                // The tree is keyed only by the envelope, so a query returns
                                // parcels whose boxes overlap the search area, not necessarily
                                // their shapes.
                                result.Insert(pol.EnvelopeInternal, parce);
                            }

                            // Added even when the polygon is empty, in which case geom stays null
                            // and the parcel is not in the tree.
                            listParcelInfo.Add(parce);
                        }
                        else
                        {
                            if (polygons.Count > 1)
                            {
                                List<Polygon> listGeometry = new List<Polygon>();
                                // Each polygonizer result is cast to Polygon so that the results
                                // can be grouped into one MultiPolygon.
                                foreach (IGeometry geom in polygons)
                                    listGeometry.Add(((Polygon)geom));

                                MultiPolygon multiPolygon = new MultiPolygon(listGeometry.ToArray());


                                Parcelinfo parce = FeatureToParcelInfo(designFile, fea);

                                if (!multiPolygon.IsEmpty)
                                {
                                    parce.geom = multiPolygon;

                                    result.Insert(multiPolygon.EnvelopeInternal, parce);
                                    if (fullEnvelope == null) fullEnvelope = multiPolygon.EnvelopeInternal;
                                    else fullEnvelope.ExpandToInclude(multiPolygon.EnvelopeInternal);

                                }

                                listParcelInfo.Add(parce);
                            }
                            else
                            {
                                // No ring closed, so the original member lines are kept together
                                // as a MultiLineString.
                                var multiLineString = new MultiLineString(listLineString.ToArray());


                                Parcelinfo parce = FeatureToParcelInfo(designFile, fea);

                                if (!multiLineString.IsEmpty)
                                {
                                    parce.geom = multiLineString;
                                    result.Insert(multiLineString.EnvelopeInternal, parce);
                                    if (fullEnvelope == null) fullEnvelope = multiLineString.EnvelopeInternal;
                                    else fullEnvelope.ExpandToInclude(multiLineString.EnvelopeInternal);
                                }


                                listParcelInfo.Add(parce);
                            }
                        }

                        break;

                    case "LineString":
                        // A single line can only yield a polygon when it closes on itself, with
                        // its first and last coordinates equal.
                        GeoJSON.Net.Geometry.LineString lineStr = fea.Geometry as GeoJSON.Net.Geometry.LineString;
                        var lineClone1 = new List<Coordinate>();
                        foreach (GeoJSON.Net.Geometry.IPosition item in lineStr.Coordinates)
                            lineClone1.Add(new Coordinate(item.Longitude, item.Latitude));
                        Polygonizer polygonier1 = new Polygonizer();
                        LineString newLine1 = new LineString(lineClone1.ToArray());
                        polygonier1.Add(newLine1);

                        var polygons1 = polygonier1.GetPolygons().ToList();
                        if ((polygons1.Count > 0) && (polygons1.Count == 1))
                        {
                            Polygon pol = ((Polygon)polygons1[0]);
                            Parcelinfo parce = FeatureToParcelInfo(designFile, fea);

                            if (!pol.IsEmpty)
                            {
                                parce.geom = pol;

                                result.Insert(pol.EnvelopeInternal, parce);
                                if (fullEnvelope == null) fullEnvelope = pol.EnvelopeInternal;
                                else fullEnvelope.ExpandToInclude(pol.EnvelopeInternal);

                            }

                            listParcelInfo.Add(parce);
                        }
                        else
                        {
                            if (polygons1.Count > 1)
                            {

                                List<Polygon> listGeometry = new List<Polygon>();
                                foreach (IGeometry geom in polygons1)
                                    listGeometry.Add(((Polygon)geom));

                                MultiPolygon multiPolygon = new MultiPolygon(listGeometry.ToArray());


                                Parcelinfo parce = FeatureToParcelInfo(designFile, fea);

                                if (!multiPolygon.IsEmpty)
                                {
                                    parce.geom = multiPolygon;

                                    result.Insert(multiPolygon.EnvelopeInternal, parce);
                                    if (fullEnvelope == null) fullEnvelope = multiPolygon.EnvelopeInternal;
                                    else fullEnvelope.ExpandToInclude(multiPolygon.EnvelopeInternal);

                                }

                                listParcelInfo.Add(parce);
                            }
                            else
                            {
                                // Built again from the same coordinates as newLine1 and stored
                                // when the line forms no ring.
                                LineString lineSt = new LineString(lineClone1.ToArray());
                                Parcelinfo parce = FeatureToParcelInfo(designFile, fea);

                                if (!lineSt.IsEmpty)
                                {
                                    parce.geom = lineSt;
                                    result.Insert(lineSt.EnvelopeInternal, parce);
                                    if (fullEnvelope == null) fullEnvelope = lineSt.EnvelopeInternal;
                                    else fullEnvelope.ExpandToInclude(lineSt.EnvelopeInternal);
                                }

                                listParcelInfo.Add(parce);
                            }
                        }

                        break;
                    case "Point":
                        GeoJSON.Net.Geometry.Point poin = fea.Geometry as GeoJSON.Net.Geometry.Point;
                        var parceinf = FeatureToParcelInfo(designFile, fea);

                        // A point's envelope has zero width and height, and it still widens
                        // fullEnvelope to include the point.
                        Point point = new Point(poin.Coordinates.Longitude, poin.Coordinates.Latitude);

                        if (!point.IsEmpty)
                        {
                            parceinf.geom = point;

                            result.Insert(point.EnvelopeInternal, parceinf);

                            if (fullEnvelope == null) fullEnvelope = point.EnvelopeInternal;
                            else fullEnvelope.ExpandToInclude(point.EnvelopeInternal);
                        }

                        listParcelInfo.Add(parceinf);

                        break;
                }
            }




            // The tree, the list and the combined envelope are all built from the same loop, so a
            // parcel in the tree is also in the list.
            listParcels = listParcelInfo;
            envelope = fullEnvelope;
            return result;

        }

        /// <summary>
        /// Missing property keys leave their values null, and each null field is left unset on the
        /// returned record.
        /// </summary>
        static Parcelinfo FeatureToParcelInfo(DesignFile designFile, Feature fea)
        {
            object color;
            fea.Properties.TryGetValue("color", out color);

            object width;
            fea.Properties.TryGetValue("width", out width);

            object linestyleVal;
            fea.Properties.TryGetValue("linestyle", out linestyleVal);




            object type;
            // The type, number, area and owner come from the keys "loaidat", "sothua", "dientich"
            // and "tenchu" respectively.
            fea.Properties.TryGetValue("loaidat", out type);




            object number;

            fea.Properties.TryGetValue("sothua", out number);




            object area;

            fea.Properties.TryGetValue("dientich", out area);





            object owner;

            fea.Properties.TryGetValue("tenchu", out owner);





            object fontVal;

            fea.Properties.TryGetValue("font", out fontVal);


            LineStyle lineStyle = null;




            // Used when the feature has no "font" property or its value is null.
            string fontName = "Times New Roman";


            if (fontVal != null)
                fontName = fontVal.ToString();

            Font font;
            // Whatever Find returns is cached under the name, so later features with the same font
            // skip the design-file search.
            if (!dictFonts.ContainsKey(fontName))
            {
                font = designFile.Fonts.Find(MsdFontType.msdFontTypeWindowsTrueType, fontName);
                dictFonts.Add(fontName, font);
            }
            else
                font = dictFonts[fontName];

            // Used when there is no "level" key or its value is null.
            string levelname = "level 1";
            if (fea.Properties.ContainsKey("level"))
            {
                object levelVal;
                fea.Properties.TryGetValue("level", out levelVal);
                if (levelVal != null)
                    levelname = levelVal.ToString();
            }

            Level level;
            if (!dictLevels.ContainsKey(levelname))
            {
                // A level missing from the file is created. RewriteLevels is then tried, and an
                // exception from it is ignored, so the new level is still cached and used.
                level = designFile.Levels.Find(levelname);
                if (level == null)
                {
                    level = designFile.AddNewLevel(levelname);
                    try
                    {
                        designFile.RewriteLevels();
                    }
                    catch (Exception)
                    {
                    }
                }
                dictLevels.Add(levelname, level);

            }
            else
            {
                level = dictLevels[levelname];
            }

            // A line style is resolved only for a non-empty value; otherwise linestyle stays null
            // on the record.
            if ((linestyleVal != null) && (!String.IsNullOrEmpty(linestyleVal.ToString())))
            {

                if (dictLineStyles.ContainsKey(linestyleVal.ToString()))
                {
                    lineStyle = dictLineStyles[linestyleVal.ToString()];
                }
                else
                {
                    // The Find result is cached by the style name just as it is returned.
                    lineStyle = designFile.LineStyles.Find(linestyleVal.ToString());
                    dictLineStyles.Add(linestyleVal.ToString(), lineStyle);
                }
            }


            Parcelinfo property = new Parcelinfo();
            if (type != null)
                property.type = type.ToString();
            if (number != null)
                property.number = number.ToString();
            if (area != null)
                property.area = Convert.ToDouble(area.ToString());
            if (owner != null)
                property.owner = owner.ToString();

            if (level != null) property.level = level;
            if (font != null) property.font = font;
            if (lineStyle != null) property.linestyle = lineStyle;

            // Starts empty so that callers can add labels without a null check.
            property.labels = new List<ParcelLabel>();

            return property;
        }
    }
}
