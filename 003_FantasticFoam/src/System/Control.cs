/*
 * Editable model of the solver's controlDict file. Each setting is a property whose setter raises
 * an ExportText notice, and the constructor fills in defaults. PreviewText writes one padded
 * keyword line per setting, with a blank line between entries. ExportText places that body under a
 * FoamFile header whose class, location and object are filled into a template. Category and
 * Description attributes group and explain the settings in a property editor, while
 * Browsable(false) hides the two text properties from it.
 */
using System;
using System.ComponentModel;
using System.Text;
using FantasticFoam.System.Enums;

namespace FantasticFoam.System
{
    public class Control : INotifyPropertyChanged
    {

        #region ControlDict Text
        /// <summary>
        /// Complete sample controlDict whose values differ from the constructor defaults, e.g.
        /// endTime 2 and deltaT 0.0025. ExportText builds its own header and body and does not read
        /// this constant.
        /// </summary>
        public const string controlDictText =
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
    object      controlDict;
}
// * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * * //

application     nonNewtonianIcoFoam;

startFrom       startTime;

startTime       0;

stopAt          endTime;

endTime         2;

deltaT          0.0025;

writeControl    runTime;

writeInterval   0.05;

purgeWrite      0;

writeFormat     ascii;

writePrecision  6;

writeCompression off;

timeFormat      general;

timePrecision   6;

runTimeModifiable true;


// ************************************************************************* //
";
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. Setters call it with
        /// "ExportText" so that views bound to the generated text refresh.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region application
        string _application;
        /// <summary>
        /// Written as-is after the padded key, so the text must be a valid solver name with no
        /// trailing semicolon.
        /// </summary>
        public string application
        {
            set
            {
                _application = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _application;
            }
        }
        #endregion

        #region startFrom
        StartFromEnum _startFrom;
        /// <summary>
        /// global:: is needed because inside FantasticFoam.System the bare name System would refer
        /// to this namespace, not to the framework.
        /// </summary>
        [global::System.ComponentModel.Category("Time Control")]
        [global::System.ComponentModel.Description("Controls the start time of the simulation.")]
        public StartFromEnum startFrom
        {
            set
            {
                _startFrom = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _startFrom;
            }
        }
        #endregion

        #region startTime
        double _startTime;
        [global::System.ComponentModel.Category("Time Control")]
        [global::System.ComponentModel.Description("Start time for the simulation with startFrom startTime;")]
        public double startTime
        {
            set
            {
                _startTime = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _startTime;
            }
        }
        #endregion

        #region stopAt
        StopAtEnum _stopAt;
        [global::System.ComponentModel.Category("Time Control")]
        [global::System.ComponentModel.Description("Controls the end time of the simulation.")]
        public StopAtEnum stopAt
        {
            set
            {
                _stopAt = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _stopAt;
            }
        }
        #endregion

        #region endTime
        double _endTime;
        [global::System.ComponentModel.Category("Time Control")]
        [global::System.ComponentModel.Description("End time for the simulation when stopAt endTime; is specified.")]
        public double endTime
        {
            set
            {
                _endTime = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _endTime;
            }
        }
        #endregion

        #region deltaT
        float _deltaT;
        [global::System.ComponentModel.Category("Time Control")]
        [global::System.ComponentModel.Description("Time step of the simulation.")]
        public float deltaT
        {
            set
            {
                _deltaT = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _deltaT;
            }
        }
        #endregion

        #region writeControl
        WriteControlEnum _writeControl;
        [global::System.ComponentModel.Category("Data Writing")]
        [global::System.ComponentModel.Description("Controls the timing of write output to file.")]
        public WriteControlEnum writeControl
        {
            set
            {
                _writeControl = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _writeControl;
            }
        }
        #endregion

        #region writeInterval
        float _writeInterval;
        [global::System.ComponentModel.Category("Data Writing")]
        [global::System.ComponentModel.Description("Scalar used in conjunction with writeControl described above.")]
        public float writeInterval
        {
            set
            {
                _writeInterval = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _writeInterval;
            }
        }
        #endregion

        #region purgeWrite
        int _purgeWrite;
        [global::System.ComponentModel.Category("Data Writing")]
        [global::System.ComponentModel.Description("Integer representing a limit on the number of time directories that are stored by overwriting time directories on a cyclic basis.")]
        public int purgeWrite
        {
            set
            {
                _purgeWrite = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _purgeWrite;
            }
        }
        #endregion

        #region writeFormat
        WriteFormatEnum _writeFormat;
        [global::System.ComponentModel.Category("Data Writing")]
        [global::System.ComponentModel.Description("Specifies the format of the data files.")]
        public WriteFormatEnum writeFormat
        {
            set
            {
                _writeFormat = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _writeFormat;
            }
        }
        #endregion

        #region writePrecision
        int _writePrecision;
        [global::System.ComponentModel.Category("Data Writing")]
        [global::System.ComponentModel.Description("Integer used in conjunction with timeFormat described above, 6† by default ")]
        public int writePrecision
        {
            set
            {
                _writePrecision = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _writePrecision;
            }
        }
        #endregion

        #region writeCompression
        WriteCompressionEnum _writeCompression;
        [global::System.ComponentModel.Category("Data Writing")]
        [global::System.ComponentModel.Description("Specifies the compression of the data files.")]
        public WriteCompressionEnum writeCompression
        {
            set
            {
                _writeCompression = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _writeCompression;
            }
        }
        #endregion

        #region timeFormat
        TimeFormatEnum _timeFormat;
        [global::System.ComponentModel.Category("Data Writing")]
        [global::System.ComponentModel.Description("Choice of format of the naming of the time directories.")]
        public TimeFormatEnum timeFormat
        {
            set
            {
                _timeFormat = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _timeFormat;
            }
        }
        #endregion

        #region timePrecision
        int _timePrecision;
        [global::System.ComponentModel.Category("Data Writing")]
        [global::System.ComponentModel.Description("Integer used in conjunction with timeFormat described above, 6† by default")]
        public int timePrecision
        {
            set
            {
                _timePrecision = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _timePrecision;
            }
        }
        #endregion

        #region runTimeModifiable
        bool _runTimeModifiable;
        [global::System.ComponentModel.Category("Data Reading")]
        [global::System.ComponentModel.Description("yes/no switch for whether dictionaries, e.g.controlDict, are re-read by OpenFOAM at the beginning of each time step.")]
        public bool runTimeModifiable
        {
            set
            {
                _runTimeModifiable = value;
                NotifyPropertyChanged("ExportText");
            }
            get
            {
                return _runTimeModifiable;
            }
        }
        #endregion

        #region constructor
        /// <summary>
        /// Defaults go through the property setters. No handler can be attached yet, so the
        /// ExportText notices raised here reach no one.
        /// </summary>
        public Control()
        {
            #region set default values

            application = "icoFoam";
            startFrom = StartFromEnum.startTime;
            startTime = 0;
            stopAt = StopAtEnum.endTime;
            endTime = 0.5f;
            deltaT = 0.005f;
            writeControl = WriteControlEnum.timeStep;
            writeInterval = 20;
            purgeWrite = 0;
            writeFormat = WriteFormatEnum.ascii;
            writePrecision = 6;
            writeCompression = WriteCompressionEnum.uncompressed;
            timeFormat = TimeFormatEnum.general;
            timePrecision = 6;
            runTimeModifiable = true;

            #endregion
        }


        #endregion

        /// <summary>
        /// Hidden from a property editor because it is derived output, not an editable setting.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        public string PreviewText
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                // Each key is padded to 15 characters and then followed by one space. For example,
                // "application" becomes the key, four pad spaces, one space, the name and a
                // semicolon.
                sb.AppendLine("application".PadRight(15) + " " + application + ";");
                sb.AppendLine();
                sb.AppendLine("startFrom".PadRight(15) + " " + startFrom.ToString() + ";");
                sb.AppendLine();
                // The invariant culture keeps the decimal separator a period, as the file format
                // expects, even under cultures that use a comma.
                sb.AppendLine("startTime".PadRight(15) + " " + startTime.ToString(global::System.Globalization.CultureInfo.InvariantCulture) + ";");
                sb.AppendLine();
                sb.AppendLine("stopAt".PadRight(15) + " " + stopAt.ToString() + ";");
                sb.AppendLine();
                sb.AppendLine("endTime".PadRight(15) + " " + endTime.ToString(global::System.Globalization.CultureInfo.InvariantCulture) + ";");
                sb.AppendLine();
                sb.AppendLine("deltaT".PadRight(15) + " " + deltaT.ToString(global::System.Globalization.CultureInfo.InvariantCulture) + ";");
                sb.AppendLine();
                sb.AppendLine("writeControl".PadRight(15) + " " + writeControl.ToString() + ";");
                sb.AppendLine();
                sb.AppendLine("writeInterval".PadRight(15) + " " + writeInterval.ToString(global::System.Globalization.CultureInfo.InvariantCulture) + ";");
                sb.AppendLine();
                sb.AppendLine("purgeWrite".PadRight(15) + " " + purgeWrite.ToString(global::System.Globalization.CultureInfo.InvariantCulture) + ";");
                sb.AppendLine();
                sb.AppendLine("writeFormat".PadRight(15) + " " + writeFormat.ToString() + ";");
                sb.AppendLine();
                sb.AppendLine("writePrecision".PadRight(15) + " " + writePrecision.ToString(global::System.Globalization.CultureInfo.InvariantCulture) + ";");
                sb.AppendLine();
                // PadRight never truncates, so the 16-character "writeCompression" and the
                // 17-character "runTimeModifiable" keys get only the single literal space before
                // their values.
                sb.AppendLine("writeCompression".PadRight(15) + " " + writeCompression.ToString() + ";");
                sb.AppendLine();
                sb.AppendLine("timeFormat".PadRight(15) + " " + timeFormat.ToString() + ";");
                sb.AppendLine();
                sb.AppendLine("timePrecision".PadRight(15) + " " + timePrecision.ToString(global::System.Globalization.CultureInfo.InvariantCulture) + ";");
                sb.AppendLine();
                sb.AppendLine("runTimeModifiable".PadRight(15) + " " + runTimeModifiable.ToString().ToLowerInvariant() + ";");

                return sb.ToString();
            }
        }

        /// <summary>
        /// Full file text: the filled-in header template, a blank line, then the PreviewText body.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        public string ExportText
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                var text =
                @"/*--------------------------------*- C++ -*----------------------------------*\
| =========                 |                                                 |
| \\      /  F ield         | OpenFOAM: The Open Source CFD Toolbox           |
|  \\    /   O peration     | Version:  2.3.x                                 |
|   \\  /    A nd           | Web:      www.OpenFOAM.org                      |
|    \\/     M anipulation  |                                                 |
|                                                                             |
/*--------------------------------------------------------------------------*\|
| Fantastic Mesh Generator  | Web:  http://fantasticmesh.example              |
| Copyright 2011-2015       | All Rights Reserved for Calletro Telrolio             |
|                           | mailto://Calletro.Telrolio@SelnoVia.example     |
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
";
                // The location is wrapped in double quotes so the header reads location "system".
                // The class and object are inserted bare.
                text = text.Replace("[[location]]", "\"" + "system" + "\"");
                text = text.Replace("[[class]]", "dictionary");
                text = text.Replace("[[object]]", "controlDict");

                // The template already ends with a newline, so AppendLine and the following empty
                // AppendLine leave blank lines before the body.
                sb.AppendLine(text);
                sb.AppendLine();
                sb.AppendLine(PreviewText);

                return sb.ToString();

            }
        }
    }
}
