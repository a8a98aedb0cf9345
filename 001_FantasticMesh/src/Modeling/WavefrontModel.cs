/*
 * Reads a Wavefront OBJ file line by line into shared vertex, texture and normal lists, and sorts
 * its faces into WavefrontGroup objects that index those lists. CurrentGroup carries state across
 * lines: a g line switches it, and each f line adds its face to it. Groups call back into Vertex
 * and VertexNormal when compiling their display lists, so Vertex applies Scale at draw time and
 * changing Scale clears each group's cache. Rendering and colour picking pass to the top-level
 * groups.
 */
using ParticleLexer;
using Geometry;
using QuantitySystem.Quantities.BaseQuantities;
using QuantitySystem.Units;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using ParticleLexer.StandardTokens;

namespace FantasticMesh.Modeling
{
	/// <summary>
	/// Represents a .obj wavefront model. 
	/// </summary>
	public class WavefrontModel : Model
	{
		readonly string ObjectFile;

		/// <summary>
		/// These are filled in file order, and face indices refer to positions in them.
		/// </summary>
		List<GeneralVector> Vertices = new List<GeneralVector>();
		List<GeneralVector> VerticesNormals = new List<GeneralVector>();
		List<GeneralVector> VerticesTextures = new List<GeneralVector>();

		/// <summary>
		/// This group receives the faces of f lines. It starts as Default and changes on each g
		/// line.
		/// </summary>
		WavefrontGroup CurrentGroup;

		ObservableCollection<Model> Groups = new ObservableCollection<Model>();

		List<string> MaterialFiles = new List<string>();

		public WavefrontModel(string objFile, bool loadImmediately = false)
		{
			ObjectFile = objFile;

			this.EdgesMaterial = Materials.Obsidian;
			this.SurfaceMaterial = Materials.Jade;
			// Creating Default here gives faces that come before any g line a group, and makes
			// Default the first top-level group.
			CurrentGroup = GetGroup("Default");

			if (loadImmediately)
				LoadModel();
		}

		double _Scale = 1;

		public double Scale
		{
			get { return _Scale; }
			set
			{
				_Scale = value;

				// Display lists hold positions already multiplied by the scale, so every group
				// must recompile; groups pass the clear on to their subgroups.
				foreach (WavefrontGroup item in Groups)
				{
					item.ClearCache();
				}
			}
		}



		public GeneralVector Vertex(int index)
		{
			GeneralVector vertex = Vertices[index];
			// Positions are scaled on each read, while normals and texture coordinates are
			// returned unscaled.
			return vertex * _Scale;
		}

		public GeneralVector VertexNormal(int index)
		{
			return VerticesNormals[index];
		}

		public GeneralVector VertexTexture(int index)
		{
			return VerticesTextures[index];
		}

		int _LoadTime;

		public int LoadTime
		{
			get { return _LoadTime; }
		}

		private WavefrontGroup GetGroup(string name)
		{
			foreach (Model item in Groups)
			{
				if (item.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
				{
					return ((WavefrontGroup)item);
				}
			}
			var result = new WavefrontGroup(name, this);
			Groups.Add(result);
			return result;
		}

		/// <summary>
		/// Runs LoadModel on a task from the default task factory and completes once the whole file
		/// is read. Reading errors surface when the task is awaited.
		/// </summary>
		public static async Task<WavefrontModel> Load(string objFile)
		{
			WavefrontModel wfm = new WavefrontModel(objFile, false);
			await Task.Factory.StartNew(() => wfm.LoadModel());
			return wfm;
		}

		public void LoadModel()
		{
			// TickCount is in milliseconds, so LoadTime is the wall time of this read.
			int start = Environment.TickCount;
			using (FileStream fs = File.OpenRead(ObjectFile))
			{
				using (StreamReader sr = new StreamReader(fs))
				{
					while (sr.EndOfStream == false)
					{
						string readLine = sr.ReadLine();
						// The face code below splits each token on '/', so it relies on these
						// steps leaving a run such as 1/2/3 as one token, with no space tokens
						// between tokens.
						var tokens = Token.ParseText(readLine);
						tokens = tokens.MergeAllButSpaces<WordToken>(0);
						tokens = tokens.RemoveAnySpaceTokens();

						if (tokens.Count > 0)
						{
							// A line whose first token is # is skipped, as is a line with no
							// tokens.
							if (tokens[0].TokenValue != "#")
							{
								if (tokens[0].TokenValue == "g")
								{
									//New Group Encountered!!
									List<string> names = new List<string>();
									for (int i = 1; i < tokens.Count; i++)
									{
										names.Add(tokens[i].TokenValue);
									}

									// A bare g returns to Default. Otherwise the first name picks
									// a top-level group and each later name nests one level
									// deeper, so g a b puts faces in subgroup b of a.
									if (names.Count == 0)
									{
										CurrentGroup = GetGroup("Default");
									}
									else
									{
										CurrentGroup = GetGroup(names[0]);
										for (int i = 1; i < names.Count; i++)
											CurrentGroup = CurrentGroup.GetGroup(names[i]);
									}
								}

								// Every name after mtllib is recorded in order.
								if (tokens[0].TokenValue == "mtllib")
								{
									for (int i = 1; i < tokens.Count; i++)
										MaterialFiles.Add(tokens[i].TokenValue);
								}
								else
								if (tokens[0].TokenValue == "v")
								{
									// "v", "vt" and "vn" use the invariant number format; "v"
									// lines need at least three values or indexing throws.
									GeneralVector vertex = GeneralVector.Cartesian(
										double.Parse(tokens[1].TokenValue, CultureInfo.InvariantCulture),
										double.Parse(tokens[2].TokenValue, CultureInfo.InvariantCulture),
										double.Parse(tokens[3].TokenValue, CultureInfo.InvariantCulture));

									Vertices.Add(vertex);
								}
								else if (tokens[0].TokenValue == "vt")
								{
									GeneralVector vertexTexture = GeneralVector.Cartesian(
										double.Parse(tokens[1].TokenValue, CultureInfo.InvariantCulture),
										double.Parse(tokens[2].TokenValue, CultureInfo.InvariantCulture),
										0);

									VerticesTextures.Add(vertexTexture);
								}
								else if (tokens[0].TokenValue == "vn")
								{
									GeneralVector vertexNormal = GeneralVector.Cartesian(
										double.Parse(tokens[1].TokenValue, CultureInfo.InvariantCulture),
										double.Parse(tokens[2].TokenValue, CultureInfo.InvariantCulture),
										double.Parse(tokens[3].TokenValue, CultureInfo.InvariantCulture));

									VerticesNormals.Add(vertexNormal);
								}
								else if (tokens[0].TokenValue == "f")
								{
									List<Tuple<int, int?, int?>> faceVertices = new List<Tuple<int, int?, int?>>();

									for (int i = 1; i < tokens.Count; i++)
									{
										Tuple<int, int?, int?> current;
										// An entry is split on '/'. Three parts mean v/vt/vn, with
										// vt or vn possibly empty, as in 5//2. Two parts mean
										// v/vt, and anything else is read as a vertex index only.
										var windows = tokens[i].TokenValue.Split('/');
										if (windows.Length == 3)
										{
											//Point all three attributes
											//index of vertex
											int vertexIndex = int.Parse(windows[0]);
											// OBJ indices are one-based, or negative to count back
											// from the elements read so far, and both become
											// zero-based. With 8 vertices read, 3 becomes 2 and -1
											// becomes 7, so a negative index depends on the lines
											// read before this face.
											if (vertexIndex < 0)
											{
												vertexIndex = Vertices.Count + vertexIndex;
											}
											else
												vertexIndex = vertexIndex - 1;

											//index of Texture
											int? textureIndex = null;
											if (string.IsNullOrEmpty(windows[1]) == false)
											{
												textureIndex = int.Parse(windows[1]);
												if (textureIndex < 0)
												{
													textureIndex = VerticesTextures.Count + textureIndex;
												}
												else
													textureIndex = textureIndex - 1;
											}

											//index of Normal
											int? normalIndex = null;
											if (string.IsNullOrEmpty(windows[2]) == false)
											{
												normalIndex = int.Parse(windows[2]);
												if (normalIndex < 0)
												{
													normalIndex = VerticesNormals.Count + normalIndex;
												}
												else
													normalIndex = normalIndex - 1;
											}

											current = new Tuple<int, int?, int?>(vertexIndex, textureIndex, normalIndex);
										}
										else if (windows.Length == 2)
										{
											//Point Vertex and Texture
											//index of vertex
											int vertexIndex = int.Parse(windows[0]);
											if (vertexIndex < 0)
											{
												vertexIndex = Vertices.Count + vertexIndex;
											}
											else
												vertexIndex = vertexIndex - 1;

											//index of Texture
											int? textureIndex = null;
											if (string.IsNullOrEmpty(windows[1]) == false)
											{
												textureIndex = int.Parse(windows[1]);
												if (textureIndex < 0)
												{
													textureIndex = VerticesTextures.Count + textureIndex;
												}
												else
													textureIndex = textureIndex - 1;
											}

											current = new Tuple<int, int?, int?>(vertexIndex, textureIndex, null);
										}
										else
										{
											//Point only vertex
											//index of vertex
											int vertexIndex = int.Parse(windows[0]);
											if (vertexIndex < 0)
											{
												vertexIndex = Vertices.Count + vertexIndex;
											}
											else
												vertexIndex = vertexIndex - 1;

											current = new Tuple<int, int?, int?>(vertexIndex, null, null);
										}

										faceVertices.Add(current);
									}

									// The whole face goes to the group that is current at this
									// line. The renderer later draws only faces of three or four
									// entries.
									CurrentGroup.Faces.Add(faceVertices.ToArray());
								}
								else
								{
									//Not Recognized
								}
							}
							else { }
						}
						else { }
					}
				}
			}
			_LoadTime = Environment.TickCount - start;
		}

		public AnyQuantity<double> ElapsedLoadTime
		{
			get
			{
				// Wraps the millisecond count as a unit quantity; a load of 125 ms becomes the
				// text 125<ms> before parsing.
				return Unit.ParseQuantity(_LoadTime.ToString() + "<ms>");
			}
		}

		/// <summary>
		/// Stores all the subgroups of this model.
		/// </summary>
		public override ObservableCollection<Model> SubModels
		{
			get
			{
				return Groups;
			}
		}

		/// <summary>
		/// Each top-level group sets its own pick colour and recurses into its subgroups.
		/// </summary>
		public override void RenderForColorPick()
		{
			foreach (WavefrontGroup item in Groups)
			{
				item.RenderForColorPick();
			}
		}

		public override void OpenGLRender()
		{
			foreach (WavefrontGroup item in Groups)
			{
				item.OpenGLRender();
			}
		}
	}
}
