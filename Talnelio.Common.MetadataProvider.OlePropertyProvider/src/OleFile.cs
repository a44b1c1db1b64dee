namespace Talnelio.Common.MetadataProvider.OlePropertyProvider
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Reads property sets from a compound file through native handles, which Close releases in
    /// reverse order of opening: custom enum, property set, property set storage, storage.
    /// </summary>
    public class OleFile: BaseFile, IDisposable
    {
        // Define a const for the MaxSummaryItems value that the 
        // C++ code uses to initialize the array of summary data.
        private const Int32 MAX_SUMMARYPROPERTIES = 25;

        private bool disposed = false;

        private bool _bIsOpen;

        // DLL exported function wrappers
        
        // Call GetIStorage 
        [DllImport("Talnelio.Common.MetadataProvider.TzOlePropertyReader.dll",
           CharSet = CharSet.Unicode)]
        private static extern IntPtr GetIStorage([In] String filename);

        // Call GetIPropertySetStorage 
        [DllImport("Talnelio.Common.MetadataProvider.TzOlePropertyReader.dll",
           CharSet = CharSet.Unicode)]
        private static extern IntPtr GetIPropertySetStorage([In] IntPtr pStorage);

        // Call CloseIPropertySetStorage 
        [DllImport("Talnelio.Common.MetadataProvider.TzOlePropertyReader.dll",
           CharSet = CharSet.Unicode)]
        private static extern Int64 CloseIPropertySetStorage([In] IntPtr pPropSetStg);

        // Call CloseIStorage 
        [DllImport("Talnelio.Common.MetadataProvider.TzOlePropertyReader.dll",
           CharSet = CharSet.Unicode)]
        private static extern Int64 CloseIStorage([In] IntPtr pStorage);

        // Call GetDsoBuiltInProperties 
        [DllImport("Talnelio.Common.MetadataProvider.TzOlePropertyReader.dll",
           CharSet = CharSet.Unicode)]
        private static extern Int64 GetDsoBuiltInProperties([In] IntPtr pPropSetStg,
            [In, Out]ref dsoSummaryProperties builtinProperties);

        // Call GetDsoSummaryProperties 
        [DllImport("Talnelio.Common.MetadataProvider.TzOlePropertyReader.dll",
           CharSet = CharSet.Unicode)]
        private static extern Int64 GetDsoSummaryProperties([In] IntPtr pPropSetStg,
            [In, Out]ref dsoSummaryProperties summaryProperties);

        // Call GetDsoCustomProperties 
        [DllImport("Talnelio.Common.MetadataProvider.TzOlePropertyReader.dll",
           CharSet = CharSet.Unicode)]
        private static extern Int64 GetDsoCustomProperties([In] IntPtr pPropSetStg,
            [In, Out]ref dsoSummaryProperties customProperties);

        // Call GetDsoPropertySet 
        [DllImport("Talnelio.Common.MetadataProvider.TzOlePropertyReader.dll",
           CharSet = CharSet.Unicode)]
        private static extern IntPtr GetDsoPropertySet([In] IntPtr pPropSetStg);

        // Call GetDsoCustomPropertyEnum 
        [DllImport("Talnelio.Common.MetadataProvider.TzOlePropertyReader.dll",
           CharSet = CharSet.Unicode)]
        private static extern IntPtr GetDsoCustomPropertyEnum([In] IntPtr pProperySet);

        // Call GetDsoNextCustomProperty 
        [DllImport("Talnelio.Common.MetadataProvider.TzOlePropertyReader.dll",
           CharSet = CharSet.Unicode)]
        private static extern Int64 GetDsoNextCustomProperty([In] IntPtr pProperySet,
                                [In] IntPtr pCustomProperyEnum, [In, Out]ref dsoSummaryProperty customProp);

        // Call CloseDsoCustomPropertyEnum 
        [DllImport("Talnelio.Common.MetadataProvider.TzOlePropertyReader.dll",
           CharSet = CharSet.Unicode)]
        private static extern Int64 CloseDsoCustomPropertyEnum([In] IntPtr pCustomProperyEnum);

        // Call CloseDsoPropertySet 
        [DllImport("Talnelio.Common.MetadataProvider.TzOlePropertyReader.dll",
           CharSet = CharSet.Unicode)]
        private static extern Int64 CloseDsoPropertySet([In] IntPtr pProperySet);
        
        // Define the possible dsoFileOpenOptions values that specify 
        // how the file is opened within the OpenDocument method. 
        public enum dsoFileOpenOptions
        {
            dsoOptionDefault = 0,
            dsoOptionOnlyOpenOLEFiles = 0x1,
            dsoOptionOpenReadOnlyIfNoWriteAccess = 0x2,
            dsoOptionDontAutoCreate = 0x4,
            dsoOptionUseMBCStringsForNewSets = 0x8
        }

        // Define a structure to hold information about summary properties.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct dsoSummaryProperty
        {
            /// <summary>
            /// Marshalled as a 4-byte integer, so the PropertyType values must agree with the
            /// native codes.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public PropertyType Type;
            [MarshalAs(UnmanagedType.LPWStr)]
            public String Name;
            [MarshalAs(UnmanagedType.LPWStr)]
            public String DisplayName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public String Value;
        }

        // Define a structure to hold the array of summary data.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct dsoSummaryProperties
        {
            [MarshalAs(UnmanagedType.I4)]
            public Int32 NoOfProperties;

            /// <summary>
            /// The native side fills a fixed block of MAX_SUMMARYPROPERTIES entries, so the array
            /// must stay by-value with this exact size for the layouts to match; NoOfProperties
            /// says how many are filled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SUMMARYPROPERTIES)]
            public dsoSummaryProperty[] Properties;
        }

        // Define locals for the 
        // IStorage and IPropertySetStorage interfaces 
        // obtained from the GetIStorage and 
        // GetIPropertySetStorage 
        private IntPtr m_pIStorage;
        private IntPtr m_pIPropertySetStorage;

        private IntPtr m_CustomPropertyEnum;
        private IntPtr m_PropertySet;

        // Define some constructors for the Ole Documents.
        public OleFile() : this(string.Empty)
        {
            
        }
        /// <summary>
        /// Opening the storage is left to Open; the flag is set here already, so RunProcess will
        /// not call Open on its own.
        /// </summary>
        public OleFile(string sFileName)
            : base(sFileName)
        {
            // DSO documents are always open when created since it's
            // necessary to have the file open in order to perform
            // any query
            _bIsOpen = true;
            _properties = new Dictionary<Property,object>();
        }

        // Initialize an array of the 
        // dsoSummaryProperty structures.
        private dsoSummaryProperties BuildInProperties()
        {
            dsoSummaryProperties iProps = new dsoSummaryProperties();
            GetDsoBuiltInProperties(m_pIPropertySetStorage, ref iProps);
            return iProps;
        }
 
        private dsoSummaryProperties SummaryProperties()
        {
            dsoSummaryProperties summaryProps = new dsoSummaryProperties();
            GetDsoSummaryProperties(m_pIPropertySetStorage, ref summaryProps);
            return summaryProps;
        }

        // Initialize an array of the 
        // dsoSummaryProperty structures.
        private dsoSummaryProperties CustomProperties()
        {
            dsoSummaryProperties customProps = new dsoSummaryProperties();
            GetDsoCustomProperties(m_pIPropertySetStorage, ref customProps);
            return customProps;
        }

        /// <summary>
        /// Always returns true, so the loop in RunProcess can end only through its own name check.
        /// </summary>
        private Boolean GetNextCustomProperty(ref dsoSummaryProperty customProperty)
        {
            GetDsoNextCustomProperty(m_PropertySet, m_CustomPropertyEnum,
                ref customProperty);
            return true;
        }

        protected override Exception GetTimeoutException()
        {
            return new TzOLEFileException("OLE was aborted on file '{0}'. Timeout expired.", _fileName);
        }

        #region Public Methods
        public bool IsOpen
        {
            get { return _bIsOpen; }
        }

        // Initialize the source and try to open the file.
        public bool Open()
        {
            return Open(_fileName);
        }

        /// <summary>
        /// Throws when the file is missing and returns false when no storage can be obtained. The
        /// property set storage pointer may still be zero after a true return, and RunProcess then
        /// reads nothing.
        /// </summary>
        public bool Open(string sFileName)
        {
            if (!File.Exists(sFileName))
                throw new FileNotFoundException(sFileName);
            
            // Calling Open twice overwrites the handles without closing the earlier ones.
            m_pIStorage = GetIStorage(sFileName);
            if (m_pIStorage != IntPtr.Zero)
            {

                m_pIPropertySetStorage =
                    GetIPropertySetStorage(m_pIStorage);
            }
            else
                return false;
            
            _bIsOpen = true;

          

            return true;
        }
        #endregion

        #region Overloaded Methods
        /// <summary>
        /// Any failure is stored in _exception rather than thrown, so the caller sees the error
        /// only through the base class.
        /// </summary>
        protected override void RunProcess()
        {
            try
            {
                // By now the file should have been opened, but in case is not,
                // we will try to do it so we can continue.
                if (!IsOpen)
                    Open();

                // Counter for the various loops
                Int32 i;
                // Check for valid Property Set Storage
                if (m_pIPropertySetStorage != IntPtr.Zero)
                {
                    // Read the built-in properties.
                    dsoSummaryProperties builtInProps = BuildInProperties();
                    dsoSummaryProperties summProps;

                    for (i = 0; i < builtInProps.NoOfProperties; i++)
                    {
                        PropertyType type = builtInProps.Properties[i].Type;

                        // Author names are forced to text whatever type the native side reports,
                        // so they are never parsed as another type.
                        if (string.Compare(builtInProps.Properties[i].Name, "author") == 0 ||
                            string.Compare(builtInProps.Properties[i].Name, "last author") == 0)
                            type = PropertyType.Text;

                        AddToPropList(builtInProps.Properties[i].Name, builtInProps.Properties[i].DisplayName,
                            type, builtInProps.Properties[i].Value, "DSO");
                    }

                    // Read the summary properties.
                    summProps = SummaryProperties();

                    // Summary entries are added to the same dictionary as the built-in ones, so a
                    // property already added with the same key makes Add throw and ends the whole
                    // run.
                    for (i = 0; i < summProps.NoOfProperties; i++)
                    {
                        AddToPropList(summProps.Properties[i].Name, summProps.Properties[i].DisplayName,
                            summProps.Properties[i].Type, summProps.Properties[i].Value, "DSO");
                    }

                    // Read the property set.
                    m_PropertySet = GetDsoPropertySet(m_pIPropertySetStorage);

                    // Check for valid Property Set
                    if (m_PropertySet != IntPtr.Zero)
                    {
                        // Initialize the custom properties enumeration.
                        m_CustomPropertyEnum = GetDsoCustomPropertyEnum(m_PropertySet);

                        // Check for valid Custom Properties Enumeration
                        if (m_CustomPropertyEnum != IntPtr.Zero)
                        {
                            // Read custom properties.
                            dsoSummaryProperty customProp = new dsoSummaryProperty();

                            // Holds the previous name, because the enumeration gives no end signal
                            // that this loop can see.
                            String lastName = String.Empty;
                            while (GetNextCustomProperty(ref customProp))
                            {
                                // A name equal to the previous one, ignoring case, or an empty
                                // name ends the loop. So two custom properties whose names differ
                                // only in case cut the list short at the second one.
                                if ((String.Compare(customProp.Name, lastName, true) == 0) ||
                                    String.IsNullOrEmpty(customProp.Name))
                                {
                                    // It appears that DSO has a bug and won´t return S_FALSE when it is
                                    // done so we need to check the name of the property with the name of
                                    // the prior one
                                    break;
                                }
                                else
                                    lastName = customProp.Name;
                                AddToPropList(customProp.Name, customProp.DisplayName,
                                        customProp.Type, customProp.Value, "DSO");
                            }

                            // Close the property set, release the ref-count, 
                            // and set pointer to nothing.
                            CloseDsoCustomPropertyEnum(m_CustomPropertyEnum);

                        }

                        // Set CustomPropertyEnum to nothing.
                        m_CustomPropertyEnum = IntPtr.Zero;

                        // Close the property set, release the ref-count, 
                        // and set pointer to nothing.
                        CloseDsoPropertySet(m_PropertySet);
                    }

                    // Set m_PropSet to nothing.
                    m_PropertySet = IntPtr.Zero;
                }
            }
            catch (Exception e)
            {
                // Handles opened before the failure are kept in the fields, so Close can still
                // release them.
                _exception = e;
            }
        }

        /// <summary>
        /// Empty or null values and values that fail to parse are dropped silently rather than
        /// stored as null.
        /// </summary>
        private void AddToPropList(string name, string displayName, PropertyType type, string val, string source)
        {
            if (string.IsNullOrEmpty(val))
                return;

            object typedValue = null;
            if (type == PropertyType.Boolean)
            {
                Boolean b;
                if (Boolean.TryParse(val, out b))
                    typedValue = b;
            }
            else if (type == PropertyType.DateTime)
            {
                DateTime dt;
                // Expects text such as "31-12-2020 14:05:09", which is read as local time and
                // converted to UTC.
                if (DateTime.TryParseExact(val, "dd%-MM%-yyyy HH%:mm%:ss", null, DateTimeStyles.None, out dt))
                    typedValue = dt.ToUniversalTime();
            }
            else if (type == PropertyType.Integer)
            {
                int i;
                if (int.TryParse(val, out i))
                    typedValue = i;
            }
            else if (type == PropertyType.Real)
            {
                decimal d;
                // Parsed with the current culture, so the decimal separator depends on the
                // machine's settings.
                if (decimal.TryParse(val, out d))
                    typedValue = d;
            }
            else
            {
                typedValue = val;
            }

            if (typedValue != null)
            {
                _properties.Add(new Property(name, displayName, type, source), typedValue);
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Close runs on both paths; it checks each handle before releasing it, so running it twice
        /// does no harm.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    
                    // Dispose managed resources.
                    if (IsOpen)
                        Close();
                }
                // Close the file in either case
                Close();
                
            }
            disposed = true;
        }

        /// <summary>
        /// Clears the collected properties too, so copy them before calling Close or Dispose.
        /// </summary>
        public void Close()
        {
            if (m_CustomPropertyEnum != IntPtr.Zero)
            {
                CloseDsoCustomPropertyEnum(m_CustomPropertyEnum);
                m_CustomPropertyEnum = IntPtr.Zero;
            }

            // Clean up the open Property Sets.
            if (m_PropertySet != IntPtr.Zero)
            {
                CloseDsoPropertySet(m_PropertySet);
                m_PropertySet = IntPtr.Zero;
            }

            if (m_pIPropertySetStorage != IntPtr.Zero)
            {
                CloseIPropertySetStorage(m_pIPropertySetStorage);
                m_pIPropertySetStorage = IntPtr.Zero;
            }
            
            if (m_pIStorage != IntPtr.Zero)
            {
                CloseIStorage(m_pIStorage);
                m_pIStorage = IntPtr.Zero;
            }

            IDictionary<Property, object> properties = _properties;
            if (properties != null && properties.Count > 0)
                properties.Clear();

            _bIsOpen = false;
        }
        #endregion
    }
}
