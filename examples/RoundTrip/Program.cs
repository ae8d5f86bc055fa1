/*
 * Builds a small stability model in code, writes it to XML, reads that XML back and prints what
 * came back. The model has one clay soil filling one four-sided surface, one characteristic point,
 * a manual location and a phreatic line. The program returns 1 when WTISerializer.CanSerialize
 * rejects the model and 0 after the round trip. The printed values come from the model that was
 * read back, not from the one that was built.
 */
using System;
using System.Linq;
using Quarovan.WaternetCreator;
using Quarovan.WTIStability.Data.Geo;

namespace Quarovan.WTIStability.IO.Examples
{
    /// <summary>
    /// Builds a small stability model, writes it as XML, reads it back and prints what came back.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            var model = new StabilityModel { ModelOption = ModelOptions.UpliftVan };
            var clay = new Soil { Name = "Clay", AbovePhreaticLevel = 17, BelowPhreaticLevel = 18, Cohesion = 5, FrictionAngle = 25, ShearStrengthModel = ShearStrengthModel.CPhi };
            model.SoilModel.Soils.Add(clay);

            // One surface: the quadrilateral between four points.
            var geometry = model.SoilProfile.Geometry;
            // The points go round the quadrilateral in order: bottom left, bottom right, top
            // right, then top left at (0, 2).
            geometry.Points.AddRange(new[] { new Point2D { X = 0, Z = -5 }, new Point2D { X = 20, Z = -5 }, new Point2D { X = 20, Z = 0 }, new Point2D { X = 0, Z = 2 } });
            var loop = new GeometryLoop();
            for (int i = 0; i < geometry.Points.Count; i++)
            {
                // The modulo closes the loop: with 4 points, i = 3 gives EndPoint Points[0], the
                // curve from (0, 2) down to (0, -5). Each curve uses the same Point2D objects that
                // are in geometry.Points.
                var curve = new GeometryCurve { HeadPoint = geometry.Points[i], EndPoint = geometry.Points[(i + 1) % geometry.Points.Count] };
                geometry.Curves.Add(curve);
                loop.CurveList.Add(curve);
            }
            var surface = new GeometrySurface { OuterLoop = loop };
            geometry.Surfaces.Add(surface);
            // Right and Bottom match the extents of the points; Left stays at its default 0, which
            // is the leftmost X.
            geometry.Right = 20;
            geometry.Bottom = -5;
            model.SoilProfile.Surfaces.Add(new SoilLayer2D { Soil = clay, GeometrySurface = surface });

            model.SurfaceLine2.CharacteristicPoints.Add(new CharacteristicPoint { CharacteristicPointType = CharacteristicPointType.DikeTopAtPolder, GeometryPoint = new GeometryPoint(0, 2) });
            // StabilityModel does not create Location, so it stays null unless it is set here.
            model.Location = new StabilityLocation { WaternetCreationMode = WaternetCreationMode.Manual, WaterLevelRiver = 1.5 };
            var waternet = model.GeotechnicsData.CurrentWaternet;
            waternet.UnitWeight = 9.81;
            waternet.PhreaticLine = new PhreaticLine { Name = "Phreatic line" };
            // The phreatic line starts at 1.5, the river level set above, and falls to -0.5 at x =
            // 20.
            waternet.PhreaticLine.Points.AddRange(new[] { new GeometryPoint(0, 1.5), new GeometryPoint(20, -0.5) });

            if (!WTISerializer.CanSerialize(model))
            {
                Console.WriteLine("This model can't be written.");
                return 1;
            }
            var xml = WTISerializer.Serialize(model);
            Console.WriteLine(xml);

            var read = WTIDeserializer.Deserialize(xml);
            Console.WriteLine();
            Console.WriteLine("Soils: " + string.Join(", ", read.Soils.Select(s => s.Name)));
            Console.WriteLine("Soil layers: " + read.SoilProfile.Surfaces.Count);
            var phreaticLine = read.GeotechnicsData.CurrentWaternet.PhreaticLine;
            // Each point prints as "(x, z)" with spaces between points; a read model with a null
            // phreatic line would throw here.
            Console.WriteLine("Phreatic line: " + phreaticLine.Name + ", " + string.Join(" ", phreaticLine.Points.Select(p => "(" + p.X + ", " + p.Z + ")")));
            return 0;
        }
    }
}
