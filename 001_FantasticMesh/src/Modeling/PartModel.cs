/*
 * Groups solid models into one part. It renders each visible solid, releases the graphics of every
 * solid, and merges their hexahedral grids into a single grid that can be written out as an STL
 * surface. Each call to GetCompleteGrid or StlSurfaceExport rebuilds the merged grid from the
 * current solids.
 */
using FantasticMesh.Modeling.Meshing;
using FantasticMesh.Modeling.Meshing.Elements;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FantasticMesh.Modeling
{
    public class PartModel:Model
    {
        private ObservableCollection<SolidModel> SolidModels = new ObservableCollection<SolidModel>();
        private ObservableCollection<NativeSolidModel> NativeSolidModels = new ObservableCollection<NativeSolidModel>();

        public PartModel()
        {
            Representation = Representation.SurfaceWithEdges;
            EdgesMaterial = Materials.Jade;
        }

        public void AddSolidModel(SolidModel sm) => SolidModels.Add(sm);
        public void AddModels(ICollection<SolidModel> sms)
        {
            foreach (var o in sms) SolidModels.Add(o);
        }

        public override ObservableCollection<Model> SubModels => null;

        public override void OpenGLRender()
        {
            foreach (var o in SolidModels)
            {
                if (!o.Hidden)
                {
                    // Each solid renders between a full attribute push and pop, so any OpenGL
                    // state it changes does not carry into the next solid.
                    GL.PushAttrib(AttribMask.AllAttribBits);
                    o.OpenGLRender();
                    GL.PopAttrib();
                }
            }
        }

        public HexahedralGrid GetCompleteGrid()
        {
            List<HexahedralGrid> Grids = new List<HexahedralGrid>();
            foreach (var o in SolidModels)
            {
                // Each solid builds its own grid, and CombineGrids merges them into a new one.
                Grids.Add(o.GetCompleteGrid());
            }
            HexahedralGrid CompleteGrid = HexahedralGrid.CombineGrids(Grids.ToArray());

            // These progress handlers are attached after CombineGrids returns. Only progress
            // raised later, such as during StlSurfaceExport, is copied onto this model's progress
            // properties.
            CompleteGrid.ProgressValueChanged += (sender, e) => ProgressValue = CompleteGrid.ProgressValue;
            CompleteGrid.ProgressMaximumChanged += (sender, e) => ProgressMax = CompleteGrid.ProgressMax;
            CompleteGrid.ProgressMessageChanged += (sender, e) => ProgressMessage = CompleteGrid.ProgressMessage;
            return CompleteGrid;
        }

        public override void GraphicDispose()
        {
            // Hidden solids are disposed here too, not only the rendered ones.
            foreach (var o in SolidModels)
            {
                o.GraphicDispose();
            }
        }

        public void StlSurfaceExport(string filename)
        {
            HexahedralGrid hGrid = GetCompleteGrid();
            // The part's Name is passed along with the target file name.
            hGrid.StlSurfaceExport(Name, filename);
        }
    }
}
