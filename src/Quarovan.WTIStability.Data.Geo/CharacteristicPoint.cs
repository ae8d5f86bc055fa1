namespace Quarovan.WTIStability.Data.Geo
{
    /// <summary>
    /// A point of a surface line that marks a part of the dike.
    /// </summary>
    public class CharacteristicPoint
    {
        public GeometryPoint GeometryPoint { get; set; }
        public CharacteristicPointType CharacteristicPointType { get; set; }
    }
}
