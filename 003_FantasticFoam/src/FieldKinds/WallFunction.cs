using FantasticFoam.Attributes;
using System.Text;

namespace FantasticFoam.FieldKinds
{
    /// <summary>
    /// Base for wall-function kinds. Its derived classes differ only in the kind name their
    /// attribute sets, which becomes the "type" line of the export.
    /// </summary>
    public class WallFunction : FieldNumericalKind
    {
        string _Cmu;
        /// <summary>
        /// Cμ (empirical constant defined in the turbulence model itself).
        /// <para>
        /// Cmu: Cμ (empirical constant defined in the turbulence model itself). 
        /// </para>
        /// </summary>
        public string Cmu
        {
            get { return _Cmu; }
            set
            {
                _Cmu = value;
                // Every setter raises the change for ExportText, not for itself, so listeners
                // re-read the whole exported block after any edit.
                NotifyPropertyChanged(nameof(ExportText));
            }
        }
        string _kappa;
        /// <summary>
        /// κ (empirical constant defined in the turbulence model itself).
        /// <para>
        /// kappa: κ (empirical constant defined in the turbulence model itself). 
        /// </para>
        /// </summary>
        public string kappa
        {
            get { return _kappa; }
            set
            {
                _kappa = value;
                NotifyPropertyChanged(nameof(ExportText));
            }
        }
        string _E;
        /// <summary>
        /// E (empirical constant defined in the turbulence model itself).
        /// <para>
        /// E: E (empirical constant defined in the turbulence model itself). 
        /// </para>
        /// </summary>
        public string E
        {
            get { return _E; }
            set
            {
                _E = value;
                NotifyPropertyChanged(nameof(ExportText));
            }
        }
        string _value;
        /// <summary>
        /// ν (kinematic viscosity).
        /// <para>
        /// value: ν (kinematic viscosity). 
        /// </para>
        /// </summary>
        public string value
        {
            get { return _value; }
            set
            {
                _value = value;
                NotifyPropertyChanged(nameof(ExportText));
            }
        }

        /// <summary>
        /// Each entry is written only when its text is non-empty, so a blank or null setting drops
        /// the line rather than emitting an empty value.
        /// </summary>
        public override string ExportText
        {
            get
            {
                var sb = new StringBuilder();
                // The "type" line always comes first. AppendLine adds a line break after the base
                // text and after each entry.
                sb.AppendLine(base.ExportText);
                // Keys are padded to 15 characters, then " uniform " follows. With a vector-ranked
                // field, a Cmu of "0.09" would be written wrapped in parentheses, as "(0.09)".
                if (!string.IsNullOrEmpty(Cmu)) sb.AppendLine("Cmu".PadRight(15) + " uniform " + DecorateValue(Cmu) + ";");
                if (!string.IsNullOrEmpty(kappa)) sb.AppendLine("kappa".PadRight(15) + " uniform " + DecorateValue(kappa) + ";");
                if (!string.IsNullOrEmpty(E)) sb.AppendLine("E".PadRight(15) + " uniform " + DecorateValue(E) + ";");
                if (!string.IsNullOrEmpty(value)) sb.AppendLine("value".PadRight(15) + " uniform " + DecorateValue(value) + ";");
                return sb.ToString();
            }
        }
    }

}
