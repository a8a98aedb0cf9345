/*
 * Builds the fvSchemes dictionary as a folder tree. The root carries the header's class and
 * location, and the constructor adds seven sub-folders, each filled with keyword entries whose
 * extra arguments form the value words. The fvSchemesText constant lists the same sections and
 * entries as finished text.
 */
using System;

namespace FantasticFoam.System
{
    public class Schemes
    {
        #region fvSchemesText
        /// <summary>
        /// Holds the same ddt, grad, div, laplacian, interpolation, snGrad and fluxRequired entries
        /// that the constructor adds to the tree.
        /// </summary>
        public const string fvSchemesText =
        @"
/*--------------------------------*- C++ -*----------------------------------*\
| =========                 |                                                 |
| \\      /  F ield         | OpenFOAM: The Open Source CFD Toolbox           |
|  \\    /   O peration     | Version:  2.3.0                                 |
|   \\  /    A nd           | Web:      www.OpenFOAM.org                      |
|    \\/     M anipulation  |                                                 |
\*---------------------------------------------------------------------------*/
FoamFile
{
    version     2.0;
    format      ascii;
    class       dictionary;
    location    ""system"";
    object      fvSchemes;
}
// * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * //

ddtSchemes
{
    default         Euler;
}

gradSchemes
{
    default         Gauss linear;
    grad(p)         Gauss linear;
}

divSchemes
{
    default         none;
    div(phi,U)      Gauss linear;
}

laplacianSchemes
{
    default         Gauss linear orthogonal;
}

interpolationSchemes
{
    default         linear;
}

snGradSchemes
{
    default         orthogonal;
}

fluxRequired
{
    default         no;
    p               ;
}


// ************************************************************************* //
";
        #endregion
        /// <summary>
        /// Created by a field initializer, which runs before the constructor body, so the
        /// constructor can add folders to it. FileClass and Location match the class and location
        /// in the constant's header.
        /// </summary>
        FoamDictionaryFolder _Root = new FoamDictionaryFolder("fvSchemes") { FileClass = "dictionary", Location = "system" };

        public FoamDictionaryFolder Root
        {
            get
            {
                return _Root;
            }
        }
        public Schemes()
        {
            // Sections are added in the order they appear in fvSchemesText. The returned folder
            // references are kept so entries can be added beneath each one.
            var ddt = _Root.AddFolder("ddtSchemes");
            var grd = _Root.AddFolder("gradSchemes");
            var div = _Root.AddFolder("divSchemes");
            var lap = _Root.AddFolder("laplacianSchemes");
            var int3 = _Root.AddFolder("interpolationSchemes");
            var sngrd = _Root.AddFolder("snGradSchemes");
            var flux = _Root.AddFolder("fluxRequired");

            ddt.AddItem("default", "Euler");
            // Each value word is a separate argument, so "Gauss", "linear" corresponds to the text
            // form "Gauss linear".
            grd.AddItem("default", "Gauss", "linear");
            grd.AddItem("grad(p)", "Gauss", "linear");
            div.AddItem("default", "none");
            div.AddItem("div(phi,U)", "Gauss", "linear");
            // Three value words here give "Gauss linear orthogonal" in the text form.
            lap.AddItem("default", "Gauss", "linear", "orthogonal");
            int3.AddItem("default", "linear");
            sngrd.AddItem("default", "orthogonal");
            flux.AddItem("default", "no");
            // An item with a keyword and no value words, matching the bare p entry under
            // fluxRequired.
            flux.AddItem("p");

        }

    }
}
