using System.Text;

using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Collections.Specialized;

using System;
using System.Linq;









namespace FantasticFoam
{
    /// <summary>
    /// A dictionary (normally, but nothing to prevent the user from adding them as just group) folder with sub-folder etc.
    /// Property sheets binds to this class
    /// </summary>
    public class FoamDictionaryFolder : FoamDictionaryItem
    {
        /// <summary>
        /// The file header
        /// </summary>
        public const string FileHead = @"/*--------------------------------*- C++ -*----------------------------------*\
| =========                 |                                                 |
| \\      /  F ield         | OpenFOAM: The Open Source CFD Toolbox           |
|  \\    /   O peration     | Version:  2.3.x                                 |
|   \\  /    A nd           | Web:      www.OpenFOAM.org                      |
|    \\/     M anipulation  |                                                 |
|                                                                             |
/*--------------------------------------------------------------------------*\|
| Fantastic Mesh Generator  | Web:  http://fantasticmesh.example              |
| Copyright 2011-2015       | All Rights Reserved for Jane Doe                |
|                           | mailto://Jane.Doe@mail.example                  |
\*---------------------------------------------------------------------------*/
";


        /// <summary>
        /// The file header part 2
        /// </summary>
        public const string FileHeader = @"/*--------------------------------*- C++ -*----------------------------------*\
| =========                 |                                                 |
| \\      /  F ield         | OpenFOAM: The Open Source CFD Toolbox           |
|  \\    /   O peration     | Version:  2.3.x                                 |
|   \\  /    A nd           | Web:      www.OpenFOAM.org                      |
|    \\/     M anipulation  |                                                 |
|                                                                             |
/*--------------------------------------------------------------------------*\|
| Fantastic Mesh Generator  | Web:  http://fantasticmesh.example              |
| Copyright 2011-2015       | All Rights Reserved for Jane Doe                |
|                           | mailto://Jane.Doe@mail.example                  |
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

        /// <summary>
        /// Gets the foam header.
        /// </summary>
        /// <param name="class">The class.</param>
        /// <param name="location">The location.</param>
        /// <param name="object">The object.</param>
        /// <returns>System.String.</returns>
        public static string GetFoamHeader(string @class, string location, string @object)
        {
            // Class and location are wrapped in double quotes in the header, while the object name
            // is inserted bare.
            string h = FileHeader.Replace("[[class]]", @"""" + @class + @"""");

            h = h.Replace("[[location]]", @"""" + location + @"""");
            h = h.Replace("[[object]]", @object);
            return h;
        }


        /// <summary>
        /// Gets the normal items, basically these are all folder/group except sub folders <see cref="FolderItems" />
        /// </summary>
        public ObservableCollection<FoamDictionaryItem> NormalItems
        {
            get { return this._NormalItems; }
        }


        /// <summary>
        /// Gets the folder items, only subfolders
        /// </summary>
        public  ObservableCollection<FoamDictionaryFolder> FolderItems
        {
            get { return this._SubFolders; }
        }


        /// <summary>
        /// Gets or sets the export location.
        /// </summary>
        /// <value>The location.</value>
        public string Location
        {
            get
            {
                // An empty or null location is inherited from the nearest ancestor that has one;
                // at the root it stays empty.
                if (string.IsNullOrEmpty(_Location))
                {
                    
                    if (Parent!=null)
                        return Parent.Location;
                }

                return _Location;

            }
            set
            {
                _Location = value;
            }
        }

        private string _Location;


        /// <summary>
        /// Gets or sets name suffix (i.e. _1 etc.)
        /// </summary>
        public string NameSuffix
        {
            get
            {
                // The suffix is inherited the same way, so every folder below a suffixed folder
                // exports with that suffix unless it sets its own.
                if (string.IsNullOrEmpty(_NameSuffix))
                {

                    if (Parent != null)
                        return Parent.NameSuffix;
                }

                return _NameSuffix;
            }
            set
            {
                _NameSuffix = value;
            }
        }
        private string _NameSuffix;

        /// <summary>
        /// Gets the complete name.
        /// </summary>
        public string CompleteName
        {
            get
            {
                // For example, name "p" with inherited suffix "_1" gives "p_1".
                return Name + NameSuffix;
            }

        }

        /// <summary>
        /// Gets or sets the file class.
        /// </summary>
        public string FileClass
        {
            get
            {
                // The file class falls back to the parent's class when it is not set locally.
                if (string.IsNullOrEmpty(_FileClass))
                {

                    if (Parent != null)
                        return Parent.FileClass;
                }

                return _FileClass;
            }
            set
            {
                _FileClass = value;
            }
        }
        private string _FileClass;



        private ObservableCollection<FoamDictionaryItem> _NormalItems = new ObservableCollection<FoamDictionaryItem>();

        private ObservableCollection<FoamDictionaryFolder> _SubFolders = new ObservableCollection<FoamDictionaryFolder>();

        /// <summary>
        /// This constructor leaves the collection handler unattached, so items added directly to
        /// NormalItems get no parent and raise no change notices.
        /// </summary>
        public FoamDictionaryFolder()
        {

        }

        public FoamDictionaryFolder(string name) : base(name)
        {
            // Any change to NormalItems, including items added straight to the collection,
            // re-parents every item and refreshes the preview and export text up the tree.
            _NormalItems.CollectionChanged += _NormalItems_CollectionChanged;
        }

        public FoamDictionaryFolder(string name, bool isFixed) : base(name, isFixed)
        {
            _NormalItems.CollectionChanged += _NormalItems_CollectionChanged;           
        }

        private void _NormalItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every item is re-parented on each change because the event does not say which items
            // were added by other routes.
            foreach (var sss in _NormalItems)
                sss.Parent = this;


            NotifyPropertyChanged("PreviewText");
            NotifyParents("PreviewText");

            NotifyPropertyChanged("ExportText");
            NotifyParents("ExportText");
        }



        

        /// <summary>
        /// Adds the item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void AddItem(FoamDictionaryItem item)
        {
            
            // The parent is set before the add, so the collection handler and any listener already
            // see a parented item.
            item.Parent = this;
            _NormalItems.Add(item);

            NotifyPropertyChanged("PreviewText");
            NotifyParents("PreviewText");
        }

        /// <summary>
        /// Adds the folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        public void AddFolder(FoamDictionaryFolder folder)
        {
         
            folder.Parent = this;
             // Subfolders live in a separate collection with no change handler, so adding folders
             // through AddFolder is what sets the parent and raises the notices.
             _SubFolders.Add(folder);

            NotifyPropertyChanged("PreviewText");
            NotifyPropertyChanged("FolderItems");

            NotifyParents("PreviewText");
            NotifyParents("FolderItems");
        }

        /// <summary>
        /// Adds the item.
        /// </summary>
        /// <param name="name">The name.</param>
        public void AddItem(string name)
        {
            
            var t = new FoamDictionaryItem(name);

            
            AddItem(t);
        }

        /// <summary>
        /// Adds the item.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="dataEntries">The data entries.</param>
        public void AddItem(string name, params string[] dataEntries)
        {
            FoamDictionaryItem t = new FoamDictionaryItem(name);
            // The entries are copied into Data in order, so the first string becomes Value_1.
            t.Data.AddRange(dataEntries);

            AddItem(t);        
        }

        /// <summary>
        /// Adds the fixed item.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="dataEntries">The data entries.</param>
        public void AddFixedItem(string name, params string[] dataEntries)
        {
            FoamDictionaryItem t = new FoamDictionaryItem(name,true);
            t.Data.AddRange(dataEntries);

            AddItem(t);
        }

        /// <summary>
        /// Adds the folder.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>FoamDictionaryFolder.</returns>
        public FoamDictionaryFolder AddFolder(string name)
        {
            FoamDictionaryFolder f = new FoamDictionaryFolder(name);



            AddFolder(f);

            return f;
        }

        /// <summary>
        /// Adds the fixed folder.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>FoamDictionaryFolder.</returns>
        public FoamDictionaryFolder AddFixedFolder(string name)
        {
            FoamDictionaryFolder f = new FoamDictionaryFolder(name, true);


            AddFolder(f);

            return f;
        }



        /// <summary>
        /// Deletes the specified folder from folder items, only folders can be deleted.
        /// </summary>
        /// <param name="f">The folder to be deleted.</param>
        public void Delete(FoamDictionaryFolder f)
        {

            // Fixed folders are silently kept; nothing is thrown and no notice is raised.
            if (!f.Fixed)
            {
                _SubFolders.Remove(f);
                // The parent link is cleared so the removed folder no longer notifies this tree.
                f.Parent = null;
                NotifyPropertyChanged("PreviewText");
                NotifyPropertyChanged("ExportText");

                NotifyParents("FolderItems");
                NotifyParents("PreviewText");
                NotifyParents("ExportText");
            }
        }


        
        /// <inheritdoc />
        ///<summary>
        ///The text represents this item in C++ foam dict.
        ///</summary>
        public override string PreviewText
        {
            get
            {
                StringBuilder ss = new StringBuilder();

                // Plain entries are written before every subfolder, whatever order they were added
                // in.
                foreach (FoamDictionaryItem item in NormalItems)
                {                   
                    ss.AppendLine(item.PreviewText);                    
                }


                for (int i = 0; i < FolderItems.Count; i++)
                {
                    FoamDictionaryFolder folder = FolderItems[i];

                    ss.AppendLine(folder.Name);
                    ss.AppendLine("{");
                    // Nested content is indented four spaces per level through recursion, so the
                    // depth of the text follows the folder tree.
                    ss.Append(InternalTools.IndentSpaces(folder.PreviewText,4));
                    ss.AppendLine("}");

                    // A blank line separates subfolder blocks but is not added after the last one.
                    if (i < FolderItems.Count - 1) ss.AppendLine();
                }

                return ss.ToString();
            }
        }


        /// <inheritdoc />
        ///<summary>
        ///Returns a text ready to write to file. Including head etc.
        ///</summary>
        public override string ExportText
        {
            get
            {
                // Location may come from an ancestor, so this only throws when no folder up the
                // chain has one.
                if (string.IsNullOrEmpty(Location)) throw new Exception("Location property should be set before getting ExportText.");

                StringBuilder ss = new StringBuilder();

                string foamHeader = FileHeader.Replace("[[class]]", @"""" + FileClass+ @"""");

                foamHeader = foamHeader.Replace("[[location]]", @""""+Location + @"""");
                // The object name uses the inherited suffix, matching CompleteName.
                foamHeader = foamHeader.Replace("[[object]]", Name + NameSuffix);

                ss.AppendLine(foamHeader);
                ss.AppendLine();
                ss.AppendLine(PreviewText);





                return ss.ToString();
            }
        }
    }
}
