/*
 * Names the six faces of a hexahedral cell, plus NoOrientation.
 */
namespace FantasticMesh.Modeling.Meshing.Elements
{
    public enum FaceOrientation
    {
        TopFace,
        BottomFace,
        NorthFace,
        SouthFace,
        EastFace,
        WestFace,
        NoOrientation
    }
}
