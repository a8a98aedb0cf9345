namespace FantasticMesh.Modeling
{
    /// <summary>
    /// A point paired with its distance, so that a query can order the points by length.
    /// </summary>
    public class PointDistance<T1, T2>
    {
        public T1 point;
        public T2 length;

        public PointDistance(T1 point, T2 length)
        {
            this.point = point;
            this.length = length;
        }
    }
}
