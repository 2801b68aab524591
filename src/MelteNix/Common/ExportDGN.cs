/*
 * Draws GeoJSON features and NetTopologySuite parcel geometries into a MicroStation design file
 * through the Bentley interop Application. Small helpers each build one element, add it to a model
 * and redraw it: lines, texts, ellipses and numbered vertex circles. Larger methods combine these
 * helpers into parcel outlines with edge-length labels and vertex markers, parcel label cells, and
 * two-column edge/length tables placed beside a given envelope. Label placement takes edge
 * bearings from getEdges and getBearing, then rotates a label's outline until it no longer crosses
 * the parcel boundary. The instance holds the Application, a DesignFile used for level lookups,
 * and a zero-angle Z rotation built once; drawing calls need the application to have an active
 * design file. Many steps catch and ignore exceptions, so one bad feature, part or row does not
 * stop the rest.
 */
using Bentley.Interop.MicroStationDGN;
using IGeometry = NetTopologySuite.Geometries.Geometry;
using ILinearRing = NetTopologySuite.Geometries.LinearRing;
using GeoJSON.Net;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace MelteNix.Common
{
    public partial class ExportDGN
    {
        /// <summary>
        /// Interop application through which every element, matrix and cell is created. Its
        /// ActiveModelReference and ActiveDesignFile also decide which model receives the drawn
        /// elements.
        /// </summary>
        Application _app;
        /// <summary>
        /// Design file given to the constructor. The code here reads it only to find the level
        /// named "level 10" in createParcel and createParcel_bak.
        /// </summary>
        DesignFile _designFile;
        /// <summary>
        /// Zero-angle rotation about Z, built once in the constructor. createVertext reuses it for
        /// every vertex circle instead of asking the application for a new matrix each time.
        /// </summary>
        Matrix3d defaultRotation;

        /// <summary>
        /// Stores both interop objects and builds defaultRotation through the application, so
        /// bentleyApp must be a live, non-null Application at construction.
        /// </summary>
        public ExportDGN(Application bentleyApp,DesignFile designFile) {
            this._app = bentleyApp;
            this._designFile = designFile;
            this.defaultRotation = this._app.Matrix3dFromAxisAndRotationAngle(MsdRotationAxis.msdRotationAxisZ, 0.0);
        }
        /// <summary>
        /// Draws a straight segment from (x1, y1) to (x2, y2) at Z = 0 in the active model and
        /// returns it; line weight is set to 1 here. Any exception while creating, styling or
        /// adding the element is swallowed. The method then returns whatever e held: null when
        /// creation itself failed, or an element that may not have reached the model.
        /// </summary>
        public LineElement CreateLineElement(double x1, double y1, double x2, double y2, Level level, int color, LineStyle lineStyle, double width)
        {
            LineElement e = null;
            try
            {
                // A null template creates the line without copying attributes from an existing
                // element. Z of both points stays at the Point3d default of 0.
                e = _app.CreateLineElement2(null, new Point3d { X = x1, Y = y1 }, new Point3d { X = x2, Y = y2 });
                e.Color = color;
                e.Level = level;
                e.LineWeight = 1;
                // A null style keeps the element's default line style; the table methods pass null
                // for their closing top rule.
                if (lineStyle != null) e.LineStyle = lineStyle;
                if (e != null)
                {
                    // Lines go to ActiveModelReference, whereas VeText, createVertext and the cell
                    // placements add to ActiveDesignFile.DefaultModelReference. If the active
                    // model is not the default one, lines and texts end up in different models.
                    _app.ActiveModelReference.AddElement(e);
                    e.Redraw(MsdDrawingMode.msdDrawingModeNormal);
                }
            }
            catch (Exception ex)
            {
            }
            return e;
        }

        /// <summary>
        /// Draws an outlined ellipse centred on the feature's point. The radii come from the
        /// pradius and sradius properties. fea.Geometry must be a GeoJSON Point: for any other type
        /// the as-cast yields null, and the Coordinates access then throws out of this method,
        /// since nothing here catches it.
        /// </summary>
        public void CreateEllipseElement(Feature fea, Level lev, Font oFont)
        {
            // Get a three-dimensional matrix to use for the rotation of the ellipse.
            Matrix3d rotation = _app.Matrix3dFromAxisAndRotationAngle(MsdRotationAxis.msdRotationAxisZ, 0.0);

            // Get the center point of the ellipse.
            GeoJSON.Net.Geometry.Point point = fea.Geometry as GeoJSON.Net.Geometry.Point;

            // Longitude becomes X and Latitude becomes Y, used directly as drawing units with no
            // projection step. Z stays 0.
            Point3d origin = new Point3d();
            origin.X = point.Coordinates.Longitude;
            origin.Y = point.Coordinates.Latitude;


            double pradius = 0.1;
            double sradius = 0.1;
            if (fea.Properties.ContainsKey("pradius") && !string.IsNullOrEmpty(fea.Properties["pradius"].ToString()))
                pradius = Convert.ToDouble(fea.Properties["pradius"].ToString());
            if (fea.Properties.ContainsKey("sradius") && !string.IsNullOrEmpty(fea.Properties["sradius"].ToString()))
                sradius = Convert.ToDouble(fea.Properties["sradius"].ToString());

            // Add the ellipse to the active model.
            EllipseElement elemEllipse = _app.CreateEllipseElement2(null, origin, pradius, sradius, rotation, MsdFillMode.msdFillModeOutlined);
            // Added to the active model first, then redrawn in normal mode so it appears on
            // screen.
            _app.ActiveModelReference.AddElement(elemEllipse);
            elemEllipse.Redraw(MsdDrawingMode.msdDrawingModeNormal);
        }

        /// <summary>
        /// Places a label cell at a point feature. CreateNormalLabelElements builds the cell's
        /// content from the sothua, dientich and loaidat values at scale 1, anchored at the point.
        /// The cell then gets leve when that is not null, plus the parsed colour, and is added to
        /// the default model. A non-Point geometry makes the coordinate access throw. A null cell
        /// ends the method with nothing added.
        /// </summary>
        public void CreatePointElement(Feature fea, Level leve, Font font)
        {
            string text = string.Empty;
            int colorInt = 0;
            double angle = 0;
            // "Text" is checked after "text", so when both keys exist the capitalised one wins.
            if (fea.Properties.ContainsKey("text"))
                text = fea.Properties["text"].ToString();
            if (fea.Properties.ContainsKey("Text"))
                text = fea.Properties["Text"].ToString();

            // TryGetValue leaves the variable null when the key is missing. Each value is
            // null-checked and turned into a string before parsing below.
            fea.Properties.TryGetValue("color", out var color);
            fea.Properties.TryGetValue("offset", out var offset);
            fea.Properties.TryGetValue("justify", out var justify);
            fea.Properties.TryGetValue("angle", out var s_angle);
            fea.Properties.TryGetValue("width", out var s_width);

            // These raw property objects, possibly null, are passed unconverted to the label
            // builder.
            fea.Properties.TryGetValue("loaidat", out var loaidat);
            fea.Properties.TryGetValue("sothua", out var sothua);
            fea.Properties.TryGetValue("dientich", out var dientich);
            fea.Properties.TryGetValue("loai", out var loai);
            fea.Properties.TryGetValue("tenchu", out var tenchu);

            // Defaults for a feature without width or justify: 0.5 and centre-centre.
            double width = 0.5;
            MsdTextJustification msdjustify = MsdTextJustification.msdTextJustificationCenterCenter;
            if (s_width != null && !string.IsNullOrEmpty(s_width.ToString()))
                width = Convert.ToDouble(s_width.ToString());
            if (justify != null && !string.IsNullOrEmpty(justify.ToString()))
                msdjustify = (MsdTextJustification)Enum.Parse(typeof(MsdTextJustification), justify.ToString());
            if (color != null && !string.IsNullOrEmpty(color.ToString()))
                colorInt = Convert.ToInt32(color.ToString());
            if (s_angle != null && !string.IsNullOrEmpty(s_angle.ToString()))
            {
                string strangle = s_angle.ToString();
                if (!string.IsNullOrEmpty(strangle))
                    angle = Convert.ToDouble(strangle);
            }
         
            GeoJSON.Net.Geometry.Point point = fea.Geometry as GeoJSON.Net.Geometry.Point;
            Point3d origin = new Point3d();
            origin.X = point.Coordinates.Longitude;
            origin.Y = point.Coordinates.Latitude;

            IGeometry bou = null;
            ShapeElement originShape = null;
            // CreateNormalLabelElements returns the label's elements, plus a footprint geometry
            // and an outline shape through out parameters. CreateParcelLabel is where those two
            // out values are tested against the parcel.
            Element[] eles = CreateNormalLabelElements(origin, sothua, dientich, loaidat, font, 1, out bou,out originShape).ToArray();
            // The elements are grouped into one unnamed cell whose origin is the point, so the
            // label moves and rotates as a unit. origin and eles go in by ref as the interop
            // signature requires, which is why they are locals.
            CellElement eCell = _app.CreateCellElement1("", ref eles, ref origin, true);
            if (eCell == null)
                return;
            // Level is applied only when supplied. Colour is always assigned, so a feature with no
            // color property gets index 0.
            if (leve != null)
                eCell.Level = leve;
            eCell.Color = colorInt;

            // The cell goes to the active design file's default model, not to
            // ActiveModelReference.
            _app.ActiveDesignFile.DefaultModelReference.AddElement(eCell);
            eCell.Redraw(MsdDrawingMode.msdDrawingModeNormal);
        }
        /// <summary>
        /// Creates a text element at Origin, rotated by radian about Z, styles it, and adds it to
        /// the default model. Returns the element, or null when creation fails. A non-zero Width
        /// sets both character width and height to that value, so glyphs are square; 0 keeps the
        /// style's sizes. Exceptions are swallowed, so a failed text never stops a caller's loop.
        /// </summary>
        public TextElement VeText(Element Template, string Text, ref Point3d Origin, double radian, MsdTextJustification justify, Level level, double Width, int color, Font font)
        {
            TextElement element = null;
            try
            {
                // radian is in radians. Callers pass 0 for table text, or a getBearing result,
                // which lies in [-π/2, π/2] so edge labels stay upright.
                Matrix3d rotation = _app.Matrix3dFromAxisAndRotationAngle(MsdRotationAxis.msdRotationAxisZ, radian);
                element = _app.CreateTextElement1(null, Text, ref Origin, ref rotation);
                if (element != null)
                {
                    element.Level = level;
                    element.Color = color;
                    // The font is written to the application's active text settings rather than to
                    // this element, so it stays in effect for text created afterwards.
                    if (font != null)
                        _app.ActiveSettings.TextStyle.Font = font;
                    if (Width != 0)
                    {
                        element.TextStyle.Width = Width;
                        element.TextStyle.Height = Width;
                    }
                    element.TextStyle.Justification = justify;
                    // The element is redrawn first and then added to the default model of the
                    // active design file.
                    element.Redraw(MsdDrawingMode.msdDrawingModeNormal);
                    _app.ActiveDesignFile.DefaultModelReference.AddElement(element);
                }
            }
            catch (Exception w)
            {
            }
            return element;
        }
        /// <summary>
        /// Marks a vertex with a filled circle of radius 0.26 in the given colour. Its number is
        /// written one unit up and to the right, at text size 1. For example, a vertex at (100,
        /// 200) with index 3 gets its circle centred at (100, 200) and the text "3" centred at
        /// (101, 201).
        /// </summary>
        private void createVertext(double x,double y,int index,Level lev,Font font,int color,double width)
        {
            double textWidth = 1;
            double cellRadius = 0.26;
            EllipseElement ellipse = _app.CreateEllipseElement2(null, new Point3d() { X = x, Y = y }, cellRadius, cellRadius, this.defaultRotation, MsdFillMode.msdFillModeFilled);
            // The circle is added only if creation returned an element; the number text is written
            // either way.
            if (ellipse != null)
            {
                ellipse.Color = color;
                _app.ActiveDesignFile.DefaultModelReference.AddElement(ellipse);
                ellipse.Redraw(MsdDrawingMode.msdDrawingModeNormal);
            }
            double ofset = 1.0;
            Point3d vertextPoint = new Point3d() { X = x + ofset, Y = y + ofset };
            VeText(null, index.ToString(), ref vertextPoint, 0, MsdTextJustification.msdTextJustificationCenterCenter, lev, textWidth, color, font);
        }

        /// <summary>
        /// Places a parcel's label as a cell at the polygon centroid, rotating or re-laying it out
        /// until it clears the parcel outline. The unrotated cell is tried first. If its footprint
        /// touches the boundary, each edge bearing is tried, longest edge first. If none clears, a
        /// second layout from CreateSlashLabelElements is tried over the same bearings. The first
        /// clear placement is added; if none is found, nothing is added.
        /// </summary>
        private void CreateParcelLabel(Level lev, Font font, NetTopologySuite.Geometries.Geometry polygon, Object name, Object number, Object area, Object landType, int colorInt,LineStyle lineStyle, double width)
        {
            try
            {
                // The centroid serves as both label anchor and rotation centre; for a concave
                // parcel it can lie outside the polygon.
                Point3d origin = new Point3d() { X = polygon.Centroid.X, Y = polygon.Centroid.Y };
                Point3d originDefault = new Point3d() { X = polygon.Centroid.X, Y = polygon.Centroid.Y + (0.1) };
                IGeometry bou = null;

                ShapeElement originShape = null;
                // Boundary is the polygon's outline as linework, so Intersects below asks whether
                // the label crosses an edge. A label lying wholly inside the parcel does not
                // intersect it and is accepted.
                IGeometry parcelBound = polygon.Boundary;
                Element[] eles = CreateNormalLabelElements(origin, number, area, landType, font, width, out bou, out originShape).ToArray();
                CellElement eCell = _app.CreateCellElement1("", ref eles, ref origin, true);
                if (eCell == null)
                    return;
                // bou is the footprint of the unrotated label returned by
                // CreateNormalLabelElements.
                if (!parcelBound.Intersects(bou))
                {
                    if (lev != null)
                        eCell.Level = lev;
                    eCell.Color = colorInt;

                    _app.ActiveDesignFile.DefaultModelReference.AddElement(eCell);
                    eCell.Redraw(MsdDrawingMode.msdDrawingModeNormal);
                }
                else
                {
                    // Candidate angles come from the parcel's edges, longest first, so the label
                    // is aligned with the longest edge that lets it fit.
                    List<EdgeInfo> lstEdge = getEdges(parcelBound);
                    bool isIntersect = false;
                    foreach (EdgeInfo edge in lstEdge)
                    {
                        if(originShape!=null)
                        {
                            double optAngle = edge.optimalAngle;
                            // The outline is rotated about the cell's origin, measured, then
                            // rotated back, so it is unrotated again before the next candidate.
                            // The cell itself is rotated only once, when an angle is accepted.
                            originShape.RotateAboutZ(origin, optAngle);
                            originShape.Redraw(MsdDrawingMode.msdDrawingModeNormal);
                            IGeometry geom = getGeometryFromShape(originShape);
                            originShape.RotateAboutZ(origin, -optAngle);
                            if (!parcelBound.Intersects(geom))
                            {
                                if (lev != null)
                                    eCell.Level = lev;
                                eCell.Color = colorInt;
                                if (_app.ActiveDesignFile != null)
                                {
                                    // The accepted angle is applied to the whole cell before it is
                                    // redrawn and added.
                                    eCell.RotateAboutZ(origin, optAngle);                                  
                                    eCell.Redraw(MsdDrawingMode.msdDrawingModeNormal);
                                    _app.ActiveDesignFile.DefaultModelReference.AddElement(eCell);
                                }
                                // Setting isIntersect true records that a placement was made,
                                // which skips the fallback layout below.
                                isIntersect = true;
                                break;
                            }
                        }    
                    }
                    if (!isIntersect)
                    {
                        ShapeElement shape90 = null;
                        // The alternative layout overwrites bou and returns its own outline in
                        // shape90. The angle search repeats the one above, but this time without
                        // an unrotated attempt.
                        Element[] eles90 = CreateSlashLabelElements(origin, number, area, landType, font, width, out bou, out shape90).ToArray();
                        CellElement eCell2 = _app.CreateCellElement1("", ref eles90, ref origin, true);
                        foreach (EdgeInfo edge in lstEdge)
                        {
                            if (shape90 != null)
                            {
                                double optAngle = edge.optimalAngle;
                                if (eCell2!=null)
                                {
                                    shape90.RotateAboutZ(origin, optAngle);
                                    shape90.Redraw(MsdDrawingMode.msdDrawingModeNormal);
                                    IGeometry geom = getGeometryFromShape(shape90);
                                    shape90.RotateAboutZ(origin, -optAngle);
                                    // The first bearing whose rotated outline clears the boundary
                                    // wins. The loop then breaks, so only one copy of eCell2 is
                                    // added.
                                    if (!parcelBound.Intersects(geom))
                                    {
                                        if (lev != null)
                                            eCell2.Level = lev;
                                        eCell2.Color = colorInt;
                                        eCell2.RotateAboutZ(origin, optAngle);
                                        eCell2.Redraw(MsdDrawingMode.msdDrawingModeNormal);
                                        _app.ActiveDesignFile.DefaultModelReference.AddElement(eCell2);
                                        break;
                                    }
                                }    
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from any step of the placement is appended to a fixed log file,
                // message then stack trace, and is otherwise ignored.
                string path = "D:\\Dev\\dgn\\log.txt";
                File.AppendAllText(path, ex.Message+"\n"+ ex.StackTrace);
            }
          
        }
        /// <summary>
        /// Straight-line distance between two coordinates, rounded to two decimals. For example,
        /// (0, 0) to (1, 1) gives 1.41 and (0, 0) to (3, 4) gives 5. The dimension labels print
        /// this rounded value, and their midpoint is computed from it.
        /// </summary>
        private double getEdgeLength(Coordinate coordinate1, Coordinate coordinate2)
        {
            double x1 = coordinate1.X;
            double x2 = coordinate2.X;
            double y1 = coordinate1.Y;
            double y2 = coordinate2.Y;

            double x = x2 - x1;
            double y = y2 - y1;
            return Math.Round(Math.Sqrt(x * x + y * y), 2);
        }

        /// <summary>
        /// Turns consecutive coordinate pairs into edges: n coordinates give n - 1 edges, so a
        /// closed ring of 5 coordinates gives its 4 sides. Each edge stores its unrounded length
        /// and its upright bearing from getBearing. The list is returned longest first.
        /// </summary>
        private List<EdgeInfo> getEdges(IGeometry line)
        {
            List<EdgeInfo> edges = new List<EdgeInfo>();
            for (int i = 0; i < line.Coordinates.Length - 1; i++)
            {
                double length = line.Coordinates[i].Distance(line.Coordinates[i + 1]);
                double optimalAngle = getBearing(line.Coordinates[i], line.Coordinates[i + 1]);
                edges.Add(new EdgeInfo() { length = length, optimalAngle = optimalAngle });
            }
            // OrderByDescending is a stable sort, so edges of equal length keep their ring order.
            return edges.OrderByDescending(e => e.length).ToList<EdgeInfo>();
        }

        /// <summary>
        /// Builds an unfilled rectangular shape through (minx, miny), (minx, maxy), (maxx, maxy)
        /// and (maxx, miny) in that order. If any of the four bounds is exactly 0, no shape is
        /// created and null is returned.
        /// </summary>
        private ShapeElement createCellBoundary(double minx, double miny, double maxx, double maxy)
        {
            ShapeElement boundShape = null;
            List<Point3d> pointList = new List<Point3d>();
            pointList.Add(new Point3d { X = minx, Y = miny });
            pointList.Add(new Point3d { X = minx, Y = maxy });
            pointList.Add(new Point3d { X = maxx, Y = maxy });
            pointList.Add(new Point3d { X = maxx, Y = miny });

            if (minx != 0 && miny != 0 && maxx != 0 && maxy != 0)
            {
                Point3d[] p3d = pointList.ToArray();
                boundShape = this._app.CreateShapeElement1(null, ref p3d, MsdFillMode.msdFillModeNotFilled);
            }
            return boundShape;
        }

        /// <summary>
        /// Converts a MicroStation shape's vertices into an NTS LinearRing in X and Y, so label
        /// outlines can be tested against NTS geometries. Returns null if reading the vertices or
        /// building the ring throws.
        /// </summary>
        private IGeometry getGeometryFromShape(ShapeElement shape)
        {
            ILinearRing geo = null;
            try
            {
                List<Coordinate> coordinates = new List<Coordinate>();
                for (int i = 0; shape.VerticesCount > i; i++)
                {
                    // get_Vertex is 1-based, hence i + 1 inside a 0-based loop.
                    Point3d vertex = shape.get_Vertex(i + 1);
                    coordinates.Add(new Coordinate(vertex.X, vertex.Y));
                }
                // Vertex 1 is appended again so the coordinate sequence ends where it starts,
                // which LinearRing requires.
                Point3d firtPoint = shape.get_Vertex(1);
                coordinates.Add(new Coordinate(firtPoint.X, firtPoint.Y));
                // LinearRing throws for a ring that is not closed or has too few points, and the
                // catch then leaves geo null.
                geo = new LinearRing(coordinates.ToArray());
            }
            catch (Exception)
            {

            }
            return geo;
        }

        /// <summary>
        /// Returns an edge's direction folded into [-90°, 90°] and converted to radians. Text
        /// rotated by it never reads upside down, and both directions of an edge give the same
        /// angle. Example: (0, 0) to (-1, -1) has atan2 -135°; adding 180 gives 45°, the same π/4
        /// as (0, 0) to (1, 1). A leftward edge at 180° becomes 0. Exactly ±90° is left unchanged.
        /// </summary>
        private double getBearing(Coordinate c1, Coordinate c2)
        {
            double startLongitude = c1.X;
            double startLatitude = c1.Y;

            double endLongitude = c2.X;
            double endLatitude = c2.Y;

            double longitudeDifference = endLongitude - startLongitude;
            double base_angle = ToDegrees(Math.Atan2(endLatitude - startLatitude, longitudeDifference));
            if (base_angle > 90)
            {
                base_angle = base_angle - 180;
            }
            else if (base_angle < -90)
            {
                base_angle = base_angle + 180;
            }
            return ToRad(base_angle);
        }
        /// <summary>
        /// Raw direction of travel from c1 to c2 in radians, in (-π, π], without the folding
        /// getBearing applies. The parcel methods use it to step along an edge to its midpoint.
        /// </summary>
        private double getOriginBearing(Coordinate c1, Coordinate c2)
        {
            double startLongitude = c1.X;
            double startLatitude = c1.Y;

            double endLongitude = c2.X;
            double endLatitude = c2.Y;

            double longitudeDifference = endLongitude - startLongitude;
            return Math.Atan2(endLatitude - startLatitude, longitudeDifference);
        }
        /// <summary>
        /// Width of the text's range box along X. For rotated text this is the width of the
        /// axis-aligned box, not the length of the text run.
        /// </summary>
        private double getTextWidth(TextElement text)
        {
            return text.Boundary.High.X - text.Boundary.Low.X;
        }
        private double ToRad(double degrees)
        {
            return degrees * (Math.PI / 180);
        }
        private double ToDegrees(double radians)
        {
            return radians * 180 / Math.PI;
        }



        /// <summary>
        /// Draws a two-column table of edge names and lengths for a LineString or MultiLineString
        /// feature, with its lower-left corner at the envelope's (MaxX, MinY). Parts of a
        /// MultiLineString are concatenated into one coordinate list. Any other geometry type gives
        /// an empty list, which still draws the frame with only the title band. Colour and width
        /// come from the color and width properties, defaulting to 0 and 1. Grid lines use the line
        /// style named "0".
        /// </summary>
        public void CreateCoordinatesTable(Feature fea, Level lev, Font font, Envelope envelope)
        {
            this._app.ActiveDesignFile.DefaultModelReference.Range(false);
            var lstCoordinates = new List<Coordinate>();
            if (fea.Geometry.Type == GeoJSONObjectType.MultiLineString)
                foreach (var line in (fea.Geometry as GeoJSON.Net.Geometry.MultiLineString).Coordinates)
                    foreach (var point in line.Coordinates)
                        lstCoordinates.Add(new Coordinate(point.Longitude, point.Latitude));
            if (fea.Geometry.Type == GeoJSONObjectType.LineString)
                foreach (var point in (fea.Geometry as GeoJSON.Net.Geometry.LineString).Coordinates)
                    lstCoordinates.Add(new Coordinate(point.Longitude, point.Latitude));

            // Layout in drawing units: 13 wide, first column 4.3, 1.55 per row, and a 3-high title
            // band. With 5 coordinates the table is 5 × 1.55 + 3 = 10.75 high, with the title
            // occupying the top 3.
            double width = 13; //khung
            double width1Col = 4.3;//2 colum
            double heightPerRow = 1.55; //hang
            double heightTitle = 3;//title
            double totalHeigth = lstCoordinates.Count * heightPerRow + heightTitle;
            double xmax = envelope.MaxX;
            double ymin = envelope.MinY;

            fea.Properties.TryGetValue("color", out var color);
            fea.Properties.TryGetValue("width", out var s_width);
            int intWidth = 1;
            int intColor = 0;
            // The style is looked up in the active design file by the name "0".
            LineStyle lineStyle= this._app.ActiveDesignFile.LineStyles.Find("0", null);
            if (s_width != null && !string.IsNullOrEmpty(s_width.ToString()))
                intWidth = Convert.ToInt32(s_width.ToString());
            // Colour and width must parse as integers; a non-numeric string throws FormatException
            // out of this method.
            if (color != null )
            {
                string s_color =color.ToString(); 
                if(!string.IsNullOrEmpty(s_color))
                    intColor = Convert.ToInt32(s_color);
            }
            // Three full-height verticals: the left edge, the column divider at +4.3, and the
            // right edge at +13.
            CreateLineElement(xmax, ymin, xmax, ymin + totalHeigth, lev, intColor,lineStyle, intWidth);
            CreateLineElement(xmax + width1Col, ymin, xmax + width1Col, ymin + totalHeigth, lev, intColor, lineStyle, intWidth);
            CreateLineElement(xmax + width, ymin, xmax + width, ymin + totalHeigth, lev, intColor, lineStyle, intWidth);

            int coordinateCount = lstCoordinates.Count;
           
            // Rows run bottom-up and list edges from the end of the coordinate list backwards.
            // With a closed ring of 5 coordinates (4 sides): row 0 is named "4-1" and measures
            // list indexes 4 to 3; row 1 is "3-4" (3 to 2); row 2 is "2-3"; row 3 is "1-2" (1 to
            // 0). Row 4, just under the title, gets only its rule.
            for (int i = 0; i < coordinateCount; i++)
            {
                Point3d coordinatePoint = new Point3d();
                coordinatePoint.X = xmax + width1Col / 2;
                coordinatePoint.Y = ymin + i * heightPerRow + heightPerRow / 2;
                if ((coordinateCount - (i + 1)) > 0)
                {
                    // The name pairs 1-based vertex numbers (n-1-i)-(n-i). Row 0 is renamed to end
                    // in 1 because its far coordinate is the ring's closing repeat of the first
                    // vertex.
                    string edgeName = (coordinateCount - (i + 1)).ToString() + "-" + (coordinateCount - i).ToString();
                    if (i == 0)
                    {
                        edgeName = (coordinateCount - (i + 1)).ToString() + "-" + (i + 1).ToString();
                    }
                    VeText(null, edgeName, ref coordinatePoint, 0, MsdTextJustification.msdTextJustificationCenterCenter, lev, 1, intColor, font);
                }
                if ((i + 1) < coordinateCount)
                {
                    double x1 = lstCoordinates[coordinateCount - i - 1].X;
                    double x0 = lstCoordinates[coordinateCount - i - 2].X;
                    double y1 = lstCoordinates[coordinateCount - i - 1].Y;
                    double y0 = lstCoordinates[coordinateCount - i - 2].Y;

                    // The length is centred in the second column at x = xmax + 4.3 + (13 - 4.3) /
                    // 2 = xmax + 8.65, and rounded to two decimals like getEdgeLength.
                    Point3d lengthTextPoint = new Point3d { X = xmax + width1Col + (width - width1Col) / 2, Y = ymin + i * heightPerRow + heightPerRow / 2 };
                    VeText(null, Math.Round(Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0)), 2).ToString(), ref lengthTextPoint, 0, MsdTextJustification.msdTextJustificationCenterCenter, lev, 1, intColor, font);
                }
                // Horizontal rule along the bottom of row i, across the full table width.
                CreateLineElement(xmax, ymin + i * heightPerRow, xmax + width, ymin + i * heightPerRow, lev, intColor, lineStyle, intWidth);
            }
            //line
            CreateLineElement(xmax, ymin + totalHeigth, xmax + width, ymin + totalHeigth, lev, intColor,null, intWidth);
            //title
            Point3d p1 = new Point3d();
            // Header texts are centred in their columns within the title band: x = xmax + 2.15 and
            // xmax + 8.65, y = table top minus 1.5.
            p1.X = xmax + width1Col / 2;
            p1.Y = ymin + totalHeigth - heightTitle / 2;
            Point3d p2 = new Point3d();
            p2.X = xmax + width1Col + (width - width1Col) / 2;
            p2.Y = ymin + totalHeigth - heightTitle / 2;

            VeText(null, "Cạnh ", ref p1, 0, MsdTextJustification.msdTextJustificationCenterCenter, lev, 1, intColor, font);
            VeText(null, "Chiều dài (m)", ref p2, 0, MsdTextJustification.msdTextJustificationCenterCenter, lev, 1, intColor, font);
        }

        /// <summary>
        /// Draws the same table as the Feature overload of CreateCoordinatesTable, with identical
        /// inputs, layout, colour and width parsing, and row numbering. See that method for the
        /// worked rows.
        /// </summary>
        public void CreateCoordinatesTable_Bak(Feature fea,Level lev,Font font, Envelope envelope)
        {
            this._app.ActiveDesignFile.DefaultModelReference.Range(false);
            var lstCoordinates = new List<Coordinate>();
            if (fea.Geometry.Type == GeoJSONObjectType.MultiLineString)
                foreach (var line in (fea.Geometry as GeoJSON.Net.Geometry.MultiLineString).Coordinates)
                    foreach (var point in line.Coordinates)
                        lstCoordinates.Add(new Coordinate(point.Longitude, point.Latitude));
            if (fea.Geometry.Type == GeoJSONObjectType.LineString)
                foreach (var point in (fea.Geometry as GeoJSON.Net.Geometry.LineString).Coordinates)
                    lstCoordinates.Add(new Coordinate(point.Longitude, point.Latitude));

            double width = 13; //khung
            double width1Col = 4.3;//2 colum
            double heightPerRow = 1.55; //hang
            double heightTitle = 3;//title
            double totalHeigth = lstCoordinates.Count * heightPerRow + heightTitle;
            double xmax = envelope.MaxX;
            double ymin = envelope.MinY; 

            fea.Properties.TryGetValue("color", out var color);
            fea.Properties.TryGetValue("width", out var s_width);
            fea.Properties.TryGetValue("linestyle", out var linestyle);
            int intWidth = 1;
            int intColor = 0;
            LineStyle lineStyle= this._app.ActiveDesignFile.LineStyles.Find("0", null);
            if (s_width != null && !string.IsNullOrEmpty(s_width.ToString()))
                intWidth = Convert.ToInt32(s_width.ToString());
            if (color != null )
            {
                string s_color =color.ToString(); 
                if(!string.IsNullOrEmpty(s_color))
                    intColor = Convert.ToInt32(s_color);
            }
            // Frame, row rules and headers use the same geometry as the Feature overload:
            // verticals at +0, +4.3 and +13, and rows 1.55 high.
            CreateLineElement(xmax, ymin, xmax, ymin + totalHeigth, lev, intColor,lineStyle, intWidth);
            CreateLineElement(xmax + width1Col, ymin, xmax + width1Col, ymin + totalHeigth, lev, intColor, lineStyle, intWidth);
            CreateLineElement(xmax + width, ymin, xmax + width, ymin + totalHeigth, lev, intColor, lineStyle, intWidth);

            int coordinateCount = lstCoordinates.Count;
           
            for (int i = 0; i < coordinateCount; i++)
            {
                Point3d coordinatePoint = new Point3d();
                coordinatePoint.X = xmax + width1Col / 2;
                coordinatePoint.Y = ymin + i * heightPerRow + heightPerRow / 2;
                if ((coordinateCount - (i + 1)) > 0)
                {
                    string edgeName = (coordinateCount - (i + 1)).ToString() + "-" + (coordinateCount - i).ToString();
                    if (i == 0)
                    {
                        edgeName = (coordinateCount - (i + 1)).ToString() + "-" + (i + 1).ToString();
                    }
                    VeText(null, edgeName, ref coordinatePoint, 0, MsdTextJustification.msdTextJustificationCenterCenter, lev, 1, intColor, font);
                }
                if ((i + 1) < coordinateCount)
                {
                    double x1 = lstCoordinates[coordinateCount - i - 1].X;
                    double x0 = lstCoordinates[coordinateCount - i - 2].X;
                    double y1 = lstCoordinates[coordinateCount - i - 1].Y;
                    double y0 = lstCoordinates[coordinateCount - i - 2].Y;

                    Point3d lengthTextPoint = new Point3d { X = xmax + width1Col + (width - width1Col) / 2, Y = ymin + i * heightPerRow + heightPerRow / 2 };
                    VeText(null, Math.Round(Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0)), 2).ToString(), ref lengthTextPoint, 0, MsdTextJustification.msdTextJustificationCenterCenter, lev, 1, intColor, font);
                }
                CreateLineElement(xmax, ymin + i * heightPerRow, xmax + width, ymin + i * heightPerRow, lev, intColor, lineStyle, intWidth);
            }
            //line
            CreateLineElement(xmax, ymin + totalHeigth, xmax + width, ymin + totalHeigth, lev, intColor,null, intWidth);
            //title
            Point3d p1 = new Point3d();
            p1.X = xmax + width1Col / 2;
            p1.Y = ymin + totalHeigth - heightTitle / 2;
            Point3d p2 = new Point3d();
            p2.X = xmax + width1Col + (width - width1Col) / 2;
            p2.Y = ymin + totalHeigth - heightTitle / 2;

            VeText(null, "Cạnh ", ref p1, 0, MsdTextJustification.msdTextJustificationCenterCenter, lev, 1, intColor, font);
            VeText(null, "Chiều dài (m)", ref p2, 0, MsdTextJustification.msdTextJustificationCenterCenter, lev, 1, intColor, font);
        }

        /// <summary>
        /// Draws every part of pinfo.geom as separate line segments on pinfo.level with
        /// pinfo.linestyle. When drawVertext is true, the style number is at most 1 and pinfo.area
        /// is positive, each segment also gets a length label, and polygon parts get numbered
        /// vertex markers. width is 2, or 0.78 when vertices are drawn, and is passed on to the
        /// markers and as the label scale. A part that throws is skipped by its catch, and the next
        /// part is still drawn.
        /// </summary>
        internal void createParcel_new(Parcelinfo pinfo, bool drawVertext)
        {
            double width = 2;
            if (drawVertext)
                width = 0.78;
            int color = 0;

            // A parcel with no geometry draws nothing.
            if (pinfo.geom == null)
                return;
            // VertexCount sums coordinate counts over all parts, each closed ring including its
            // repeated closing point. It feeds the vertex numbering below.
            int VertexCount = 0;
            for (int i2 = 0; i2 < pinfo.geom.NumGeometries; i2++)
            {
                try
                {
                    var geom = pinfo.geom.GetGeometryN(i2);
                    VertexCount = VertexCount + geom.Coordinates.Length;
                }
                catch { }
            }
           
            // VertexNo is declared outside the part loop, so it keeps counting across the parts of
            // a multi-part geometry.
            int VertexNo = 0;
            for (int iG = 0; iG < pinfo.geom.NumGeometries; iG++)
            {
                try
                {
                    
                    var geom = pinfo.geom.GetGeometryN(iG);
                    for (int ii = 0; ii < geom.Coordinates.Length - 1; ii++)
                    {
                        var Cor1 = geom.Coordinates[ii];
                        double startx = Cor1.X;
                        double starty = Cor1.Y;
                        var Cor2 = geom.Coordinates[ii + 1];
                        double endx = Cor2.X;
                        double endy = Cor2.Y;

                        LineElement lineElement = this.CreateLineElement(startx, starty, endx, endy, pinfo.level, color, pinfo.linestyle, width);
                        if (drawVertext)//kiem tra co ve thuoc tinh so hieu dinh, dien tich
                        {
                            if (pinfo.linestyle.Number <= 1)//duong bien
                            {
                                if (pinfo.area > 0)
                                {
                                    // Đi theo edge để sinh nhãn kích thước dọc theo cạnh. 
                                    Coordinate coord1 = new Coordinate(startx, starty);
                                    Coordinate coord2 = new Coordinate(endx, endy);
                                    // Dimension label: the rounded length is printed near the edge
                                    // midpoint, start + L/2·(cos, sin) of the raw direction. For
                                    // an edge (0, 0) to (6, 8): L = 10, direction atan2(8, 6) ≈
                                    // 0.927 rad, midpoint (3, 4).
                                    double dimension = this.getEdgeLength(coord1, coord2);
                                    var angle = this.getOriginBearing(coord1, coord2);
                                    var base_angle = this.getBearing(coord1, coord2);
                                    double centerX = startx + dimension / 2 * Math.Cos(angle);
                                    double centerY = starty + dimension / 2 * Math.Sin(angle);
                                    Point3d PointText;
                                    PointText = new Point3d();
                                    double dimensionTextWidth = 1;
                                    PointText.X = centerX + dimensionTextWidth * Math.Cos(angle + 90);
                                    PointText.Y = centerY + dimensionTextWidth * Math.Sin(angle + 90);
                                    // The text is rotated by base_angle from getBearing, so it
                                    // follows the edge without reading upside down.
                                    this.VeText(null, dimension.ToString(), ref PointText, base_angle, MsdTextJustification.msdTextJustificationCenterCenter, pinfo.level, 1, color, pinfo.font);

                                    if (geom.OgcGeometryType == OgcGeometryType.Polygon || geom.OgcGeometryType == OgcGeometryType.MultiPolygon)
                                    {
                                        // Numbering trace for one polygon part of 5 coordinates (4
                                        // corners, VertexCount 5): ii 0 gives 1 at coordinate 0
                                        // and 2 at coordinate 1; ii 1 gives 2 and 3; ii 2 gives 3;
                                        // ii 3 gives 4 at coordinate 3. The corners end up
                                        // numbered 1 to 4 in ring order.
                                        int vertextIndex = VertexCount - VertexNo;
                                        int new_number = VertexCount - (VertexNo + 1);

                                        if (ii == 0)
                                        {
                                            vertextIndex = 1;
                                        }
                                        VertexNo = VertexNo + 1;
                                        if (vertextIndex != 1)
                                        {
                                            vertextIndex = geom.Coordinates.Length + 1 - vertextIndex;
                                        }
                                        new_number = geom.Coordinates.Length + 1 - new_number;
                                        createVertext(startx, starty, vertextIndex, pinfo.level, pinfo.font, color, width);
                                        // The end-point marker is drawn only while ii + 2 is below
                                        // the last segment index, so the last corners get their
                                        // number only from the start-point call.
                                        if (ii + 2 < geom.Coordinates.Length - 1)
                                            createVertext(endx, endy, new_number, pinfo.level, pinfo.font, color, width);
                                    }
                                }
                            }    
                        }    
                    }
                    // Each part is labelled separately with its own geometry, with pinfo.owner
                    // passed as the name argument.
                    if (pinfo.number != null)
                        this.CreateParcelLabel(pinfo.level, pinfo.font, geom, pinfo.owner, pinfo.number, pinfo.area, pinfo.type, color, pinfo.linestyle, width);

                } catch(Exception ex)
                {

                }    
               
            }

        }
        /// <summary>
        /// Draws a parcel like createParcel_new, but the segments go on the level named "level 10"
        /// from the design file. The marker and length pass works from a copy of each part's
        /// coordinates, rotated to start at its topmost vertex. Numbering restarts at 1 for each
        /// part, and pinfo.number again triggers one label per part. Exceptions in a part are
        /// swallowed, and the next part is drawn.
        /// </summary>
        internal void createParcel(Parcelinfo pinfo, bool drawVertext)
        {
            double width = 2;
            if (drawVertext)
                width = 0.78;
            int color = 0;

            if (pinfo.geom == null)
                return;
            int VertexCount =0;
            for (int i2 = 0; i2 < pinfo.geom.NumGeometries; i2++)
            {
                try
                {
                    var geom = pinfo.geom.GetGeometryN(i2);
                    VertexCount = VertexCount + geom.Coordinates.Length;
                }
                catch { }
            }
          
            for (int iG = 0; iG < pinfo.geom.NumGeometries; iG++)
            {

                int VertexNo = 0;
                try
                {
                    var geom = pinfo.geom.GetGeometryN(iG);
                    List<Coordinate> listCor = new List<Coordinate>();
                    // listCor reorders the ring to start at the first coordinate with the largest
                    // Y. Example: for ring A, B, C, D, A with C topmost, index1 becomes 3; the
                    // first loop copies C, D, A and the second copies B, C. The result is C, D, A,
                    // B, C, a closed ring starting at C. Ties on Y resolve to the earliest
                    // coordinate.
                    double ymax = geom.Coordinates.Max(item => item.Y);
                    int index1 = 0;
                    foreach(var item in geom.Coordinates)
                    {
                        index1++;
                        if(ymax==item.Y)
                        {                          

                            break;
                        }
                    }
                    for (int i=index1-1;i< geom.Coordinates.Length;i++)
                    {
                        listCor.Add(geom.Coordinates[i]);
                    }
                    for (int i = 1; i < index1 ; i++)
                    {
                        listCor.Add(geom.Coordinates[i]);
                    }
                    for (int ii = 0; ii < geom.Coordinates.Length - 1; ii++)
                    {
                        var Cor1 = geom.Coordinates[ii];
                        double startx = Cor1.X;
                        double starty = Cor1.Y;
                        var Cor2 = geom.Coordinates[ii + 1];
                        double endx = Cor2.X;
                        double endy = Cor2.Y;
                        // The level is looked up by name for every segment; pinfo.level is still
                        // used for the texts and markers.
                        Level cursorLevel = this._designFile.Levels.Find("level 10");
                        LineElement lineElement = this.CreateLineElement(startx, starty, endx, endy, cursorLevel, color, pinfo.linestyle, width);
                        if (drawVertext)//kiem tra co ve thuoc tinh so hieu dinh, dien tich
                        {
                            if (pinfo.linestyle.Number <= 1)//duong bien
                            {
                                if (pinfo.area > 0)
                                {
                                    // Đi theo edge để sinh nhãn kích thước dọc theo cạnh. 
                                    Coordinate coord1 = new Coordinate(startx, starty);
                                    Coordinate coord2 = new Coordinate(endx, endy);
                                    double dimension = this.getEdgeLength(coord1, coord2);
                                    var angle = this.getOriginBearing(coord1, coord2);
                                    var base_angle = this.getBearing(coord1, coord2);
                                    double centerX = startx + dimension / 2 * Math.Cos(angle);
                                    double centerY = starty + dimension / 2 * Math.Sin(angle);
                                    Point3d PointText;
                                    PointText = new Point3d();
                                    double dimensionTextWidth = 1;
                                    PointText.X = centerX + dimensionTextWidth * Math.Cos(angle + 90);
                                    PointText.Y = centerY + dimensionTextWidth * Math.Sin(angle + 90);
                                }
                               
                            }
                        }
                    }
                    try
                    {
                        // Walks listCor pairwise. Each edge gets its rounded length as upright
                        // text near its midpoint, and its start vertex gets a marker numbered i3 +
                        // 1. Vertex 1 is therefore the topmost corner, and the numbers increase
                        // along the ring's stored direction.
                        if(drawVertext && pinfo.linestyle.Number <= 1 && pinfo.area > 0&& geom.OgcGeometryType == OgcGeometryType.Polygon || geom.OgcGeometryType == OgcGeometryType.MultiPolygon)
                        {
                            for (int i3 = 0; i3 < listCor.Count; i3++)
                            {
                                var Cor11 = listCor[i3];
                                double startx11 = Cor11.X;
                                double starty11 = Cor11.Y;
                                var Cor22 = listCor[i3 + 1];
                                double endx11 = Cor22.X;
                                double endy11 = Cor22.Y;
                                Coordinate coord1 = new Coordinate(startx11, starty11);
                                Coordinate coord2 = new Coordinate(endx11, endy11);
                                double dimension = this.getEdgeLength(coord1, coord2);
                                var angle = this.getOriginBearing(coord1, coord2);
                                var base_angle = this.getBearing(coord1, coord2);
                                double centerX = startx11 + dimension / 2 * Math.Cos(angle);
                                double centerY = starty11 + dimension / 2 * Math.Sin(angle);
                                Point3d PointText;
                                PointText = new Point3d();
                                double dimensionTextWidth = 1;
                                PointText.X = centerX + dimensionTextWidth * Math.Cos(angle + 90);
                                PointText.Y = centerY + dimensionTextWidth * Math.Sin(angle + 90);
                                VeText(null, dimension.ToString(), ref PointText, base_angle, MsdTextJustification.msdTextJustificationCenterCenter, pinfo.level, 1, color, pinfo.font);
                                createVertext(startx11, starty11, i3 + 1, pinfo.level, pinfo.font, color, width);
                            }
                        }    
                        
                    }
                    catch(Exception e2)
                    {

                    }    
                    // Labelled per part with the part's own geometry, the same as in
                    // createParcel_new.
                    if (pinfo.number != null)
                        this.CreateParcelLabel( pinfo.level, pinfo.font, geom, pinfo.owner, pinfo.number, pinfo.area, pinfo.type, color, pinfo.linestyle, width);

                }
                catch (Exception ex)
                {

                }

            }

        }
        /// <summary>
        /// Same drawing as createParcel_new, including the cross-part VertexNo counting and the
        /// 1-to-n marker trace. The difference is that segments go on the level named "level 10"
        /// from the design file instead of pinfo.level.
        /// </summary>
        internal void createParcel_bak(Parcelinfo pinfo,bool drawVertext)
        {
            double width = 2;
            if (drawVertext)
                width = 0.78;
            int color = 0;

            if (pinfo.geom == null)
                return;
            int VertexCount = 0;
            for (int i2 = 0; i2 < pinfo.geom.NumGeometries; i2++)
            {
                try
                {
                    var geom = pinfo.geom.GetGeometryN(i2);
                    VertexCount = VertexCount + geom.Coordinates.Length;
                }
                catch { }
            }
          
            int  VertexNo = 0;
            for (int iG = 0; iG < pinfo.geom.NumGeometries; iG++)
            {
                try
                {
                    var geom = pinfo.geom.GetGeometryN(iG);
                    for (int ii = 0; ii < geom.Coordinates.Length - 1; ii++)
                    {
                        var Cor1 = geom.Coordinates[ii];
                        double startx = Cor1.X;
                        double starty = Cor1.Y;
                        var Cor2 = geom.Coordinates[ii + 1];
                        double endx = Cor2.X;
                        double endy = Cor2.Y;                      
                        // The level is looked up by name for every segment; texts and markers
                        // still use pinfo.level.
                        Level level = _designFile.Levels.Find("level 10");
                        LineElement lineElement = this.CreateLineElement(startx, starty, endx, endy, level, color, pinfo.linestyle, width);
                        if (drawVertext)//kiem tra co ve thuoc tinh so hieu dinh, dien tich
                        {
                            if (pinfo.linestyle.Number <= 1)//duong bien
                            {
                                if (pinfo.area > 0)
                                {
                                    // Đi theo edge để sinh nhãn kích thước dọc theo cạnh. 
                                    Coordinate coord1 = new Coordinate(startx, starty);
                                    Coordinate coord2 = new Coordinate(endx, endy);
                                    double dimension = this.getEdgeLength(coord1, coord2);
                                    var angle = this.getOriginBearing(coord1, coord2);
                                    var base_angle = this.getBearing(coord1, coord2);
                                    double centerX = startx + dimension / 2 * Math.Cos(angle);
                                    double centerY = starty + dimension / 2 * Math.Sin(angle);
                                    Point3d PointText;
                                    PointText = new Point3d();
                                    double dimensionTextWidth = 1;
                                    PointText.X = centerX + dimensionTextWidth * Math.Cos(angle + 90);
                                    PointText.Y = centerY + dimensionTextWidth * Math.Sin(angle + 90);
                                    VeText(null, dimension.ToString(), ref PointText, base_angle, MsdTextJustification.msdTextJustificationCenterCenter, pinfo.level, 1, color, pinfo.font);

                                    if (geom.OgcGeometryType == OgcGeometryType.Polygon || geom.OgcGeometryType == OgcGeometryType.MultiPolygon)
                                    {
                                        int vertextIndex = VertexCount - VertexNo;
                                        int new_number = VertexCount - (VertexNo + 1);

                                        if (ii == 0)
                                        {
                                            vertextIndex = 1;
                                        }
                                        VertexNo = VertexNo + 1;
                                        if (vertextIndex != 1)
                                        {
                                            vertextIndex = geom.Coordinates.Length + 1 - vertextIndex;
                                        }
                                        new_number = geom.Coordinates.Length + 1 - new_number;
                                        createVertext(startx, starty, vertextIndex, pinfo.level, pinfo.font, color, width);
                                        if (ii + 2 < geom.Coordinates.Length - 1)
                                            createVertext(endx, endy, new_number, pinfo.level, pinfo.font, color, width);
                                    }
                                }
                            }    
                        }    
                    }
                    if (pinfo.number != null)
                        this.CreateParcelLabel( pinfo.level, pinfo.font, geom, pinfo.owner, pinfo.number, pinfo.area, pinfo.type, color, pinfo.linestyle, width);

                }
                catch (Exception ex)
                {

                }

            }

        }



        /// <summary>
        /// Draws the edge/length table for a Polygon or MultiPolygon parcel, 10 units right of the
        /// envelope and centred vertically on it. Polygon coordinates are used in stored order.
        /// MultiPolygon parts are concatenated, and a part that throws is skipped. Other geometry
        /// types, or no coordinates, return without drawing. Grid lines use pinfo.linestyle and
        /// pinfo.level, with colour 0 and width 1.
        /// </summary>
        internal void CreateCoordinatesTable_bak(Parcelinfo pinfo, Envelope envelope)
        {
            this._app.ActiveDesignFile.DefaultModelReference.Range(false);
            var lstCoordinates = new List<Coordinate>();
            if (pinfo.geom.OgcGeometryType == OgcGeometryType.MultiPolygon)
            {
                for (int gN = 0; gN < pinfo.geom.NumGeometries; gN++)
                {
                    try
                    {
                        var lineNgen = pinfo.geom.GetGeometryN(gN);
                        foreach (var point in lineNgen.Coordinates)
                            lstCoordinates.Add(point);
                    }
                    catch(Exception ec)
                    {

                    }    
                }
               
            }
            if (pinfo.geom.OgcGeometryType == OgcGeometryType.Polygon)
                foreach (var point in (pinfo.geom.Coordinates))
                    lstCoordinates.Add(point);

            double xCord = 13; //khung
            double width1Col = 4.3;//2 colum
            double heightPerRow = 1.55; //hang
            double heightTitle = 3;//title
            int coordinateCount = lstCoordinates.Count;
            if (coordinateCount == 0)
                return;
            double table_total_height = lstCoordinates.Count * heightPerRow + heightTitle;
            // Vertical centring: ymin = MinY + (envelope height - table height) / 2. An envelope
            // with MinY 0 and MaxY 50, plus 5 coordinates, gives a table height of 10.75 and ymin
            // = 19.625.
            double xmax = envelope.MaxX+10;
            double ymin = envelope.MinY+ (envelope.MaxY- envelope.MinY- table_total_height)/2;

            int intWidth = 1;
            int intColor = 0;           
            CreateLineElement(xmax, ymin, xmax, ymin + table_total_height, pinfo.level, intColor, pinfo.linestyle, intWidth);
            CreateLineElement(xmax + width1Col, ymin, xmax + width1Col, ymin + table_total_height, pinfo.level, intColor, pinfo.linestyle, intWidth);
            CreateLineElement(xmax + xCord, ymin, xmax + xCord, ymin + table_total_height, pinfo.level, intColor, pinfo.linestyle, intWidth);

           
           
            // Row naming and lengths follow the same bottom-up scheme as the Feature overload,
            // with row 0 named "(n-1)-1".
            for (int i = 0; i < coordinateCount; i++)
            {
                Point3d coordinatePoint = new Point3d();
                coordinatePoint.X = xmax + width1Col / 2;
                coordinatePoint.Y = ymin + i * heightPerRow + heightPerRow / 2;
                if ((coordinateCount - (i + 1)) > 0)
                {
                    string edgeName = (coordinateCount - (i + 1)).ToString() + "-" + (coordinateCount - i).ToString();
                    if (i == 0)
                    {
                        edgeName = (coordinateCount - (i + 1)).ToString() + "-" + (i + 1).ToString();
                    }
                    VeText(null, edgeName, ref coordinatePoint, 0, MsdTextJustification.msdTextJustificationCenterCenter, pinfo.level, 1, intColor, pinfo.font);
                }
                if ((i + 1) < coordinateCount)
                {
                    double x1 = lstCoordinates[coordinateCount - i - 1].X;
                    double x0 = lstCoordinates[coordinateCount - i - 2].X;
                    double y1 = lstCoordinates[coordinateCount - i - 1].Y;
                    double y0 = lstCoordinates[coordinateCount - i - 2].Y;

                    Point3d lengthTextPoint = new Point3d { X = xmax + width1Col + (xCord - width1Col) / 2, Y = ymin + i * heightPerRow + heightPerRow / 2 };
                    VeText(null, Math.Round(Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0)), 2).ToString(), ref lengthTextPoint, 0, MsdTextJustification.msdTextJustificationCenterCenter, pinfo.level, 1, intColor, pinfo.font);
                }
                CreateLineElement(xmax, ymin + i * heightPerRow, xmax + xCord, ymin + i * heightPerRow, pinfo.level, intColor, pinfo.linestyle, intWidth);
            }
            //line
            CreateLineElement(xmax, ymin + table_total_height, xmax + xCord, ymin + table_total_height, pinfo.level, intColor,null, intWidth);
            //title
            Point3d p1 = new Point3d();
            p1.X = xmax + width1Col / 2;
            p1.Y = ymin + table_total_height - heightTitle / 2;
            Point3d p2 = new Point3d();
            p2.X = xmax + width1Col + (xCord - width1Col) / 2;
            p2.Y = ymin + table_total_height - heightTitle / 2;

            VeText(null, "Cạnh ", ref p1, 0, MsdTextJustification.msdTextJustificationCenterCenter, pinfo.level, 1, intColor, pinfo.font);
            VeText(null, "Chiều dài (m)", ref p2, 0, MsdTextJustification.msdTextJustificationCenterCenter, pinfo.level, 1, intColor, pinfo.font);
        }


        /// <summary>
        /// Same table as CreateCoordinatesTable_bak, but a Polygon's coordinates are first
        /// reordered to start at the topmost vertex, exactly as createParcel does. The table's
        /// vertex numbers therefore match the markers createParcel draws: row 0 is the edge
        /// "(n-1)-1" between the last corner and the topmost one.
        /// </summary>
        internal void CreateCoordinatesTable(Parcelinfo pinfo, Envelope envelope)
        {
            this._app.ActiveDesignFile.DefaultModelReference.Range(false);
            var lstCoordinates = new List<Coordinate>();
            if (pinfo.geom.OgcGeometryType == OgcGeometryType.MultiPolygon)
            {
                for (int gN = 0; gN < pinfo.geom.NumGeometries; gN++)
                {
                    try
                    {
                        var lineNgen = pinfo.geom.GetGeometryN(gN);
                        foreach (var point in lineNgen.Coordinates)
                            lstCoordinates.Add(point);
                    }
                    catch (Exception ec)
                    {

                    }
                  
                }
            }
            if (pinfo.geom.OgcGeometryType == OgcGeometryType.Polygon)
            {
                // Same topmost-vertex rotation as in createParcel: the closed ring is rebuilt to
                // start and end at the first coordinate with the largest Y.
                double ymax = pinfo.geom.Coordinates.Max(item => item.Y);
                int index1 = 0;
                foreach (var item in pinfo.geom.Coordinates)
                {
                    index1++;
                    if (ymax == item.Y)
                    {

                        break;
                    }
                }
                for (int i = index1 - 1; i < pinfo.geom.Coordinates.Length; i++)
                {
                    lstCoordinates.Add(pinfo.geom.Coordinates[i]);
                }
                for (int i = 1; i < index1; i++)
                {
                    lstCoordinates.Add(pinfo.geom.Coordinates[i]);
                }
            }

            double xCord = 13; //khung
            double width1Col = 4.3;//2 colum
            double heightPerRow = 1.55; //hang
            double heightTitle = 3;//title
            // An empty list ends the method here, before any line is drawn.
            int coordinateCount = lstCoordinates.Count;
            if (coordinateCount == 0)
                return;
            double table_total_height = lstCoordinates.Count * heightPerRow + heightTitle;
            double xmax = envelope.MaxX + 10;
            // Centres the table on the envelope's height and places it 10 units right of MaxX, as
            // in CreateCoordinatesTable_bak.
            double ymin = envelope.MinY + (envelope.MaxY - envelope.MinY - table_total_height) / 2;

            int intWidth = 1;
            int intColor = 0;
            CreateLineElement(xmax, ymin, xmax, ymin + table_total_height, pinfo.level, intColor, pinfo.linestyle, intWidth);
            CreateLineElement(xmax + width1Col, ymin, xmax + width1Col, ymin + table_total_height, pinfo.level, intColor, pinfo.linestyle, intWidth);
            CreateLineElement(xmax + xCord, ymin, xmax + xCord, ymin + table_total_height, pinfo.level, intColor, pinfo.linestyle, intWidth);

            for (int i = 0; i < coordinateCount; i++)
            {
                Point3d coordinatePoint = new Point3d();
                coordinatePoint.X = xmax + width1Col / 2;
                coordinatePoint.Y = ymin + i * heightPerRow + heightPerRow / 2;
                if ((coordinateCount - (i + 1)) > 0)
                {
                    string edgeName = (coordinateCount - (i + 1)).ToString() + "-" + (coordinateCount - i).ToString();
                    if (i == 0)
                    {
                        edgeName = (coordinateCount - (i + 1)).ToString() + "-" + (i + 1).ToString();
                    }
                    VeText(null, edgeName, ref coordinatePoint, 0, MsdTextJustification.msdTextJustificationCenterCenter, pinfo.level, 1, intColor, pinfo.font);
                }
                if ((i + 1) < coordinateCount)
                {
                    // An index error while measuring a row is written to the console with the
                    // count and row index. The row's rule below is still drawn.
                    try
                    {
                        double x1 = lstCoordinates[coordinateCount - i - 1].X;
                        double x0 = lstCoordinates[coordinateCount - i - 2].X;
                        double y1 = lstCoordinates[coordinateCount - i - 1].Y;
                        double y0 = lstCoordinates[coordinateCount - i - 2].Y;

                        Point3d lengthTextPoint = new Point3d { X = xmax + width1Col + (xCord - width1Col) / 2, Y = ymin + i * heightPerRow + heightPerRow / 2 };
                        VeText(null, Math.Round(Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0)), 2).ToString(), ref lengthTextPoint, 0, MsdTextJustification.msdTextJustificationCenterCenter, pinfo.level, 1, intColor, pinfo.font);
                    }catch(Exception ex)
                    {
                        System.Console.WriteLine("count2:" + coordinateCount.ToString()+"_index:"+ i.ToString());
                    }    
                   
                }
                CreateLineElement(xmax, ymin + i * heightPerRow, xmax + xCord, ymin + i * heightPerRow, pinfo.level, intColor, pinfo.linestyle, intWidth);
            }
            //line
            CreateLineElement(xmax, ymin + table_total_height, xmax + xCord, ymin + table_total_height, pinfo.level, intColor, null, intWidth);
            //title
            Point3d p1 = new Point3d();
            p1.X = xmax + width1Col / 2;
            p1.Y = ymin + table_total_height - heightTitle / 2;
            Point3d p2 = new Point3d();
            p2.X = xmax + width1Col + (xCord - width1Col) / 2;
            p2.Y = ymin + table_total_height - heightTitle / 2;

            // Column headers centred in the 3-high title band above the rows.
            VeText(null, "Cạnh ", ref p1, 0, MsdTextJustification.msdTextJustificationCenterCenter, pinfo.level, 1, intColor, pinfo.font);
            VeText(null, "Chiều dài (m)", ref p2, 0, MsdTextJustification.msdTextJustificationCenterCenter, pinfo.level, 1, intColor, pinfo.font);
        }
    }
}
