namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// A soil that fills one surface of the geometry.
    /// </summary>
    public class SoilLayer2D
    {
        public Soil Soil { get; set; }
        public GeometrySurface GeometrySurface { get; set; }
        public bool IsAquifer { get; set; }
        public WaterpressureInterpolationModel WaterpressureInterpolationModel { get; set; }
    }
}
