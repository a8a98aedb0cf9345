/*
 * Builds an OpenFOAM case directory from an exportable mesh model and holds the case settings that
 * are edited before export. The constructor splits the mesh's boundary faces into BoundaryField
 * entries and routes their change events, and those of the internal field, into one
 * CurrentFieldExportText notification for previews. Setting CurrentFieldProperty pushes the chosen
 * property to the internal field and to every boundary field, and GetFieldExportText then joins
 * their previews into one field file. OpenFoamExport computes the mesh's export data if needed and
 * creates the constant and polyMesh folders. It then writes the polyMesh files, the constant
 * dictionaries, the system dictionaries and one initial-condition file per entry in
 * InitialProperties.
 */
using FantasticMesh.Exporter;
using FantasticFoam.FlowFields;
using FantasticFoam.System;
using FantasticMesh.Modeling;
using FantasticMesh.Modeling.Meshing.Elements;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Globalization;
using System.Collections.ObjectModel;

namespace FantasticFoam
{
    public class FoamMesh : IExporter, INotifyPropertyChanged
    {
        /// <summary>
        /// Source of every count, node, face and owner/neighbour index written by the export
        /// methods; it is the same model the boundary fields were computed from.
        /// </summary>
        public readonly IExportableMesh _MeshModel;
        private readonly InternalField _InternalField = new InternalField();

        /// <summary>
        /// Filled once in the constructor from the mesh model and never rebuilt, so boundary names
        /// and face ranges reflect the mesh as it was when this object was created.
        /// </summary>
        private readonly BoundaryField[] _BoundaryFields;

        /// <summary>
        /// The same property object is also held by the internal field and by each boundary field;
        /// the CurrentFieldProperty setter keeps all of them in step.
        /// </summary>
        private FieldProperty _CurrentFieldProperty;

        /// <summary>
        /// Each entry becomes one file under the case's 0 folder, named after the property, when
        /// OpenFoamInitialConditionsExport runs.
        /// </summary>
        ObservableCollection<FieldProperty> _InitialProperties = new ObservableCollection<FieldProperty>();

        /// <summary>
        /// Root of the constant dictionaries; only its sub-folders, reached through FolderItems,
        /// are written out by OpenFoamConstantPropertiesExport, one file each.
        /// </summary>
        FoamDictionaryFolder _ConstantPropertiesFolder = new FoamDictionaryFolder() { Location = "constant", NameSuffix = "Properties", FileClass = "dictionary" };

        /// <summary>
        /// These three dictionaries stay null until their property getter is first read, which
        /// creates them lazily.
        /// </summary>
        private FantasticFoam.System.Control _FoamControl = null;
        private FantasticFoam.System.Schemes _FoamSchemes = null;
        private FantasticFoam.System.Solution _FoamSolution = null;


        public FoamDictionaryFolder ConstantPropertiesFolder { get { return _ConstantPropertiesFolder; } }





        /// <summary>
        /// Collection containing data to be written in initial conditions folder.
        /// As file names and internal content.
        /// </summary>
        public ObservableCollection<FieldProperty> InitialProperties { get { return _InitialProperties; } }

        /// <summary>
        /// Gets OpenFOAM setting of internal field of current property.
        /// </summary>
        public InternalField InternalField { get { return _InternalField; } }

        /// <summary>
        /// Array of boundaries of the mesh.
        /// </summary>
        public BoundaryField[] BoundaryFields { get { return _BoundaryFields; } }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name; when nothing is subscribed the event is null
        /// and the call does nothing.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public FoamMesh(IExportableMesh meshModel)
        {
            _MeshModel = meshModel;
            // Any edit to the internal field settings is re-raised as a CurrentFieldExportText
            // change, so a bound preview refreshes.
            _InternalField.PropertyChanged += _InternalField_PropertyChanged;
            // Boundary fields come from the mesh's face order, so the model's export information
            // must be computable at this point; GetBoundaryFields calculates it if needed.
            _BoundaryFields = GetBoundaryFields(_MeshModel);

            foreach (var item in _BoundaryFields)
                item.PropertyChanged += _BoundaryField_PropertyChanged;

            // Registers a transport sub-folder holding one item named nu with three string parts;
            // OpenFoamConstantPropertiesExport later writes it as a file under constant.
            FoamDictionaryFolder tFolder = ConstantPropertiesFolder.AddFolder("transport");
            tFolder.AddItem("nu", new string[] { "nu", "[ 0 2 -1 0 0 0 0 ]", "0.01" });
        }

        /// <summary>
        /// A change to any boundary field alters the joined field text, so only
        /// CurrentFieldExportText is announced.
        /// </summary>
        private void _BoundaryField_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("CurrentFieldExportText");
        }

        private void _InternalField_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("CurrentFieldExportText");
        }

        /// <summary>
        /// OpenFOAM text that define boundaries.
        /// </summary>
        public string BoundariesPreview
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Follows the OpenFOAM list layout: the entry count on its own line, then the
                // entries inside parentheses, each boundary indented by four spaces;
                // ExportBoundaries writes the same body to the boundary file.
                sb.AppendLine(_BoundaryFields.Length.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine("(");

                foreach (var item in _BoundaryFields)
                {
                    sb.AppendLine(item.GetBoundaryExportedText(4));
                }

                sb.AppendLine(")");

                return sb.ToString();
            }
        }

        /// <summary>
        /// Returns the current property being edited. The exported preview will be based
        /// on this property.
        /// </summary>
        public FieldProperty CurrentFieldProperty
        {
            get { return _CurrentFieldProperty; }
            set
            {
                // The internal field and every boundary field are updated before the notifications
                // below, so a listener that reads CurrentFieldExportText sees all parts using the
                // new property. Both notifications fire even when the same value is set again.
                _InternalField.CurrentFieldProperty = value;
                _CurrentFieldProperty = value;
                foreach (var item in _BoundaryFields)
                    item.CurrentFieldProperty = value;

                NotifyPropertyChanged("CurrentFieldExportText");
                NotifyPropertyChanged("CurrentFieldPropertyName");
            }
        }

        public string CurrentFieldPropertyName
        {
            get
            {
                // Returns an empty string rather than null when no property is selected, so
                // bindings always get text.
                if (CurrentFieldProperty == null)
                    return string.Empty;
                return CurrentFieldProperty.Name;
            }
        }

        /// <summary>
        /// Gets the exported OpenFOAM text for the specified field. 
        /// </summary>
        public string GetFieldExportText(FieldProperty fproperty)
        {
            StringBuilder sb = new StringBuilder();

            string fieldType = "";
            // The rank picks the OpenFOAM field class. If the rank matches none of the three
            // checks, fieldType stays empty and the class entry in the header is left blank.
            if (fproperty.Rank == PropertyRank.Scalar)
                fieldType = "volScalarField";

            if (fproperty.Rank == PropertyRank.Vector)
                fieldType = "volVectorField";

            if (fproperty.Rank == PropertyRank.Tensor)
                fieldType = "volTensorField";

            string fileHeader =
@"/*--------------------------------*- C++ -*----------------------------------*\
| =========                 |                                                 |
| \\      /  F ield         | OpenFOAM: The Open Source CFD Toolbox           |
|  \\    /   O peration     | Version:  2.3.x                                 |
|   \\  /    A nd           | Web:      www.OpenFOAM.org                      |
|    \\/     M anipulation  |                                                 |
|                                                                             |
/*--------------------------------------------------------------------------*\|
| Fantastic Mesh Generator  | Web:  http://meshgen.example                    |
| Copyright 2011-2015       | All Rights Reserved for Jane Doe                |
|                           | mailto://jane.doe@meshgen.example               |
\*---------------------------------------------------------------------------*/

FoamFile
{
    version     2.0;
    format      ascii;
    class       [[class]];
    location    [[location]];
    object      [[object]];
}
// * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * //
"
                .Replace("[[class]]", fieldType);

            // The location is written with quotes as "0" and the object entry is the property's
            // name, which is also the file name used by OpenFoamInitialConditionsExport.
            fileHeader = fileHeader.Replace("[[location]]", '"' + "0" + '"');
            fileHeader = fileHeader.Replace("[[object]]", fproperty.Name);
            sb.AppendLine(fileHeader);
            sb.AppendLine();


            // The dimensions entry uses the quantity's seven-exponent bracket form, for example [1
            // -1 -2 0 0 0 0] for mass 1, length -1 and time -2.
            sb.AppendLine(
                string.Format("dimensions      {0};", fproperty.Quantity.DimensionString));

            // The internal field text is appended as produced, with no re-indenting, unlike the
            // boundary entries below.
            string intExp = _InternalField.GetExportPreview(fproperty);
            sb.AppendLine(intExp);


            sb.AppendLine("boundaryField");
            sb.AppendLine("{");

            foreach (var item in _BoundaryFields)
            {
                string boundaryExp = item.GetExportPreview(fproperty);
                // A boundary whose preview is null or empty gets no entry at all, so the
                // boundaryField block lists only boundaries that produced text.
                if (!string.IsNullOrEmpty(boundaryExp))
                {
                    sb.AppendLine("    " + item.Name);
                    sb.AppendLine("    {");

                    // Each non-blank line is trimmed and re-indented to eight spaces inside the
                    // patch's braces. Trim also removes the carriage return left by splitting a
                    // CRLF text on the newline.
                    string[] bexpLines = boundaryExp.Split('\n');
                    foreach (var line in bexpLines)
                    {
                        string smallLine = line.Trim();
                        if (!string.IsNullOrEmpty(smallLine))
                        {
                            sb.AppendLine("        " + smallLine);
                        }
                    }

                    sb.AppendLine("    }");

                }
            }


            sb.AppendLine("}");
            return sb.ToString();
        }

        /// <summary>
        /// OpenFOAM text that desribe the current property being edited.
        /// For example if current property is Pressure it shows its initial value at all boundaries.
        /// </summary>
        public string CurrentFieldExportText
        {
            get
            {
                // Returns a placeholder message instead of calling GetFieldExportText, which reads
                // Rank and Quantity from its argument.
                if (_CurrentFieldProperty == null)
                    return "No property selected yet.";

                return GetFieldExportText(_CurrentFieldProperty);
            }
        }

        /// <summary>
        /// Gets FOAM control dictionary.
        /// </summary>
        public FantasticFoam.System.Control FoamControl
        {
            get
            {
                // Created on first read and then kept, so settings changed through this property
                // are the ones OpenFoamSystemExport writes. FoamSchemes and FoamSolution below
                // follow the same pattern.
                if (_FoamControl == null)
                {
                    _FoamControl = new System.Control();

                }

                return _FoamControl;
            }
        }

        /// <summary>
        /// Gets FOAM schemes dictionary.
        /// </summary>
        public FantasticFoam.System.Schemes FoamSchemes
        {
            get
            {
                if (_FoamSchemes == null)
                {
                    _FoamSchemes = new System.Schemes();

                }

                return _FoamSchemes;
            }
        }

        /// <summary>
        /// Gets FOAM Solution dictionary.
        /// </summary>
        public FantasticFoam.System.Solution FoamSolution
        {
            get
            {
                if (_FoamSolution == null)
                {
                    _FoamSolution = new System.Solution();

                }

                return _FoamSolution;
            }
        }

        /// <summary>
        /// Divide the boundaries in group over the half-edges to export them as OpenFOAM dictionary.
        /// </summary>
        public static BoundaryField[] GetBoundaryFields(IExportableMesh _Model)
        {
            // Face information is computed on demand so that FacesInformation returns data here.
            if (!_Model.ExportInformationCalculated)
                _Model.CalculateExportInformation();
            List<BoundaryField> brList = new List<BoundaryField>();
            FaceInformation[] faces = _Model.FacesInformation();
            // A boundary face with no patch belongs to the generic patch: the grid numbers it
            // with the generic patch's number, so both come together in the face order.
            BoundaryPatch currentPatch = null;
            int StartIndex = 0;
            // Walks the faces in order and cuts a new boundary entry each time a boundary face's
            // patch differs from the open one. Patches are compared by reference. For example,
            // with faces 0 to 5 internal, 6 to 9 on patch A and 10 to 13 on patch B, face 6 opens
            // A with StartIndex 6. Face 10 closes A as StartFace 6, FacesNumber 4 and opens B.
            for (int i = 0; i < faces.Length; i++)
            {
                BoundaryPatch patch = faces[i].PatchRegion ?? GenericPatch.Default;
                // Internal faces never open or close a patch; only a boundary face with a
                // different patch does.
                if (faces[i].IsBoundary && patch != currentPatch)
                {
                    // A null currentPatch means no patch is open yet. The first boundary face
                    // only opens a patch.
                    if (currentPatch != null)
                    {
                        BoundaryField br = new BoundaryField();
                        br.Name = currentPatch.PatchName;
                        br.PatchTypeName = currentPatch.OpenFoamPatchTypeName;
                        br.StartFace = StartIndex;
                        // The run length is the distance from the face that opened the patch to
                        // the face that starts the next one.
                        br.FacesNumber = i - StartIndex;

                        brList.Add(br);
                    }
                    currentPatch = patch;
                    StartIndex = i;
                }
            }
            // Adds the trailing patch. A null currentPatch means no boundary face was seen.
            if (currentPatch != null)
            {
                BoundaryField br = new BoundaryField();
                br.Name = currentPatch.PatchName;
                br.PatchTypeName = currentPatch.OpenFoamPatchTypeName;
                br.StartFace = StartIndex;
                // The last patch runs to the end of the face array, so in the example above B gets
                // StartFace 10 and FacesNumber 14 - 10 = 4.
                br.FacesNumber = faces.Length - StartIndex;
                brList.Add(br);
            }

            return brList.ToArray();
        }


        private void ExportNodes(string directoryCaseName)
        {
            StringBuilder sb = new StringBuilder();

            string fileHeader = FoamDictionaryFolder.GetFoamHeader(
                "vectorField", "constant/polyMesh", "points");

            sb.AppendLine(fileHeader);
            sb.AppendLine();
            sb.AppendLine();
            // The header count comes from NodesCount while the entries come from NodesInformation,
            // so the two must agree for the file to be consistent.
            sb.AppendLine(_MeshModel.NodesCount.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("(");


            NodeInformation[] faces = _MeshModel.NodesInformation();

            foreach (var item in faces)
            {
                // Coordinates are written with three decimals and the invariant culture, so
                // 1.23456 becomes 1.235 with a dot separator. Lines end in a bare newline.
                sb.AppendFormat(CultureInfo.InvariantCulture, "({0:0.000} {1:0.000} {2:0.000})\n", item.x, item.y, item.z);
            }
            sb.AppendLine(")");

            sb.AppendLine(
@"// ************************************************************************* //");
            // Strips the carriage returns that AppendLine adds on platforms whose newline is CRLF,
            // so the whole file uses LF line ends.
            sb.Replace("\r", "");
            // Paths are joined with backslashes, and the polyMesh folder must already exist;
            // OpenFoamExport creates it before calling the polyMesh export.
            using (StreamWriter streamWriter = new StreamWriter(directoryCaseName + "\\constant\\polyMesh\\points"))
            {
                streamWriter.Write(sb.ToString());
            }
        }

        private void ExportFaces(string directoryCaseName)
        {
            StringBuilder sb = new StringBuilder();

            string fileHeader = FoamDictionaryFolder.GetFoamHeader(
                "faceList", "constant/polyMesh", "faces");

            sb.AppendLine(fileHeader);
            sb.AppendLine();
            sb.AppendLine();
            sb.AppendLine(_MeshModel.FacesCount.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("(");


            FaceInformation[] faces = _MeshModel.FacesInformation();

            foreach (var item in faces)
            {
                // Every face is written as a four-point face using its four point indices.
                sb.AppendFormat("4({0} {1} {2} {3})\n", item.FirstPointIndex, item.SecondPointIndex, item.ThirdPointIndex, item.FourthPointIndex);
            }
            sb.AppendLine(")");

            sb.AppendLine(
@"// ************************************************************************* //");
            sb.Replace("\r", "");
            using (StreamWriter streamWriter = new StreamWriter(directoryCaseName + "\\constant\\polyMesh\\faces"))
            {
                streamWriter.Write(sb.ToString());
            }
        }

        private void ExportFacesOwners(string directoryCaseName)
        {
            FaceInformation[] faces = _MeshModel.FacesInformation();
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(
@"/*--------------------------------*- C++ -*----------------------------------*\
| =========                 |                                                 |
| \\      /  F ield         | OpenFOAM: The Open Source CFD Toolbox           |
|  \\    /   O peration     | Version:  2.3.x                                 |
|   \\  /    A nd           | Web:      www.OpenFOAM.org                      |
|    \\/     M anipulation  |                                                 |
|                                                                             |
/*--------------------------------------------------------------------------*\|
| Fantastic Mesh Generator  | Web:  http://meshgen.example                    |
| Copyright 2011-2015       | All Rights Reserved for Jane Doe                |
|                           | mailto://jane.doe@meshgen.example               |
\*---------------------------------------------------------------------------*/
");
            sb.AppendLine("FoamFile");
            sb.AppendLine("{");
            sb.AppendLine("    version     2.0;");
            sb.AppendLine("    format      ascii;");
            sb.AppendLine("    class       labelList;");
            // AppendFormat adds no line end, hence the bare AppendLine after it; the note records
            // point, cell, face and internal-face counts.
            sb.AppendFormat("    note        \"nPoints: {0} nCells: {1} nFaces: {2} nInternalFaces: {3}\";",
                _MeshModel.NodesCount.ToString(CultureInfo.InvariantCulture), _MeshModel.CellsCount.ToString(CultureInfo.InvariantCulture),
                _MeshModel.FacesCount.ToString(CultureInfo.InvariantCulture), _MeshModel.InternalFacesCount.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine();
            sb.AppendLine("    location    \"constant/polyMesh\";");
            sb.AppendLine("    object      owner;");
            sb.AppendLine("}");
            sb.AppendLine("// * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * //");
            sb.AppendLine();
            sb.AppendLine();
            sb.AppendLine(_MeshModel.FacesCount.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("(");


            // One owner cell index per face, in the same order as the faces file.
            foreach (var item in faces)
            {
                sb.AppendLine(item.OwnerCellIndex.ToString(CultureInfo.InvariantCulture));
            }
            sb.AppendLine(")");

            sb.AppendLine(
@"// ************************************************************************* //");
            using (StreamWriter streamWriter = new StreamWriter(directoryCaseName + "\\constant\\polyMesh\\owner"))
            {
                streamWriter.Write(sb.ToString().ToUnixString());
            }
        }

        private void ExportFacesNeighbours(string directoryCaseName)
        {
            FaceInformation[] faces = _MeshModel.FacesInformation();
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(
@"/*--------------------------------*- C++ -*----------------------------------*\
| =========                 |                                                 |
| \\      /  F ield         | OpenFOAM: The Open Source CFD Toolbox           |
|  \\    /   O peration     | Version:  2.3.x                                 |
|   \\  /    A nd           | Web:      www.OpenFOAM.org                      |
|    \\/     M anipulation  |                                                 |
|                                                                             |
/*--------------------------------------------------------------------------*\|
| Fantastic Mesh Generator  | Web:  http://meshgen.example                    |
| Copyright 2011-2015       | All Rights Reserved for Jane Doe                |
|                           | mailto://jane.doe@meshgen.example               |
\*---------------------------------------------------------------------------*/
");
            sb.AppendLine("FoamFile");
            sb.AppendLine("{");
            sb.AppendLine("    version     2.0;");
            sb.AppendLine("    format      ascii;");
            sb.AppendLine("    class       labelList;");
            sb.AppendFormat("    note        \"nPoints: {0} nCells: {1} nFaces: {2} nInternalFaces: {3}\";",
                _MeshModel.NodesCount.ToString(CultureInfo.InvariantCulture), _MeshModel.CellsCount.ToString(CultureInfo.InvariantCulture),
                _MeshModel.FacesCount.ToString(CultureInfo.InvariantCulture), _MeshModel.InternalFacesCount.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine();
            sb.AppendLine("    location    \"constant/polyMesh\";");
            sb.AppendLine("    object      neighbour;");
            sb.AppendLine("}");
            sb.AppendLine("// * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * //");
            sb.AppendLine();
            sb.AppendLine();
            sb.AppendLine(_MeshModel.InternalFacesCount.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("(");


            // Writes neighbour indices for the leading faces until the first boundary face. The
            // neighbour list therefore holds only internal faces, and the faces must be ordered
            // internal first.
            int i = 0;
            FaceInformation item = faces[i];

            while (!item.IsBoundary)
            {
                sb.AppendLine(item.NeighbourCellIndex.ToString(CultureInfo.InvariantCulture));
                i++;
                item = faces[i];

            }
            // In debug builds this checks that the number of leading internal faces matches the
            // count written in the list header.
            global::System.Diagnostics.Debug.Assert(i == _MeshModel.InternalFacesCount);

            sb.AppendLine(")");

            sb.AppendLine(
@"// ************************************************************************* //");
            using (StreamWriter streamWriter = new StreamWriter(directoryCaseName + "\\constant\\polyMesh\\neighbour"))
            {
                streamWriter.Write(sb.ToString().ToUnixString());
            }
        }

        private void ExportBoundaries(string directoryCaseName)
        {
            StringBuilder sb = new StringBuilder();


            string fileHeader = FoamDictionaryFolder.GetFoamHeader(
                "polyBoundaryMesh", "constant/polyMesh", "boundary");

            sb.AppendLine(fileHeader);
            sb.AppendLine();
            sb.AppendLine();

            // Uses the boundary fields built in the constructor, so the face ranges come from the
            // mesh as it was then.
            BoundaryField[] boundaries = BoundaryFields;

            sb.AppendLine(boundaries.Length.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("(");



            foreach (var item in boundaries)
            {
                sb.AppendLine(item.GetBoundaryExportedText(4));
            }

            sb.AppendLine(")");

            sb.AppendLine(
@"// ************************************************************************* //");
            using (StreamWriter streamWriter = new StreamWriter(directoryCaseName + "\\constant\\polyMesh\\boundary"))
            {
                streamWriter.Write(sb.ToString().ToUnixString());
            }
        }

        /// <summary>
        /// Export a constant/polymesh folder with boundary file cellList file etc.. the standard polyMsh folder used by OpenFOAM.
        /// </summary>
        /// directoryCaseName is the directory path of the case to be exported.
        public void OpenFoamConstantPolyMeshExport(string directoryCaseName)
        {
            // Each step writes one file into constant\polyMesh and none creates that folder, so
            // the caller must create it first as OpenFoamExport does.
            ExportNodes(directoryCaseName);
            ExportFaces(directoryCaseName);
            ExportFacesOwners(directoryCaseName);
            ExportFacesNeighbours(directoryCaseName);
            ExportBoundaries(directoryCaseName);
        }

        /// <summary>
        /// Export the constant folder
        /// </summary>
        public void OpenFoamConstantPropertiesExport(string directoryCaseName)
        {
            // Each sub-folder becomes a file named by its CompleteName directly under constant,
            // and that folder must already exist.
            foreach (FoamDictionaryFolder folder in ConstantPropertiesFolder.FolderItems)
            {
                string fileName = folder.CompleteName;
                using (StreamWriter streamWriter = new StreamWriter(directoryCaseName + "\\constant\\" + fileName))
                {
                    streamWriter.Write(folder.ExportText.ToUnixString());
                }
            }
        }

        public void OpenFoamSystemExport(string directoryCaseName)
        {
            // Creates the case folder and its system folder when missing, so this method can run
            // on its own.
            if (!Directory.Exists(directoryCaseName))
            {
                Directory.CreateDirectory(directoryCaseName);
            }
            if (!Directory.Exists(directoryCaseName + "\\system"))
            {
                Directory.CreateDirectory(directoryCaseName + "\\system");
            }
            // The control dictionary has a fixed file name, while the schemes and solution files
            // below take their names from their root dictionary.
            using (StreamWriter streamWriter = new StreamWriter(directoryCaseName + "\\system\\controlDict"))
            {
                streamWriter.Write(FoamControl.ExportText.ToUnixString());
            }

            using (StreamWriter streamWriter = new StreamWriter(directoryCaseName + "\\system\\" + FoamSchemes.Root.Name))
            {
                streamWriter.Write(FoamSchemes.Root.ExportText.ToUnixString());
            }

            using (StreamWriter streamWriter = new StreamWriter(directoryCaseName + "\\system\\" + FoamSolution.Root.Name))
            {
                streamWriter.Write(FoamSolution.Root.ExportText.ToUnixString());
            }
        }

        /// <summary>
        /// Export initial conditions to dedicated directory
        /// </summary>
        public void OpenFoamInitialConditionsExport(string directoryCaseName)
        {
            // Creates the case folder and the 0 folder when missing.
            if (!Directory.Exists(directoryCaseName))
            {
                Directory.CreateDirectory(directoryCaseName);
            }
            if (!Directory.Exists(directoryCaseName + "\\0"))
            {
                Directory.CreateDirectory(directoryCaseName + "\\0");
            }

            // Each property's file text is built by GetFieldExportText, so the internal and
            // boundary settings active at export time apply to every file.
            foreach (FieldProperty item in InitialProperties)
            {
                string fileName = item.Name;
                using (StreamWriter streamWriter = new StreamWriter(directoryCaseName + "\\0\\" + fileName))
                {
                    string exp = GetFieldExportText(item);
                    streamWriter.Write(exp.ToUnixString());
                }
            }
        }

        /// <summary>
        /// Export all data
        /// </summary>
        public void OpenFoamExport(string directoryCaseName)
        {
            // Export information is computed first, because the polyMesh writers read face and
            // node data from the model.
            if (!_MeshModel.ExportInformationCalculated)
                _MeshModel.CalculateExportInformation();
            if (!Directory.Exists(directoryCaseName))
            {
                Directory.CreateDirectory(directoryCaseName);
            }
            if (!Directory.Exists(directoryCaseName + "\\constant"))
            {
                Directory.CreateDirectory(directoryCaseName + "\\constant");
            }
            if (!Directory.Exists(directoryCaseName + "\\constant\\polyMesh"))
            {
                Directory.CreateDirectory(directoryCaseName + "\\constant\\polyMesh");
            }

            // The constant and polyMesh folders were created above; the system and
            // initial-condition steps create their own folders.
            OpenFoamConstantPolyMeshExport(directoryCaseName);
            OpenFoamConstantPropertiesExport(directoryCaseName);
            OpenFoamSystemExport(directoryCaseName);
            OpenFoamInitialConditionsExport(directoryCaseName);

        }

        public void Export(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);
            // The case folder sits beside the given file and takes the file name without its
            // extension; for pipe.foam the name is 9 characters minus 5 for .foam, giving pipe.
            OpenFoamExport(fi.DirectoryName + "\\" + fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length));

            using (StreamWriter streamWriter = new StreamWriter(fi.FullName))
            {
                // After the case is written, the given file itself is created with a single marker
                // line.
                streamWriter.WriteLine("Fantastic Foam Exporter");
            }
        }
    }


}
