/*
 * Base for boundary and internal fields. It keeps a dictionary from FieldProperty to the
 * FieldNumericalKind chosen for it, plus a current property that selects which entry the editing
 * properties act on. Setting CurrentFieldProperty raises notices for the dependent current-*
 * properties. Setting CurrentNumericalFieldType creates a new kind, stores it under the current
 * property and forwards its changes as CurrentFieldExportText notices. CurrentNumericalField reads
 * and writes through the indexer, so the current property must be set first.
 */
using FantasticFoam.FieldKinds;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace FantasticFoam.FlowFields
{
    public abstract class FlowField : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region FlowFieldNumericalProperties
        public Dictionary<FieldProperty, FieldNumericalKind> FlowFieldNumericalProperties
        {
            get { return _FlowFieldNumericalProperties; }
        }
        public FieldNumericalKind this[FieldProperty fp]
        {
            get
            {
                // A null key returns null here instead of reaching the dictionary. A property with
                // no kind stored also returns null.
                if (fp == null)
                    return null;

                FieldNumericalKind v;

                if (_FlowFieldNumericalProperties.TryGetValue(fp, out v))
                    return v;

                return null;
            }
            set
            {
                _FlowFieldNumericalProperties[fp] = value;
            }
        }

        public FieldNumericalKind this[string name]
        {
            get
            {
                // Finds the key by a linear scan on FieldProperty.Name. If several keys share a
                // name, the first in enumeration order wins. No match returns null.
                var fp = _FlowFieldNumericalProperties.Keys.FirstOrDefault(x => x.Name == name);
                if (fp != null)
                    return _FlowFieldNumericalProperties[fp];
                return null;
            }
        }
        #endregion
        #region CurrentFieldProperty

        FieldProperty _CurrentFieldProperty;
        public virtual FieldProperty CurrentFieldProperty
        {
            set
            {
                _CurrentFieldProperty = value;
                // Every one of these four properties reads through the current property, so each
                // needs its own notice after a switch.
                NotifyPropertyChanged("CurrentNumericalField");
                NotifyPropertyChanged("CurrentFieldPropertyName");
                NotifyPropertyChanged("CurrentFieldExportText");
                NotifyPropertyChanged("CurrentNumericalFieldType");
            }
            get
            {
                return _CurrentFieldProperty;
            }
        }
        #endregion

        #region CurrentNumericalFieldType
        public Type CurrentNumericalFieldType
        {
            set
            {
                // Without a current property there is no key to store under, so the assignment is
                // ignored and no notice is raised.
                if (_CurrentFieldProperty != null)
                {
                    if (value == null)
                    {
                        // A null type keeps the key in the dictionary but stores null as its kind.
                        CurrentNumericalField = null;
                    }
                    else
                    {
                        // value must be a FieldNumericalKind subclass with a public parameterless
                        // constructor; otherwise CreateInstance or the cast throws.
                        var o = (FieldNumericalKind)Activator.CreateInstance(value);

                        // Edits to the new kind's own properties surface here as
                        // CurrentFieldExportText notices, so a bound preview refreshes.
                        o.PropertyChanged += (s, e) =>
                        {
                            NotifyPropertyChanged("CurrentFieldExportText");
                        };

                        CurrentNumericalField = o;
                        // The getter reads back through the dictionary, so this line relies on the
                        // store above having run first.
                        CurrentNumericalField.BoundedFieldProperty = _CurrentFieldProperty;
                    }
                    NotifyPropertyChanged("CurrentNumericalField");
                    NotifyPropertyChanged("CurrentNumericalFieldType");
                }
            }
            get
            {
                // This reports the runtime subclass, e.g. Calculated rather than FixedValue.
                if (CurrentNumericalField != null)
                    return CurrentNumericalField.GetType();
                return null;
            }
        }
        #endregion

        #region CurrentNumericalField
        public FieldNumericalKind CurrentNumericalField
        {
            set
            {                
                this[CurrentFieldProperty] = value;
            }
            get
            {
                return this[CurrentFieldProperty];
            }            
        }
        #endregion
        #region CurrentFieldPropertyName
        public string CurrentFieldPropertyName
        {
            get
            {
                if (CurrentFieldProperty == null)
                    return string.Empty;

                return CurrentFieldProperty.Name;
            }
        }
        #endregion
        #region CurrentFieldExportText

        public virtual string CurrentFieldExportText
        {
            get
            {
                // Returns an empty string rather than null when no kind is stored, so a bound text
                // control shows nothing.
                if (CurrentNumericalField == null)
                    return string.Empty;

                return CurrentNumericalField.ExportText;
            }
        }
        #endregion

        public virtual string GetExportPreview(FieldProperty fp)
        {
            // Returns empty for a null fp or one with no kind. InternalField replaces this method
            // with its own internalField line.
            if (this[fp] != null)
                return this[fp].ExportText;

            return string.Empty;
        }

        #region DataMembers

        /// <summary>
        /// The public FlowFieldNumericalProperties getter returns this same instance, so
        /// InternalField and other callers add entries to it directly.
        /// </summary>
        protected Dictionary<FieldProperty, FieldNumericalKind> _FlowFieldNumericalProperties = new Dictionary<FieldProperty, FieldNumericalKind>();

        #endregion

    }
}
