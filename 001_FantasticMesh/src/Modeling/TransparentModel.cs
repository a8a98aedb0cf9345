/*
 * Draws only its attached grid, when one is set.
 */
namespace FantasticMesh.Modeling
{
	public class TransparentModel : Model
	{
		public override void OpenGLRender()
		{
			if (AttachedGrid != null)
			{
				AttachedGrid.OpenGLRender();
			}
		}
	}
}
