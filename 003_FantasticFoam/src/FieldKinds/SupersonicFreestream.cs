using FantasticFoam.Attributes;
using System.Text;

namespace FantasticFoam.FieldKinds
{
    /// <summary>
    /// Supersonic freestream condition. Only value gets " uniform "; UInf and value get rank-based
    /// parentheses; pInf, TInf and gamma are written verbatim.
    /// </summary>
    [FieldNumericalKind("supersonicFreestream")]
    public class SupersonicFreestream : FieldNumericalKind
    {
        string _pInf;
        /// <summary>
        /// p∞ (freestream pressure, static value);
        /// </summary>
        public string pInf
        {
            get { return _pInf; }
            set
            {
                _pInf = value;
                // Notifies ExportText so bound views refresh the exported block.
                NotifyPropertyChanged(nameof(ExportText));
            }
        }
        string _TInf;
        /// <summary>
        /// T∞ (temperature);
        /// </summary>
        public string TInf
        {
            get { return _TInf; }
            set
            {
                _TInf = value;
                NotifyPropertyChanged(nameof(ExportText));
            }
        }
        string _UInf;
        /// <summary>
        /// U∞ (freestream velocity);
        /// </summary>
        public string UInf
        {
            get { return _UInf; }
            set
            {
                _UInf = value;
                NotifyPropertyChanged(nameof(ExportText));
            }
        }
        string _gamma;
        /// <summary>
        /// γ (specific heat ratio);
        /// <para>
        /// gamma: γ (specific heat ratio); 
        /// </para>
        /// </summary>
        public string gamma
        {
            get { return _gamma; }
            set
            {
                _gamma = value;
                NotifyPropertyChanged(nameof(ExportText));
            }
        }
        string _value;
        /// <summary>
        /// single value used to initialize the value on internal first, e.g., uniform (0 0 0) to initialize a velocity field.
        /// <para>
        /// value: single value used to initialize the value on internal first, e.g., uniform (0 0 0) to initialize a velocity field.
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
        /// Output order is fixed: type, pInf, TInf, UInf, gamma, value. Empty entries are skipped.
        /// </summary>
        public override string ExportText
        {
            get
            {
                var sb = new StringBuilder();
                sb.AppendLine(base.ExportText);
                // No space is added between the padded key and the value here, unlike the uniform
                // entries, so a 4-letter key runs into its value after the 15-character pad.
                if (!string.IsNullOrEmpty(pInf)) sb.AppendLine("pInf".PadRight(15) + pInf + ";");
                if (!string.IsNullOrEmpty(TInf)) sb.AppendLine("TInf".PadRight(15) + TInf + ";");
                // For a vector field, UInf "600 0 0" is written as "(600 0 0);".
                if (!string.IsNullOrEmpty(UInf)) sb.AppendLine("UInf".PadRight(15) + " " + DecorateValue(UInf) + ";");
                if (!string.IsNullOrEmpty(gamma)) sb.AppendLine("gamma".PadRight(15) + gamma + ";");
                if (!string.IsNullOrEmpty(value)) sb.AppendLine("value".PadRight(15) + " uniform " + DecorateValue(value) + ";");
                return sb.ToString();
            }
        }

    }
}
