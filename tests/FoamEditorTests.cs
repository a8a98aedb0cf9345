using System;
using System.Collections.Generic;
using System.Linq;
using FantasticFoam;
using FantasticFoam.FieldKinds;
using FantasticFoam.FlowFields;
using FantasticMesh.Modeling;
using FantasticMesh.Modeling.Meshing;
using FantasticMesh.Modeling.Meshing.Elements;
using Geometry;
using Xunit;

namespace FantasticMesh.Tests
{
    /// <summary>
    /// What the OpenFOAM case editors (002's OpenFoam folder) do to the case, through the model
    /// they bind to.
    /// </summary>
    [Collection("Boundary patches")]
    public class FoamEditorTests
    {
        /// <summary>
        /// One hexahedron extruded from a unit square: its bottom face is the Inlet patch, the
        /// other five the Wall patch.
        /// </summary>
        static FoamMesh OneCellCase()
        {
            var profile = new SpaceLineStrips(GeneralVector.Cartesian(0, 0, 0), GeneralVector.Cartesian(1, 0, 0),
                GeneralVector.Cartesian(1, 1, 0), GeneralVector.Cartesian(0, 1, 0));
            profile.MakePolygon();
            profile.MakeGrid(1, 1);
            var sm = new SolidModel(profile);
            sm.AddExtrudeOperation(1, 1);
            sm.ConfirmLastOperations();
            HexahedralGrid g = sm.GetCompleteGrid();
            foreach (var f in g.VisibleFaces)
            {
                BoundaryPatch.AddCell(f.Points.All(q => q.Center.Z == 0) ? (BoundaryPatch)InletPatch.Default : WallPatch.Default, f);
            }
            return new FoamMesh(Host.Counted(g));
        }

        /// <summary>
        /// The lines of the Inlet entry inside boundaryField, trimmed, without its braces.
        /// </summary>
        static string[] InletEntry(string fieldText)
        {
            var lines = fieldText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).ToList();
            int i = lines.IndexOf("    Inlet");
            return i < 0 ? new string[0] : lines.Skip(i + 2).TakeWhile(l => l != "    }").Select(l => l.Trim()).ToArray();
        }

        static FoamMesh CaseEditingP(out FieldProperty p, out FieldProperty u, out BoundaryField inlet)
        {
            FoamMesh fm = OneCellCase();
            p = new FieldProperty { Name = "p", Quantity = PropertyQuantity.Dimensionless, Rank = PropertyRank.Scalar };
            u = new FieldProperty { Name = "U", Quantity = PropertyQuantity.Dimensionless, Rank = PropertyRank.Vector };
            fm.InitialProperties.Add(p);
            fm.InitialProperties.Add(u);
            // The properties grid's selection, then the internal value the field text needs.
            fm.CurrentFieldProperty = p;
            fm.InternalField.FieldValue = "0";
            inlet = fm.BoundaryFields.Single(b => b.Name == "Inlet");
            return fm;
        }

        /// <summary>
        /// The combo, the property grid and Reset on one patch, and the kind kept per property
        /// when the properties grid's selection moves.
        /// </summary>
        [Fact]
        public void ChoosingAKindChangesTheFieldText()
        {
            FoamMesh fm = CaseEditingP(out FieldProperty p, out FieldProperty u, out BoundaryField inlet);
            var changed = new List<string>();
            fm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            Assert.Empty(InletEntry(fm.CurrentFieldExportText));

            inlet.CurrentNumericalFieldType = typeof(FixedValue);
            Assert.Contains("CurrentFieldExportText", changed);
            changed.Clear();
            ((FixedValue)inlet.CurrentNumericalField).value = "2";

            Assert.Equal(new[] { "CurrentFieldExportText" }, changed);
            Assert.Equal(new[] { "type            fixedValue;", "value           uniform 2;" }, InletEntry(fm.CurrentFieldExportText));

            fm.CurrentFieldProperty = u;
            Assert.Null(inlet.CurrentNumericalFieldType);
            fm.CurrentFieldProperty = p;
            Assert.Equal("value           uniform 2;", InletEntry(fm.CurrentFieldExportText)[1]);

            inlet.CurrentNumericalFieldType = null;
            Assert.Empty(InletEntry(fm.CurrentFieldExportText));
        }

        /// <summary>
        /// The U field's Inlet as mixed, directionMixed or supersonicFreestream: the fraction and
        /// the freestream velocity in the syntax OpenFOAM reads (a scalar fraction for mixed, a
        /// tensor one for directionMixed, UInf as a plain vector).
        /// </summary>
        [Theory]
        [InlineData(typeof(Mixed), "1", "valueFraction   uniform 1;")]
        [InlineData(typeof(DirectionMixed), "1 0 0 1 0 1", "valueFraction   uniform (1 0 0 1 0 1);")]
        [InlineData(typeof(SupersonicFreestream), "600 0 0", "UInf            (600 0 0);")]
        public void VelocityKindsWriteEntriesAsOpenFoamReadsThem(Type kind, string typed, string entry)
        {
            FoamMesh fm = CaseEditingP(out _, out FieldProperty u, out BoundaryField inlet);
            fm.CurrentFieldProperty = u;
            fm.InternalField.FieldValue = "0 0 0";
            inlet.CurrentNumericalFieldType = kind;
            if (inlet.CurrentNumericalField is Mixed mixed) mixed.valueFraction = typed;
            else ((SupersonicFreestream)inlet.CurrentNumericalField).UInf = typed;
            Assert.Contains(entry, InletEntry(fm.CurrentFieldExportText));
        }

        /// <summary>
        /// The items grid of the dictionary editor: a row added and deleted before it is named
        /// leaves the dictionary as it was.
        /// </summary>
        [Fact]
        public void AnUnnamedItemRowCanBeDeleted()
        {
            FoamDictionaryFolder root = OneCellCase().FoamSolution.Root;
            string original = root.ExportText;
            var items = root.FolderItems.Single(f => f.Name == "solvers").NormalItems;
            var row = new FoamDictionaryItem();
            items.Add(row);
            Assert.True(items.Remove(row));
            Assert.Equal(original, root.ExportText);
        }

        /// <summary>
        /// The Fields tab: the selected property's name, its internal value typed in the text box,
        /// and the preview, which follows the value.
        /// </summary>
        [Fact]
        public void TypingTheInternalValueChangesTheFieldText()
        {
            FoamMesh fm = CaseEditingP(out FieldProperty p, out FieldProperty u, out _);
            fm.CurrentFieldProperty = u;
            Assert.Equal("U", fm.CurrentFieldPropertyName);
            var changed = new List<string>();
            fm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            fm.InternalField.FieldValue = "1 0 0";
            Assert.Equal(new[] { "CurrentFieldExportText" }, changed);
            Assert.Contains("internalField   uniform (1 0 0);", fm.CurrentFieldExportText);
            fm.CurrentFieldProperty = p;
            Assert.Equal("0", fm.InternalField.FieldValue);
        }

        /// <summary>
        /// New Sub Folder, Rename and Delete in the dictionary tree, on a nested folder of the
        /// solution dictionary: each changes the written text and tells the root, whose preview
        /// the editor shows.
        /// </summary>
        [Fact]
        public void AddingRenamingAndDeletingAFolderChangesTheDictionaryText()
        {
            FoamDictionaryFolder root = OneCellCase().FoamSolution.Root;
            FoamDictionaryFolder solvers = root.FolderItems.Single(f => f.Name == "solvers");
            int notices = 0;
            root.PropertyChanged += (s, e) => notices += e.PropertyName == "PreviewText" ? 1 : 0;
            string original = root.ExportText;

            FoamDictionaryFolder added = solvers.AddFolder("New Folder");
            string withAdded = root.ExportText;
            Assert.Contains("    New Folder" + Environment.NewLine + "    {" + Environment.NewLine + "    }", withAdded);
            Assert.Equal(1, notices);

            added.Name = "T";
            Assert.Equal(withAdded.Replace("New Folder", "T"), root.ExportText);
            Assert.Equal(2, notices);

            added.Parent.Delete(added);
            Assert.Equal(original, root.ExportText);
            Assert.Equal(3, notices);
        }
    }
}
