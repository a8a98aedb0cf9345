using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;





namespace FantasticFoam
{
    /// <inheritdoc cref="object" />
    /// <inheritdoc cref="INotifyPropertyChanged" />
    /// <summary>
    /// User can write using the above nested skeleton.
    /// This class represent one item which can hold 4 data
    /// </summary>
    public class FoamDictionaryItem : IEquatable<FoamDictionaryItem> , INotifyPropertyChanged
    {
        /// <summary>
        /// The parent folder for this item 
        /// </summary>
        public FoamDictionaryFolder Parent;



        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public void NotifyPropertyChanged(string propertyName)
        {
            // A fresh event argument is built per call; nothing is raised when no one is
            // listening.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Each FoamDict item has its own ID
        /// </summary>
        public Guid InternalID { get => _InternalID; }
        private Guid _InternalID = Guid.NewGuid();


        /// <summary>
        /// Gets a value indicating whether this item is fixed (i.e. name can not change).
        /// </summary>
        public bool Fixed { get => _Fixed; }
        private readonly bool _Fixed = false;






        /// <summary>
        /// Data values
        /// </summary>
        private List<string> _Data = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FoamDictionaryItem" /> class.
        /// </summary>
        public FoamDictionaryItem()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="FoamDictionaryItem" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public FoamDictionaryItem(string name)
        {
            this._Name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FoamDictionaryItem" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="isFixed">Indicates if the item can not be removed or changed.</param>
        public FoamDictionaryItem(string name,bool isFixed)
        {
            this._Name = name;
            this._Fixed = isFixed;
        }
               

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                // Renaming a fixed item is ignored without an error.
                if (!Fixed)
                {
                    this._Name = value; NotifyPropertyChanged("PreviewText"); NotifyPropertyChanged("ExportText");
                    NotifyParents("PreviewText");
                    NotifyParents("ExportText");
                }
            }
        }
        /// <summary>
        /// Inherits this property changed to parents.
        /// </summary>
        /// <param name="ss">The SS.</param>
        protected void NotifyParents(string ss)
        {
            // Walks from the direct parent up to the root so every enclosing folder's preview
            // refreshes; the item itself is not notified here.
            FoamDictionaryFolder rootParent = Parent;

            while(rootParent != null)
            {
                rootParent.NotifyPropertyChanged(ss);
                rootParent = rootParent.Parent;
            }
        }

        /// <summary>
        /// Gets the data entries.
        /// </summary>
        /// <value>The data.</value>
        [Browsable(false)]
        public List<string> Data
        {
            get
            {
                return this._Data;
            }

        }

        /// <summary>
        /// Read the data at given column.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>System.String.</returns>
        public string GetData(int column)
        {
            // Reading past the stored columns returns an empty string instead of throwing.
            if (this._Data.Count > column)
                return this._Data[column];
            else
                return string.Empty;
        }

        /// <summary>
        /// Sets the data at provided column. and netify any parent about the change.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="value">The value.</param>
        public void SetData(int column, string value)
        {
            if (this._Data.Count > column)
                this._Data[column] = value;
            else
            {
                // Missing columns before the target are padded with empty strings, so setting
                // column 3 on an empty list gives four entries, the first three empty.
                while (column > _Data.Count - 1)
                {
                    _Data.Add(string.Empty);
                }
                this._Data[column] = value;
            }

            //notify changes:
            NotifyParents("PreviewText");
            NotifyParents("ExportText");

        }

        /// <summary>
        /// Gets or sets the value first column.
        /// </summary>
        public string Value_1
        {
            // Value_1 to Value_4 map to columns 0 to 3; Data may hold more entries, and all of
            // them are written to the preview.
            get { return GetData(0); }
            set { SetData(0, value); }
        }

        /// <summary>
        /// Gets or sets the value second column.
        /// </summary>
        public string Value_2
        {
            get { return GetData(1); }
            set { SetData(1, value); }
        }

        /// <summary>
        /// Gets or sets the value third column.
        /// </summary>
        public string Value_3
        {
            get { return GetData(2); }
            set { SetData(2, value); }
        }
        /// <summary>
        /// Gets or sets the value forth column.
        /// </summary>
        public string Value_4
        {
            get { return GetData(3); }
            set { SetData(3, value); }
        }


        /// <summary>
        /// Gets nesting level. This is used to align the text better.
        /// </summary>
        public int NestingLevelCount
        {
            get
            {
                // The level is computed once and cached, so it stays stale if the item is later
                // moved to a different parent or removed.
                if (!_NestingLevelCount.HasValue)
                {
                    int level = 0;
                    FoamDictionaryFolder r = Parent;
                    while (r != null)
                    {
                        level++;
                        r = r.Parent;
                    }

                    _NestingLevelCount = level;
                }

                return _NestingLevelCount.Value;
            }
        }



        private int? _NestingLevelCount = null;

        /// <summary>
        /// This will maintain the actual name without '$' sign.The name as should appear on C++ OpenFoam Dictionary.
        /// </summary>
        private string _Name;
        ///<summary>
        ///The text represents this item in C++ foam dict.
        ///</summary>
        ///<value>The preview text.</value>
        [Browsable(false)]
        public virtual string PreviewText
        {
            get
            {
                global::System.Text.StringBuilder ss = new global::System.Text.StringBuilder();

                // The "[No Name]" placeholder keeps the column layout when the name is empty.
                if (string.IsNullOrEmpty(_Name)) 
                    ss.Append("[No Name]".PadRight(15));
                else
                    ss.Append(Name.PadRight(15));


                foreach (string item in this._Data)
                {
                    // Each value is preceded by one space, and an empty value still adds its
                    // space.
                    ss.Append(' ');
                    ss.Append(item);
                }

                ss.Append(';');

                return ss.ToString();
            }
        }



        ///<summary>
        ///Returns a text ready to write to file. Including head etc.
        ///</summary>
        ///<value>The export text.</value>
        public virtual string ExportText
        {
            get
            {
                return PreviewText;
            }
        }






        /// <inheritdoc />
        public bool Equals(FoamDictionaryItem other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            // An item whose own name is non-empty is still never equal to an item with no name,
            // and an item with no name can still equal a named one; the compare ignores case.
            if (String.IsNullOrEmpty(other._Name)) return false;

            if (string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }
    }
}
