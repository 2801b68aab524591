/*
 * Builds the elements of a parcel label in one of two layouts, a stacked fraction or a single
 * slash-joined line, and returns them with a rectangular boundary shape and its geometry. Each
 * value goes through createLabelText, which drops a null value, so a missing number, area or land
 * type just leaves that part out. Boundaries are sized from the measured widths of the created
 * texts, and width serves as both character width and text height.
 */
using Bentley.Interop.MicroStationDGN;
using System;
using System.Collections.Generic;
using System.Linq;
using IGeometry = NetTopologySuite.Geometries.Geometry;

namespace MelteNix.Common
{
    public class EdgeInfo
    {
        public double length { get; set; }
        public double optimalAngle { get; set; }
    }

    public partial class ExportDGN
    {
        /// <summary>
        /// Nhãn thửa dạng phân số: số thửa trên gạch ngang, diện tích dưới, loại đất bên cạnh
        /// </summary>
        private List<Element> CreateNormalLabelElements(Point3d origin, object number, object area, object landType, Font font, double width, out IGeometry bou, out ShapeElement originShape)
        {
            List<Element> elements = new List<Element>();
            // With width 2, gap is 0.5: the number sits on a baseline 0.5 above the origin and the
            // area hangs 0.5 below it.
            double gap = width / 4;
            TextElement numberText = createLabelText(elements, number, origin.X, origin.Y + gap, MsdTextJustification.msdTextJustificationCenterBottom, font, width);
            TextElement areaText = createLabelText(elements, area, origin.X, origin.Y - gap, MsdTextJustification.msdTextJustificationCenterTop, font, width);
            double halfLine = gap;
            // The dividing line reaches half the wider text plus gap on each side, and never less
            // than gap; a number 6 units wide with gap 0.5 gives halfLine 3.5.
            if (numberText != null) halfLine = Math.Max(halfLine, getTextWidth(numberText) / 2 + gap);
            if (areaText != null) halfLine = Math.Max(halfLine, getTextWidth(areaText) / 2 + gap);
            elements.Add(_app.CreateLineElement2(null, new Point3d { X = origin.X - halfLine, Y = origin.Y }, new Point3d { X = origin.X + halfLine, Y = origin.Y }));

            double maxx = origin.X + halfLine;
            // The land type starts gap to the right of the line's end, so maxx grows by gap plus
            // its width only when it exists.
            TextElement typeText = createLabelText(elements, landType, maxx + gap, origin.Y, MsdTextJustification.msdTextJustificationLeftCenter, font, width);
            if (typeText != null) maxx = maxx + gap + getTextWidth(typeText);

            // Vertically the box reaches gap plus one text height above and below the origin,
            // which covers both stacked texts.
            originShape = createCellBoundary(origin.X - halfLine, origin.Y - gap - width, maxx, origin.Y + gap + width);
            bou = getGeometryFromShape(originShape);
            return elements;
        }

        /// <summary>
        /// Nhãn thửa một dòng "số thửa/diện tích/loại đất", thấp hơn, cho thửa hẹp
        /// </summary>
        private List<Element> CreateSlashLabelElements(Point3d origin, object number, object area, object landType, Font font, double width, out IGeometry bou, out ShapeElement originShape)
        {
            List<Element> elements = new List<Element>();
            string text = string.Join("/", new[] { number, area, landType }.Where(item => item != null));
            // Null values are dropped before joining, so 12, null, "ONT" gives "12/ONT"; if all
            // are null no text is made and halfText stays 0.
            TextElement slashText = createLabelText(elements, text == string.Empty ? null : text, origin.X, origin.Y, MsdTextJustification.msdTextJustificationCenterCenter, font, width);
            double halfText = slashText != null ? getTextWidth(slashText) / 2 : 0;

            originShape = createCellBoundary(origin.X - halfText, origin.Y - width / 2, origin.X + halfText, origin.Y + width / 2);
            bou = getGeometryFromShape(originShape);
            return elements;
        }

        private TextElement createLabelText(List<Element> elements, object value, double x, double y, MsdTextJustification justify, Font font, double width)
        {
            // A null value adds nothing to elements and returns null, which callers check before
            // measuring.
            if (value == null)
                return null;
            Point3d origin = new Point3d { X = x, Y = y };
            TextElement text = _app.CreateTextElement1(null, value.ToString(), ref origin, ref defaultRotation);
            if (font != null)
                text.TextStyle.Font = font;
            text.TextStyle.Width = width;
            text.TextStyle.Height = width;
            text.TextStyle.Justification = justify;
            elements.Add(text);
            return text;
        }
    }
}
