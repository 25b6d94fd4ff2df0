namespace DalneNex.Connect.Common.Models
{
    /// <summary>
    /// A point in the model, each coordinate in millimetres.
    /// </summary>
    public class Position
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
