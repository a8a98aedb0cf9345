/*
 * Three curve parametrization choices, and a parametric curve evaluated at u with its tangent,
 * normal, length, closure and enclosed curves.
 */
using Geometry;
using OpenTK;
using System;

namespace FantasticMesh.Modeling
{
    public enum CatmulType
    {
        Uniform,
        Centripetal,
        Chordal
    }

    public interface ICurve
    {
        Func<double, GeneralVector> GetCurveEquation();
        bool IsStrip { get; }
        double Length { get; }
        bool IsClosed { get; }
        ICurve[] GetEnclosedCurves();

        GeneralVector ExecuteGeneralCurveEquation(double u);
        GeneralVector Tangent(double u);
        GeneralVector Normal(double u);
    }
}
