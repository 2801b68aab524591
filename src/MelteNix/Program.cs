/*
 * Command-line entry point: reads a GeoJSON feature collection, turns it into parcels plus their
 * overall envelope, draws them into a new design file and saves it, returning 0, or 1 when fewer
 * than two arguments are given.
 */
using Bentley.Interop.MicroStationDGN;
using GeoJSON.Net.Feature;
using MelteNix.Common;
using NetTopologySuite.Geometries;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace MelteNix
{
    public static class Program
    {
        /// <summary>
        /// Vẽ tệp GeoJSON thửa đất ra bản vẽ DGN: thửa đầu tiên là thửa chính
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: MelteNix <input.geojson> <output.dgn>");
                return 1;
            }
            // Only the first two arguments are used; any further ones are ignored.
            FeatureCollection collection = JsonConvert.DeserializeObject<FeatureCollection>(File.ReadAllText(args[0]));
            Application app = new Application();
            DesignFile designFile = app.CreateDesignFile("seed2d", args[1], true);

            List<Parcelinfo> parcels;
            Envelope envelope;
            TreeUtils.buildTree(designFile, collection.Features, out parcels, out envelope);

            ExportDGN export = new ExportDGN(app, designFile);
            // The first parcel is drawn as the main one and alone gets the coordinates table; an
            // empty parcel list throws here.
            export.createParcel(parcels[0], true);
            export.CreateCoordinatesTable(parcels[0], envelope);
            for (int i = 1; i < parcels.Count; i++)
                export.createParcel(parcels[i], false);

            designFile.Save();
            return 0;
        }
    }
}
