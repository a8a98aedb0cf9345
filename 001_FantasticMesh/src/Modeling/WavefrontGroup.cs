/*
 * Holds the faces of one named group of a Wavefront model, plus nested subgroups, and draws them
 * with OpenGL. Faces store index triples into the parent model's vertex and normal lists. The
 * first draw compiles them into a display list that later draws replay. OnClearCache deletes that
 * list so the next draw recompiles, for example after the parent's Scale changes.
 */
using Geometry;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FantasticMesh.Modeling
{
	public class WavefrontGroup : Model
	{
		/// <summary>
		/// It gives the set of all the vertextes, from the parent model, that are used by these faces.
		/// </summary>
		List<Tuple<int, int?, int?>[]> _Faces = new List<Tuple<int, int?, int?>[]>();

		public WavefrontGroup(string name, WavefrontModel parentModel)
		{
			base.Name = name;

			ParentModel = parentModel;
		}

		/// <summary>
		/// Each entry holds a zero-based vertex index plus optional texture and normal indices, as
		/// resolved by the parent's loader.
		/// </summary>
		public List<Tuple<int, int?, int?>[]> Faces
		{
			get { return _Faces; }
		}

		readonly WavefrontModel ParentModel;

		private int? ListName;

		protected override void OnClearCache()
		{
			if (ListName.HasValue)
				GL.DeleteLists(ListName.Value, 1);

			ListName = null;

			// Subgroups are cast to WavefrontGroup here and in the render loops, so the collection
			// must hold only that type, as GetGroup ensures.
			foreach (WavefrontGroup item in Groups)
			{
				item.ClearCache();
			}
		}

		/// <summary>
		/// It stores all the subgroups of this group.
		/// </summary>
		ObservableCollection<Model> Groups = new ObservableCollection<Model>();

		public override ObservableCollection<Model> SubModels
		{
			get
			{
				return Groups;
			}
		}

		/// <summary>
		/// Finds a subgroup by case-insensitive name, or creates and adds one, so repeated names
		/// map to the same group.
		/// </summary>
		public WavefrontGroup GetGroup(string name)
		{
			foreach (Model item in Groups)
			{
				if (item.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
				{
					return ((WavefrontGroup)item);
				}
			}
			var result = new WavefrontGroup(name, ParentModel);
			Groups.Add(result);
			return result;
		}

		public int FacesCount
		{
			get
			{
				return _Faces.Count;
			}
		}

		public override bool Shown
		{
			get
			{
				return base.Shown;
			}
			set
			{
				base.Shown = value;
				foreach (var item in Groups)
				{
					item.Shown = value;
				}
			}
		}
		public override void OpenGLRender()
		{
			foreach (WavefrontGroup item in Groups)
			{
				item.OpenGLRender();
			}

			RenderThisGroup();
		}

		private void RenderThisGroup()
		{
			if (Hidden == false)
			{
				if (ListName.HasValue == false)
				{
					ListName = GL.GenLists(1);

					GL.NewList(ListName.Value, ListMode.Compile);

					foreach (Tuple<int, int?, int?>[] face in _Faces)
					{
						// Four-entry faces draw as quads and three-entry faces as triangles; faces
						// of any other size produce nothing.
						if (face.Length == 4)
						{
							GL.Begin(PrimitiveType.Quads);
							for (int i = 0; i < 4; i++)
							{
								GeneralVector vertex = ParentModel.Vertex(face[i].Item1);

								// Without a normal index no normal is sent, so the vertex keeps
								// the last normal in the GL state.
								if (face[i].Item3.HasValue)
								{
									var normals = ParentModel.VertexNormal(face[i].Item3.Value);
									GL.Normal3(normals.X1, normals.X2, normals.X3);
								}

								GL.Vertex3(vertex.X1, vertex.X2, vertex.X3);
							}
							GL.End();
						}

						if (face.Length == 3)
						{
							GL.Begin(PrimitiveType.Triangles);
							for (int i = 0; i < 3; i++)
							{
								GeneralVector vertex = ParentModel.Vertex(face[i].Item1);

								if (face[i].Item3.HasValue)
								{
									var normals = ParentModel.VertexNormal(face[i].Item3.Value);
									GL.Normal3(normals.X1, normals.X2, normals.X3);
								}

								GL.Vertex3(vertex.X1, vertex.X2, vertex.X3);
							}
							GL.End();
						}
					}
					GL.EndList();
				}

				GL.CallList(ListName.Value);
			}
		}

		public override void RenderForColorPick()
		{
			// The pick colour is set before the list is called, because the compiled list sets no
			// colour of its own.
			GL.Color4(this.SelectionColorID.ToByteArray());

			RenderThisGroup();

			foreach (WavefrontGroup item in Groups)
			{
				item.RenderForColorPick();
			}
		}

	}
}
