using FantasticFoam.Attributes;
using System.Text;

namespace FantasticFoam.FieldKinds
{
    /// <summary>
    /// Wave-transmissive condition. Every entry except value is written as raw text, with no "
    /// uniform " and no parentheses.
    /// </summary>
    [FieldNumericalKind("waveTransmissive")]
    public class WaveTransmissive : FieldNumericalKind
    {
        string _field;
        /// <summary>
        /// p or U  the field to be read from the database.
        /// <para>
        /// field: p or U  the field to be read from the database.
        /// </para>
        /// </summary>
        public string field
        {
            get { return _field; }
            set
            {
                _field = value;
                // Each setter notifies ExportText rather than its own name.
                NotifyPropertyChanged(nameof(ExportText));
            }
        }
        string _phi;
        /// <summary>
        /// φ (is the flux at the face).
        /// <para>
        /// phi: φ (is the flux at the face). 
        /// </para>
        /// </summary>
        public string phi
        {
            get { return _phi; }
            set
            {
                _phi = value;
                NotifyPropertyChanged(nameof(ExportText));
            }
        }
        string _rho;
        /// <summary>
        /// ρ : name of density field.
        /// <para>
        /// rho: that can either be rhoInf which is a freestream value, 
        /// </para>
        /// <para>
        /// rho: ρ : name of density field.
        /// </para>
        /// </summary>
        public string rho
        {
            get { return _rho; }
            set
            {
                _rho = value;
                NotifyPropertyChanged(nameof(ExportText));
            }
        }
        string _psi;
        /// <summary>
        /// ψ : name of text field. 
        /// <para>
        /// psi: that can either be psiInf which is a freestream value, 
        /// </para>
        /// <para>
        /// psi: ψ : name of text field. 
        /// </para>
        /// </summary>
        public string psi
        {
            get { return _psi; }
            set
            {
                _psi = value;
                NotifyPropertyChanged(nameof(ExportText));
            }
        }
        string _gamma;
        /// <summary>
        /// γ : ratio of specific heats, e.g., γ = Cp/Cv.
        /// <para>
        /// gamma: that can either be gammaInf which is a freestream value, 
        /// </para>
        /// <para>
        /// gamma: γ : ratio of specific heats, e.g., γ = Cp/Cv.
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
        string _fieldInf;
        /// <summary>
        /// fieldInf : free-stream value of the field.
        /// <para>
        /// fieldInf: free-stream value of the field. 
        /// </para>
        /// </summary>
        public string fieldInf
        {
            get { return _fieldInf; }
            set
            {
                _fieldInf = value;
                NotifyPropertyChanged(nameof(ExportText));
            }
        }
        string _lInf;
        /// <summary>
        /// lInf : distance to far-field boundary.
        /// <para>
        /// lInf: distance to far-field boundary. 
        /// </para>
        /// </summary>
        public string lInf
        {
            get { return _lInf; }
            set
            {
                _lInf = value;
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
        /// Order is fixed: type, field, phi, rho, psi, gamma, fieldInf, lInf, value. Any null or
        /// empty entry is omitted.
        /// </summary>
        public override string ExportText
        {
            get
            {
                var sb = new StringBuilder();
                sb.AppendLine(base.ExportText);
                if (!string.IsNullOrEmpty(field)) sb.AppendLine("field".PadRight(15) + field + ";");
                if (!string.IsNullOrEmpty(phi)) sb.AppendLine("phi".PadRight(15) + phi + ";");
                if (!string.IsNullOrEmpty(rho)) sb.AppendLine("rho".PadRight(15) + rho + ";");
                if (!string.IsNullOrEmpty(psi)) sb.AppendLine("psi".PadRight(15) + psi + ";");
                if (!string.IsNullOrEmpty(gamma)) sb.AppendLine("gamma".PadRight(15) + gamma + ";");
                // fieldInf is written verbatim, so a vector freestream value must already carry
                // its own parentheses.
                if (!string.IsNullOrEmpty(fieldInf)) sb.AppendLine("fieldInf".PadRight(15) + fieldInf + ";");
                if (!string.IsNullOrEmpty(lInf)) sb.AppendLine("lInf".PadRight(15) + lInf + ";");
                // Only value is decorated. For a vector field, "0 0 0" becomes "uniform (0 0 0);".
                if (!string.IsNullOrEmpty(value)) sb.AppendLine("value".PadRight(15) + " uniform " + DecorateValue(value) + ";");
                return sb.ToString();
            }
        }

    }
}
