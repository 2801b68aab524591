// Stand-in for MicroStation's COM API (Bentley.Interop.MicroStationDGN). MicroStation is a CAD system and is not rebuilt:
// this plain stand-in holds the elements MelteNix creates in memory, with only the members MelteNix calls, and
// DesignFile.Save() writes the model to the file name given at creation as a text listing, one element a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Bentley.Interop.MicroStationDGN
{
    public enum MsdRotationAxis { msdRotationAxisZ }
    public enum MsdDrawingMode { msdDrawingModeNormal }
    public enum MsdFillMode { msdFillModeNotFilled, msdFillModeFilled, msdFillModeOutlined }
    public enum MsdFontType { msdFontTypeWindowsTrueType }
    // In this order: Boundary reads the horizontal part as value / 3 and the vertical part as value % 3.
    public enum MsdTextJustification
    {
        msdTextJustificationLeftTop, msdTextJustificationLeftCenter, msdTextJustificationLeftBottom,
        msdTextJustificationCenterTop, msdTextJustificationCenterCenter, msdTextJustificationCenterBottom,
        msdTextJustificationRightTop, msdTextJustificationRightCenter, msdTextJustificationRightBottom
    }

    public struct Point3d { public double X, Y, Z; }
    public struct Range3d { public Point3d Low, High; }
    /// <summary>A rotation about Z (radians), the only axis MelteNix turns about.</summary>
    public struct Matrix3d { public double Angle; }

    public class Level { public string Name { get; internal set; } }
    public class Font { public string Name { get; internal set; } }
    public class LineStyle { public string Name { get; internal set; } public int Number { get; internal set; } }

    public class TextStyle
    {
        public Font Font { get; set; }
        public double Width { get; set; } = 1;
        public double Height { get; set; } = 1;
        public MsdTextJustification Justification { get; set; } = MsdTextJustification.msdTextJustificationLeftBottom;
    }

    public class Settings { public TextStyle TextStyle { get; } = new TextStyle(); }

    public class Application
    {
        public DesignFile ActiveDesignFile { get; private set; }
        public ModelReference ActiveModelReference => ActiveDesignFile.DefaultModelReference;
        public Settings ActiveSettings { get; } = new Settings();

        /// <summary>Any seed name is taken; the new file starts with Level 1 to Level 63.</summary>
        public DesignFile CreateDesignFile(string seedFile, string fileName, bool open)
        {
            DesignFile file = new DesignFile(fileName);
            if (open) ActiveDesignFile = file;
            return file;
        }

        /// <summary>
        /// The axis is ignored and only the angle is kept, whereas MicroStation builds a full
        /// rotation matrix about whichever axis is given.
        /// </summary>
        public Matrix3d Matrix3dFromAxisAndRotationAngle(MsdRotationAxis axis, double radians) => new Matrix3d { Angle = radians };

        /// <summary>
        /// The template element is ignored here, so no symbology is copied from it as MicroStation
        /// does.
        /// </summary>
        public LineElement CreateLineElement2(Element template, Point3d startPoint, Point3d endPoint) => new LineElement { Points = { startPoint, endPoint } };

        public EllipseElement CreateEllipseElement2(Element template, Point3d origin, double primaryRadius, double secondaryRadius, Matrix3d rotation, MsdFillMode fillMode)
            => new EllipseElement { Points = { origin }, PrimaryRadius = primaryRadius, SecondaryRadius = secondaryRadius, Angle = rotation.Angle };

        public TextElement CreateTextElement1(Element template, string text, ref Point3d origin, ref Matrix3d rotation)
        {
            TextStyle active = ActiveSettings.TextStyle;
            TextStyle style = new TextStyle { Font = active.Font, Width = active.Width, Height = active.Height, Justification = active.Justification };
            return new TextElement { Text = text, Points = { origin }, Angle = rotation.Angle, TextStyle = style };
        }

        /// <summary>
        /// The fill mode is dropped, so a shape is never filled here, unlike MicroStation.
        /// </summary>
        public ShapeElement CreateShapeElement1(Element template, ref Point3d[] vertices, MsdFillMode fillMode) => new ShapeElement { Points = vertices.ToList() };

        /// <summary>
        /// The cell name and isPointCell are not kept here, unlike MicroStation, where the cell
        /// carries its name.
        /// </summary>
        public CellElement CreateCellElement1(string name, ref Element[] elements, ref Point3d origin, bool isPointCell)
            => new CellElement { Points = { origin }, Children = elements.ToList() };
    }

    public class DesignFile
    {
        readonly string fileName;

        internal DesignFile(string fileName)
        {
            this.fileName = fileName;
            for (int i = 1; i <= 63; i++)
                Levels.Add("Level " + i);
        }

        public Levels Levels { get; } = new Levels();
        public Fonts Fonts { get; } = new Fonts();
        public LineStyles LineStyles { get; } = new LineStyles();
        public ModelReference DefaultModelReference { get; } = new ModelReference();

        public Level AddNewLevel(string levelName) => Levels.Add(levelName);

        /// <summary>
        /// Empty here; in MicroStation this writes level changes into the design file.
        /// </summary>
        public void RewriteLevels() { }

        public void Save() => File.WriteAllLines(fileName, DefaultModelReference.Elements.Select(e => e.ToString()));
    }

    public class Levels
    {
        readonly List<Level> levels = new List<Level>();

        internal Level Add(string name)
        {
            Level level = new Level { Name = name };
            levels.Add(level);
            return level;
        }

        public Level Find(string name) => levels.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public class Fonts
    {
        public Font Find(MsdFontType type, string name) => new Font { Name = name };
    }

    /// <summary>The standard line styles "0" to "7".</summary>
    public class LineStyles
    {
        /// <summary>
        /// Any other name, including a custom style defined in the file, gives null here, whereas
        /// MicroStation also finds such styles.
        /// </summary>
        public LineStyle Find(string name, DesignFile file = null)
            => int.TryParse(name, out int number) && number >= 0 && number <= 7 && name == number.ToString() ? new LineStyle { Name = name, Number = number } : null;
    }

    public class ModelReference
    {
        internal List<Element> Elements { get; } = new List<Element>();

        public void AddElement(Element element) => Elements.Add(element);

        public Range3d Range(bool includeInvisible)
        {
            List<Point3d> points = Elements.SelectMany(e => e.Points).ToList();
            if (points.Count == 0)
                return new Range3d();
            return new Range3d
            {
                Low = new Point3d { X = points.Min(p => p.X), Y = points.Min(p => p.Y) },
                High = new Point3d { X = points.Max(p => p.X), Y = points.Max(p => p.Y) }
            };
        }
    }

    public class Element
    {
        internal List<Point3d> Points = new List<Point3d>();
        internal double Angle;

        public int Color { get; set; }
        public Level Level { get; set; }
        public int LineWeight { get; set; }
        public LineStyle LineStyle { get; set; }

        /// <summary>Nothing to draw on.</summary>
        public void Redraw(MsdDrawingMode drawMode) { }

        public virtual void RotateAboutZ(Point3d pivot, double radians)
        {
            double cos = Math.Cos(radians), sin = Math.Sin(radians);
            Points = Points.Select(p => new Point3d
            {
                X = pivot.X + (p.X - pivot.X) * cos - (p.Y - pivot.Y) * sin,
                Y = pivot.Y + (p.X - pivot.X) * sin + (p.Y - pivot.Y) * cos,
                Z = p.Z
            }).ToList();
            Angle += radians;
        }

        /// <summary>One listing line: kind, level, colour, line style, points, angle in degrees, then what the kind adds.</summary>
        public override string ToString()
        {
            string points = string.Join(" ", Points.Select(p => string.Format(CultureInfo.InvariantCulture, "({0:0.###},{1:0.###})", p.X, p.Y)));
            return string.Format(CultureInfo.InvariantCulture, "{0} level=\"{1}\" color={2} style={3} points={4} angle={5:0.##}{6}",
                GetType().Name.Replace("Element", ""), Level?.Name, Color, LineStyle?.Name, points, Angle * 180 / Math.PI, Details());
        }

        protected virtual string Details() => "";
    }

    public class LineElement : Element { }

    public class EllipseElement : Element
    {
        internal double PrimaryRadius, SecondaryRadius;

        protected override string Details() => string.Format(CultureInfo.InvariantCulture, " radii={0}/{1}", PrimaryRadius, SecondaryRadius);
    }

    public class ShapeElement : Element
    {
        public int VerticesCount => Points.Count;

        /// <summary>Counted from 1.</summary>
        public Point3d get_Vertex(int index) => Points[index - 1];
    }

    public class TextElement : Element
    {
        internal string Text;

        public TextStyle TextStyle { get; internal set; }

        /// <summary>The unturned box of the text: each character TextStyle.Width wide, placed by its justification.</summary>
        public Range3d Boundary
        {
            get
            {
                // MicroStation measures the font's glyphs instead, so a text's width here can
                // differ from the real one.
                double length = Text.Length * TextStyle.Width;
                int justify = (int)TextStyle.Justification;
                Point3d low = new Point3d { X = Points[0].X - justify / 3 * length / 2, Y = Points[0].Y - (2 - justify % 3) * TextStyle.Height / 2 };
                return new Range3d { Low = low, High = new Point3d { X = low.X + length, Y = low.Y + TextStyle.Height } };
            }
        }

        protected override string Details() => string.Format(CultureInfo.InvariantCulture, " text=\"{0}\" height={1}", Text, TextStyle.Height);
    }

    public class CellElement : Element
    {
        internal List<Element> Children;

        public override void RotateAboutZ(Point3d pivot, double radians)
        {
            base.RotateAboutZ(pivot, radians);
            Children.ForEach(child => child.RotateAboutZ(pivot, radians));
        }

        protected override string Details() => string.Concat(Children.Select(child => "\n  " + child));
    }
}
