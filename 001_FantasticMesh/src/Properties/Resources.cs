namespace FantasticMesh.Properties
{
    /// <summary>
    /// The assembly's pictures. The cursor picture of the "Select Extra Cells" button is a blank
    /// placeholder.
    /// </summary>
    internal static class Resources
    {
        internal static System.Drawing.Bitmap cursor => new System.Drawing.Bitmap(16, 16);
    }
}
