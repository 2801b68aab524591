/*
 * Tests the GeoJSON-to-drawing conversion by reading the text listing that a saved design file
 * leaves at its path. Run writes the features into a temporary FeatureCollection and calls
 * Program.Main with input and output paths. NewDrawing instead opens an empty drawing so that
 * single ExportDGN methods or TreeUtils.buildTree can be called directly. Texts pulls the quoted
 * text values out of a listing so that tests can check labels, vertex numbers and table cells.
 */
using Bentley.Interop.MicroStationDGN;
using GeoJSON.Net.Feature;
using MelteNix.Common;
using NetTopologySuite.Geometries;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// TreeUtils caches levels, fonts and line styles in static dictionaries: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelteNix.Tests
{
    public class MelteNixTests
    {
        /// <summary>
        /// Default parcel properties (number, area, land type, line style); callers add more keys
        /// after a comma.
        /// </summary>
        const string Properties = "\"sothua\": \"12\", \"dientich\": 100, \"loaidat\": \"ONT\", \"linestyle\": \"0\"";

        /// <summary>Runs the program on the features given and returns the listing it saved.</summary>
        static string[] Run(params string[] features)
        {
            // Run asserts an exit code of 0 before reading anything, so a failed conversion stops
            // the test here rather than at a later assertion.
            string input = Path.GetTempFileName(), output = Path.GetTempFileName();
            File.WriteAllText(input, "{\"type\": \"FeatureCollection\", \"features\": [" + string.Join(",", features) + "]}");
            Assert.Equal(0, Program.Main(new[] { input, output }));
            return File.ReadAllLines(output);
        }

        /// <summary>
        /// The properties text is inserted raw between braces, so an empty string gives an empty
        /// properties object.
        /// </summary>
        static string Feature(string type, string coordinates, string properties = Properties)
            => "{\"type\": \"Feature\", \"geometry\": {\"type\": \"" + type + "\", \"coordinates\": " + coordinates + "}, \"properties\": {" + properties + "}}";

        [Fact]
        public void ProgramDrawsSubjectWithTableAndNeighbour()
        {
            // Parcel 12 is a 20 by 25 rectangle. Parcel 13 adjoins it along x=120, is given as
            // three line pieces, and has a null level.
            string[] listing = Run(
                Feature("LineString", "[[100,100],[120,100],[120,125],[100,125],[100,100]]"),
                Feature("MultiLineString", "[[[120,100],[140,100]],[[140,100],[140,125],[120,125]],[[120,125],[120,100]]]", "\"sothua\": \"13\", \"dientich\": 500, \"linestyle\": \"0\", \"level\": null"));

            Assert.Equal(8, listing.Count(l => l.StartsWith("Line level=\"Level 10\"")));
            // The ring runs from (120,125) to (100,125), but the top edge is expected with its
            // points in the opposite order.
            Assert.Contains("Line level=\"Level 10\" color=0 style=0 points=(100,125) (120,125) angle=0", listing);
            Assert.Contains("Line level=\"Level 10\" color=0 style=0 points=(120,125) (140,125) angle=0", listing);
            // The single-character texts are the vertex numbers of the four-cornered parcel.
            Assert.Equal(new[] { "1", "2", "3", "4" }, Texts(listing).Where(t => t.Length == 1).OrderBy(t => t));
            Assert.Equal(4, listing.Count(l => l.StartsWith("Ellipse")));
            // Each parcel has two 20 m edges and two 25 m edges.
            Assert.Equal(4, Texts(listing).Count(t => t == "20"));
            Assert.Equal(4, Texts(listing).Count(t => t == "25"));
            Assert.Contains("Cạnh ", Texts(listing));
            Assert.Contains("Chiều dài (m)", Texts(listing));
            Assert.Contains("1-2", Texts(listing));
            // The closing edge is named from the last vertex back to the first.
            Assert.Contains("4-1", Texts(listing));
            Assert.Contains("12", Texts(listing));
            Assert.Contains("13", Texts(listing));
        }

        /// <summary>
        /// Lines with no text are dropped, and a value is cut at its first quote.
        /// </summary>
        static string[] Texts(string[] listing)
            => listing.Where(l => l.Contains(" text=\"")).Select(l => l.Split(" text=\"")[1].Split('"')[0]).ToArray();

        /// <summary>
        /// Each row gives a closed ring, the expected ending of the label cell line, and the first
        /// text after the cell. In the last row, the edge from (100,95) to (104,96) rises 1 over 4,
        /// and atan(1/4) is about 14.04 degrees.
        /// </summary>
        [Theory]
        [InlineData("[[100,100],[120,100],[120,120],[100,120],[100,100]]", "angle=0", "12")]
        [InlineData("[[100,100],[121,121],[119,123],[98,102],[100,100]]", "angle=45", "12")]
        [InlineData("[[100,100],[121,121],[120,122],[99,101],[100,100]]", "angle=45", "12/100/ONT")]
        [InlineData("[[102,106],[100,95],[104,96],[110,102],[102,106]]", "angle=14.04", "12")]
        public void ParcelLabelStaysInsideTheParcel(string ring, string angle, string firstText)
        {
            string[] listing = Run(Feature("LineString", ring));
            // The label's text is expected on the line right after the Cell line.
            int cell = System.Array.FindIndex(listing, l => l.StartsWith("Cell"));

            Assert.EndsWith(angle, listing[cell]);
            Assert.Contains("text=\"" + firstText + "\"", listing[cell + 1]);
        }

        [Fact]
        public void NewLevelAndEveryRingOfMultiPolygonAreDrawn()
        {
            // Two separate triangles give three edges and three ellipses each, so six of each are
            // expected. The lines stay on Level 10, and the label cell goes on the level named in
            // the properties.
            string[] listing = Run(Feature("MultiLineString", "[[[100,100],[110,100],[110,110],[100,100]],[[200,200],[210,200],[210,210],[200,200]]]",
                Properties + ", \"level\": \"Ranh gioi moi\""));

            Assert.Equal(6, listing.Count(l => l.StartsWith("Line level=\"Level 10\"")));
            Assert.Equal(6, listing.Count(l => l.StartsWith("Ellipse")));
            Assert.Contains(listing, l => l.StartsWith("Line level=\"Level 10\"") && l.Contains("(100,100)"));
            Assert.Contains(listing, l => l.StartsWith("Line level=\"Level 10\"") && l.Contains("(200,200)"));
            Assert.Contains(listing, l => l.StartsWith("Cell level=\"Ranh gioi moi\""));
        }

        /// <summary>
        /// The caller must Save the design file before reading the listing at the returned path.
        /// </summary>
        static (DesignFile, ExportDGN, string) NewDrawing()
        {
            Application app = new Application();
            string output = Path.GetTempFileName();
            DesignFile designFile = app.CreateDesignFile("seed2d", output, true);
            return (designFile, new ExportDGN(app, designFile), output);
        }

        [Fact]
        public void BuildTreeTakesTheLevelsOfEachDesignFile()
        {
            List<Feature> features = new List<Feature> { JsonConvert.DeserializeObject<Feature>(Feature("Point", "[150,150]", Properties + ", \"level\": \"Thua chinh\"")) };
            // Each pass uses a new design file, so the level returned must come from that file and
            // not from the previous pass.
            for (int run = 0; run < 2; run++)
            {
                var (designFile, _, _) = NewDrawing();
                TreeUtils.buildTree(designFile, features, out List<Parcelinfo> parcels, out _);

                Assert.Same(designFile.Levels.Find("Thua chinh"), parcels[0].level);
            }
        }

        [Fact]
        public void PointElementIsALabelCellAtThePoint()
        {
            var (designFile, export, output) = NewDrawing();
            // The parcel number is given as a JSON number here, and the color is read from
            // properties.
            export.CreatePointElement(JsonConvert.DeserializeObject<Feature>(Feature("Point", "[50,60]", "\"sothua\": 7, \"dientich\": 35.5, \"loaidat\": \"LUC\", \"color\": 2")),
                designFile.Levels.Find("Level 5"), null);
            designFile.Save();
            string[] listing = File.ReadAllLines(output);

            Assert.StartsWith("Cell level=\"Level 5\" color=2 style= points=(50,60)", listing[0]);
            Assert.Equal(new[] { "7", "35.5", "LUC" }, Texts(listing));
        }

        [Fact]
        public void EllipseElementHasTheFeatureRadii()
        {
            var (designFile, export, output) = NewDrawing();
            // The secondary radius is given as a string, and a null level is listed as an empty
            // name.
            export.CreateEllipseElement(JsonConvert.DeserializeObject<Feature>(Feature("Point", "[50,60]", "\"pradius\": 2, \"sradius\": \"1.5\"")), null, null);
            designFile.Save();

            Assert.Equal("Ellipse level=\"\" color=0 style= points=(50,60) angle=0 radii=2/1.5", File.ReadAllLines(output).Single());
        }

        [Fact]
        public void CoordinatesTableOfALineFeature()
        {
            var (designFile, export, output) = NewDrawing();
            // Edge 1-2 spans (3,4) and measures 5, edge 2-3 measures 6, and edge 3-1 spans (3,10),
            // giving √109 ≈ 10.44. The rows are listed last edge first, followed by the header
            // texts.
            export.CreateCoordinatesTable(JsonConvert.DeserializeObject<Feature>(Feature("LineString", "[[10,10],[13,14],[13,20],[10,10]]", "")),
                designFile.Levels.Find("Level 3"), null, new Envelope(10, 13, 10, 20));
            designFile.Save();
            string[] texts = Texts(File.ReadAllLines(output));

            Assert.Equal(new[] { "3-1", "10.44", "2-3", "6", "1-2", "5", "Cạnh ", "Chiều dài (m)" }, texts);
        }
    }
}
