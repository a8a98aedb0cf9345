/*
 * Builds the fvSolution dictionary as a folder tree. A solvers folder holds nested p and U folders
 * with solver settings, and a PISO folder holds the corrector and reference settings. The
 * fvSolutionText constant lists the same entries as finished text.
 */
using System;

namespace FantasticFoam.System
{
    public class Solution
    {
        #region fvSolutionText
        /// <summary>
        /// Holds the same solver and PISO settings that the constructor adds to the tree, in the
        /// same order.
        /// </summary>
        public const string fvSolutionText =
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
    object      fvSolution;
}
// * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * //

solvers
{
    p
    {
        solver          PCG;
        preconditioner  DIC;
        tolerance       1e-06;
        relTol          0;
    }

    U
    {
        solver          smoothSolver;
        smoother        symGaussSeidel;
        tolerance       1e-05;
        relTol          0;
    }
}

PISO
{
    nCorrectors     2;
    nNonOrthogonalCorrectors 0;
    pRefCell        0;
    pRefValue       0;
}


// ************************************************************************* //
";
        #endregion
        /// <summary>
        /// The field initializer runs before the constructor body, so the root exists when the
        /// constructor adds folders. FileClass and Location match the constant's header.
        /// </summary>
        FoamDictionaryFolder _Root = new FoamDictionaryFolder("fvSolution") { FileClass = "dictionary", Location = "system" };
        public FoamDictionaryFolder Root
        {
            get
            {
                return _Root;
            }
        }
        public Solution()
        {
            var slv = _Root.AddFolder("solvers");
            // p and U are folders nested inside solvers, two levels below the root, which matches
            // the nested blocks in the constant text.
            var p = slv.AddFolder("p");
            var U = slv.AddFolder("U");

            var pso = _Root.AddFolder("PISO");

            // Each item is a keyword with one value word, e.g. solver PCG.
            p.AddItem("solver", "PCG");
            p.AddItem("preconditioner", "DIC");
            // Numbers are passed as strings, so "1e-06" keeps exactly the spelling given here
            // rather than being reformatted.
            p.AddItem("tolerance", "1e-06");
            p.AddItem("relTol", "0");

            U.AddItem("solver", "smoothSolver");
            U.AddItem("smoother", "symGaussSeidel");
            U.AddItem("tolerance", "1e-05");
            U.AddItem("relTol", "0");


            // PISO entries sit directly under their own top-level folder, with no further nesting.
            pso.AddItem("nCorrectors", "2");
            pso.AddItem("nNonOrthogonalCorrectors", "0");
            pso.AddItem("pRefCell", "0");
            pso.AddItem("pRefValue", "0");
        }

    }
}
