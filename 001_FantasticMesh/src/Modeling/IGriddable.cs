/*
 * Building a grid with given, single or default sizes, and clearing it.
 */
namespace FantasticMesh.Modeling
{
    public interface IGriddable
    {
        void MakeGrid(int m, int n);

        void MakeGrid(int mn);

        void MakeGrid();

        void ClearGrid();
    }
}
