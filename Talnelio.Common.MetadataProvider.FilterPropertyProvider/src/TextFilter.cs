using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Talnelio.Common.MetadataProvider;
using System.IO;
using System.Runtime.CompilerServices;

namespace Talnelio.Common.MetadataProvider.FilterPropertyProvider
{
	/// <summary>
	/// Exception class.
	/// </summary>
	public class TextFilterException : Exception
	{
		public TextFilterException()
		{ }

		public TextFilterException(string msg) : base(msg)
		{ }

		public TextFilterException(string msg, Exception innerException) : base(msg, innerException)
		{ }
	}

	/// <summary>
	/// Exception raised when filtering of a file is aborted.
	/// </summary>
	public class TzFilterException : ApplicationException
	{
		public TzFilterException(string msg) : base(msg)
		{ }

		public TzFilterException(string msg, params object[] args) : base(string.Format(msg, args))
		{ }
	}

	/// <summary>
	/// Represents Text Filter
	/// </summary>
	public class TextFilter : BaseFile
	{
		/// <summary>
		/// Shared by every TextFilter in the process and never cleared, so once no filter knows an
		/// extension's format it is refused until restart. Access is not locked.
		/// </summary>
		private static readonly Dictionary<string, bool> _unknownExtensions = new Dictionary<string, bool>();

		[DllImport("query.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int LoadIFilter(string pwcsPath, [MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter, ref IFilter ppIUnk);

		[DllImport("iprop.dll", CharSet = CharSet.Unicode)]
		private static extern int PropVariantClear(IntPtr pvar);

		readonly IFILTER_INIT _mFlags;

		private bool _getOleProperties;
		public bool GetOleProperties
		{
			get
			{
				return _getOleProperties;
			}
			set
			{
				_getOleProperties = value;
			}
		}

		#region cstors
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="file">Name of the file to request property values.</param>
		public TextFilter(string file) : this(file, false, IFILTER_INIT.IFILTER_INIT_APPLY_INDEX_ATTRIBUTES |               // apply ole props, custom props and embeded props
																				   IFILTER_INIT.IFILTER_INIT_APPLY_OTHER_ATTRIBUTES |             // apply document props
																				   IFILTER_INIT.IFILTER_INIT_SEARCH_LINKS |                       // follow links
																				   IFILTER_INIT.IFILTER_INIT_APPLY_CRAWL_ATTRIBUTES)              // applly web and shortcut props
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="file">Name of the file to request property values.</param>
		/// <param name="getOleProperties">OLE properties flag.</param>
		public TextFilter(string file, bool getOleProperties) : this(file, getOleProperties, IFILTER_INIT.IFILTER_INIT_APPLY_INDEX_ATTRIBUTES |          // apply ole props, custom props and embeded props
																							 IFILTER_INIT.IFILTER_INIT_APPLY_OTHER_ATTRIBUTES |       // apply document props
																							 IFILTER_INIT.IFILTER_INIT_SEARCH_LINKS |                 // follow links
																							 IFILTER_INIT.IFILTER_INIT_APPLY_CRAWL_ATTRIBUTES)        // applly web and shortcut props
		{
		}
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="file">Name of the file to request property values.</param>
		/// <param name="getOleProperties">OLE properties flag.</param>
		/// <param name="flags">IFILTER flags</param>
		public TextFilter(string file, bool getOleProperties, IFILTER_INIT flags) : base(file)
		{
			_getOleProperties = getOleProperties;
			_mFlags = flags;

			_properties = new Dictionary<Property, object>();
		}
		#endregion

		#region BaseRemoteFile overriden methods

		/// <summary>
		/// Runnig internal routine.
		/// Processes IFilter and retrieves list of properties.
		/// </summary>
		protected override void RunProcess()
		{
			IFilter iFilter = null;
			// The buffer allocated below, and the PROPVARIANT the filter last returned until it is
			// released; the finally frees whatever is still held.
			IntPtr buffer = IntPtr.Zero;
			IntPtr ptrVal = IntPtr.Zero;

			try
			{
				// check extension
				string extension = Path.GetExtension(_fileName);
				bool unknown;
				// Only a cached true short-circuits; an uncached extension still goes through
				// LoadIFilter.
				if (_unknownExtensions.TryGetValue(extension, out unknown))
				{
					if (unknown)
					{
						_exception = new TextFilterException(string.Format("IFilter instance not found for file {0}", _fileName));
						// Returning without throwing skips the catch, so this cached failure is
						// reported through _exception just like a thrown one.
						return;
					}
				}

				// load proper filter for the file
				int res = LoadIFilter(_fileName, null, ref iFilter);
				if (res != (int)IFilterReturnCodes.S_OK)
				{
					// Only an unknown format is cached for the extension; any other failure, such as
					// this one file being locked or unreadable, leaves later files of its type to be
					// tried.
					if ((IFilterReturnCodes)res == IFilterReturnCodes.FILTER_E_UNKNOWNFORMAT)
					{
						_unknownExtensions[extension] = true;
					}
					throw new TextFilterException(string.Format("IFilter instance not found for file {0}", _fileName));
				}
				// Assumes the extension is non-empty. For a file with no extension, Substring(1)
				// throws and the catch stores that exception.
				string valueSource = "IFilter " + extension.Substring(1).ToUpperInvariant();
				int cAttributes = 0;
				IFILTER_FLAGS iflags = (IFILTER_FLAGS)0;

				// init, 0 attribs
				IFilterReturnCodes sc = iFilter.Init(_mFlags, cAttributes, IntPtr.Zero, ref iflags);
				if (sc != IFilterReturnCodes.S_OK)
				{
					throw new TextFilterException(string.Format("IFilter initialization failed: {0}", Enum.GetName(sc.GetType(), sc)));
				}

				// allocate size for properies retrieving
				const int size = 10000;
				// This buffer is only used as a pointer slot: GetValue overwrites ptrVal with a
				// PROPVARIANT pointer the filter allocated. Each one is released after its value is
				// read, and the buffer itself in the finally.
				buffer = Marshal.AllocCoTaskMem(size);
				ptrVal = buffer;
				STAT_CHUNK ptrVal1 = new STAT_CHUNK();

				// get chunks
				while ((sc = iFilter.GetChunk(ref ptrVal1)) == IFilterReturnCodes.S_OK)
				{
					int ResultSize = 0;
					// read properties only
					if (ptrVal1.flags == CHUNKSTATE.CHUNK_VALUE)
					{
						res = (int)iFilter.GetValue(ref ptrVal);
						if (res == (int)IFilterReturnCodes.S_OK ||
							res == (int)IFilterReturnCodes.FILTER_S_LAST_VALUES)
						{
							PROPVARIANT propVar = (PROPVARIANT)Marshal.PtrToStructure(ptrVal, typeof(PROPVARIANT));

							// process string and values
							if (propVar.vt == (short)VariantTypes.VT_LPSTR || propVar.vt == (short)VariantTypes.VT_LPWSTR)
							{
								// get attributes
								if (string.Compare(ptrVal1.attribute.guidPropSet.ToString(), "F29F85E0-4FF9-1068-AB91-08002B27B3D9", true) == 0)
								{
									// storage/ole properties
									PROPID oleProp = (PROPID)ptrVal1.attribute.psProperty.propid;
									string propName = oleProp.ToString();
									// Drops the "PID_" prefix for the display name, so
									// PID_LASTAUTHOR becomes "lastauthor". Propids that are not in
									// the enum print as plain numbers and keep their text.
									if (propName.Length > 4)
									{
										propName = propName.Substring(4).ToLower();
									}

									PropertyType type = PropertyType.String;
									if (oleProp == PROPID.PID_AUTHOR || oleProp == PROPID.PID_LASTAUTHOR)
									{
										type = PropertyType.PersonName;
									}

									// Reads only the first byte at the string pointer. A zero
									// byte, meaning an empty string, skips the value. Parsing a
									// byte's text always succeeds, so only the ResultSize > 0 test
									// matters.
									if (Int32.TryParse(Marshal.ReadByte(propVar.data).ToString(), out ResultSize) && ResultSize > 0)
									{
										// PtrToStringAuto reads the data as Unicode on Windows, so
										// a VT_LPSTR value may come out garbled.
										AddToPropList(oleProp.ToString(), propName, type, Marshal.PtrToStringAuto(propVar.data), valueSource);
									}
								}
								else if (string.Compare(ptrVal1.attribute.guidPropSet.ToString(), "D5CDD502-2E9C-101B-9397-08002B2CF9AE", true) == 0)
								{
									DSPROPID propertyId = (DSPROPID)ptrVal1.attribute.psProperty.propid;

									string propName = propertyId.ToString();
									if (propName.Length > 4)
									{
										propName = propName.Substring(4).ToLower();
									}

									PropertyType type = PropertyType.String;
									if (propertyId == DSPROPID.PID_MANAGER)
									{
										type = PropertyType.PersonName;
									}

									if (Int32.TryParse(Marshal.ReadByte(propVar.data).ToString(), out ResultSize) && ResultSize > 0)
									{
										AddToPropList(propertyId.ToString(), propName, type, Marshal.PtrToStringAuto(propVar.data), valueSource);
									}
								}
								else if (string.Compare(ptrVal1.attribute.guidPropSet.ToString(), "D5CDD505-2E9C-101B-9397-08002B2CF9AE", true) == 0)
								{
									int propertId = (int)ptrVal1.attribute.psProperty.propid;
									string propName = "Custom" + propertId.ToString();
									if (Int32.TryParse(Marshal.ReadByte(propVar.data).ToString(), out ResultSize) && ResultSize > 0)
									{
										AddToPropList(propName, propName, PropertyType.String, Marshal.PtrToStringAuto(propVar.data), valueSource);
									}
								}
							}
							else if (propVar.vt == (short)VariantTypes.VT_BOOL &&
									string.Compare(ptrVal1.attribute.guidPropSet.ToString(), "D5CDD505-2E9C-101B-9397-08002B2CF9AE", true) == 0)
							{
								// custom (boolean) property
								int propertId = (int)ptrVal1.attribute.psProperty.propid;
								string propName = "Custom" + propertId.ToString();
								// In a VARIANT_BOOL, -1 is true and 0 is false; any non-zero value
								// converts to true here.
								AddToPropList(propName, propName, PropertyType.Bool, Convert.ToBoolean(propVar.boolValue), valueSource);
							}
							else if ((propVar.vt == (short)VariantTypes.VT_I1 || propVar.vt == (short)VariantTypes.VT_UI1 || propVar.vt == (short)VariantTypes.VT_I2 || propVar.vt == (short)VariantTypes.VT_UI2 || propVar.vt == (short)VariantTypes.VT_I4 || propVar.vt == (short)VariantTypes.VT_INT || propVar.vt == (short)VariantTypes.VT_UI4 || propVar.vt == (short)VariantTypes.VT_UINT || propVar.vt == (short)VariantTypes.VT_I8 || propVar.vt == (short)VariantTypes.VT_UI8) &&
									string.Compare(ptrVal1.attribute.guidPropSet.ToString(), "D5CDD505-2E9C-101B-9397-08002B2CF9AE", true) == 0)
							{
								// custom (int) property
								int propertId = (int)ptrVal1.attribute.psProperty.propid;
								string propName = "Custom" + propertId.ToString();
								// Reads all 8 bytes whatever the declared width, so narrower
								// integer types may carry extra high bytes along with the value.
								AddToPropList(propName, propName, PropertyType.Number, propVar.longValue, valueSource);
							}
							else if ((propVar.vt == (short)VariantTypes.VT_R4 || propVar.vt == (short)VariantTypes.VT_R8 || propVar.vt == (short)VariantTypes.VT_CY) &&
									string.Compare(ptrVal1.attribute.guidPropSet.ToString(), "D5CDD505-2E9C-101B-9397-08002B2CF9AE", true) == 0)
							{
								// custom (time) property
								int propertId = (int)ptrVal1.attribute.psProperty.propid;
								string propName = "Custom" + propertId.ToString();
								// R4, R8 and CY are all read as a double and tagged Date.
								// AddToPropList converts to UTC only for Datetime, so these values
								// pass through unchanged.
								AddToPropList(propName, propName, PropertyType.Date, propVar.dateValue, valueSource);
							}

							// Clears the managed view of the fields; the native PROPVARIANT and
							// its string data are then released, as GetValue's caller must.
							Marshal.DestroyStructure(ptrVal, typeof(PROPVARIANT));
							PropVariantClear(ptrVal);
							Marshal.FreeCoTaskMem(ptrVal);
							ptrVal = buffer;
						}
					}
				}

				return;
			}
			catch (Exception e)
			{
				_exception = e;
			}
			finally
			{
				// A value still held here was being read when an exception was thrown.
				if (ptrVal != buffer)
				{
					PropVariantClear(ptrVal);
					Marshal.FreeCoTaskMem(ptrVal);
				}
				Marshal.FreeCoTaskMem(buffer);

				if (iFilter != null)
				{
					// Releases the COM filter at once, rather than waiting for finalization, so
					// the file handle it holds is closed on both the success and the failure path.
					Marshal.FinalReleaseComObject(iFilter);
				}

				iFilter = null;
			}
		}
		#endregion

		#region BaseFile routines overridings
		protected override Exception GetTimeoutException()
		{
			return new TzFilterException("IFilter was aborted on file '{0}'. Timeout expired.", _fileName);
		}
		#endregion

		#region help methods
		// adds a non-empty property value to the property list
		private void AddToPropList(string name, string displayName, PropertyType type, object val, string source)
		{
			// An empty or null value never enters the dictionary, so callers see the property as
			// absent.
			if (val == null || val.ToString() == "")
			{
				return;
			}

			if (type == PropertyType.Datetime)
			{
				val = Convert.ToDateTime(val).ToUniversalTime();
			}

			// Dictionary.Add throws on a duplicate Property key. The outer catch then ends
			// processing, keeping only the earlier properties.
			_properties.Add
				(
					new Property(name, displayName, type, source)
				,
					val
				);
		}
		#endregion

		#region Properties Enums
		// http://msdn.microsoft.com/en-us/library/ms897228.aspx
		enum VariantTypes
		{
			VT_EMPTY = 0,
			VT_NULL = 1,
			VT_I1 = 16,
			VT_UI1 = 17,
			VT_I2 = 2,
			VT_UI2 = 18,
			VT_I4 = 3,
			VT_INT = 22,
			VT_UI4 = 19,
			VT_UINT = 23,
			VT_I8 = 20,
			VT_UI8 = 21,
			VT_R4 = 4,
			VT_R8 = 5,
			VT_CY = 6,
			VT_DATE = 7,
			VT_BSTR = 8,
			VT_BOOL = 11,
			VT_ERROR = 10,
			VT_FILETIME = 64,
			VT_LPSTR = 30,
			VT_LPWSTR = 31,
			VT_CLSID = 72,
			VT_CF = 71,
			VT_BLOB = 65,
			VT_BLOBOBJECT = 70,
			VT_STREAM = 66,
			VT_STREAMED_OBJECT = 68,
			VT_STORAGE = 67,
			VT_STORED_OBJECT = 69,
			VT_DECIMAL = 14,
			VT_VECTOR = 4096,
			VT_ARRAY = 8192,
			VT_BYREF = 16384,
			VT_VARIANT = 12,
			VT_TYPEMASK = 4095,
		}

		[Flags]
		enum IFILTER_FLAGS
		{
			/// <summary> 
			/// The filter returned IPropertySetStorage objects (at least one) for OLE properties. 
			/// </summary> 
			IFILTER_FLAGS_OLE_PROPERTIES = 0x1,
		}
		#endregion Properties Enums

		#region Filter Enums
		/// <summary>
		/// 
		/// Reference: http://msdn.microsoft.com/en-us/library/ms893165.aspx
		/// 
		/// </summary>
		enum IFilterReturnCodes : uint
		{
			S_OK = 0,
			E_ACCESSDENIED = 0x80070005,
			E_HANDLE = 0x80070006,
			E_INVALIDARG = 0x80070057,
			E_OUTOFMEMORY = 0x8007000E,
			E_NOTIMPL = 0x80004001,
			E_FAIL = 0x80000008,

			FILTER_E_PASSWORD = 0x8004170B,
			FILTER_E_UNKNOWNFORMAT = 0x8004170C,
			FILTER_E_NO_TEXT = 0x80041705,
			FILTER_E_END_OF_CHUNKS = 0x80041700,
			FILTER_E_NO_MORE_TEXT = 0x80041701,
			FILTER_E_NO_MORE_VALUES = 0x80041702,
			FILTER_E_ACCESS = 0x80041703,
			FILTER_W_MONIKER_CLIPPED = 0x00041704,
			FILTER_E_EMBEDDING_UNAVAILABLE = 0x80041707,
			FILTER_E_LINK_UNAVAILABLE = 0x80041708,
			FILTER_S_LAST_TEXT = 0x00041709,
			FILTER_S_LAST_VALUES = 0x0004170A
		}
		#endregion Filter Enums

		#region IFilter Interfaces
		[ComImport]
		[Guid("00000000-0000-0000-C000-000000000046")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		interface IUnknown
		{
			[MethodImpl(MethodImplOptions.PreserveSig)]
			IntPtr QueryInterface(ref Guid riid, out IntPtr pVoid);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			IntPtr AddRef();

			[MethodImpl(MethodImplOptions.PreserveSig)]
			IntPtr Release();
		}

		[ComImport]
		[Guid("89BCB740-6119-101A-BCB7-00DD010655AF")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		interface IFilter
		{
			[MethodImpl(MethodImplOptions.PreserveSig)]
			IFilterReturnCodes Init([MarshalAs(UnmanagedType.U4)] IFILTER_INIT grfFlags, int cAttributes, IntPtr aAttributes, [MarshalAs(UnmanagedType.U4)] ref IFILTER_FLAGS pdwFlags);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			IFilterReturnCodes GetChunk(ref STAT_CHUNK pStat);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			IFilterReturnCodes GetText(ref int pcwcBuffer, [Out(), MarshalAs(UnmanagedType.LPWStr)] StringBuilder awcBuffer);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			IFilterReturnCodes GetValue(ref IntPtr ppPropValue);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			IFilterReturnCodes BindRegion(ref FILTERREGION origPos, ref Guid riid, ref IUnknown ppunk);
		}
		#endregion IFilter Interfaces

		#region Filter Structures
		[StructLayout(LayoutKind.Explicit)]
		struct PROPVARIANT
		{
			[FieldOffset(0)]
			public short vt;

			/// <summary>
			/// Buffer of variant with different offsets.
			/// </summary>
			[FieldOffset(8)]
			public IntPtr data;

			[FieldOffset(8)]
			public byte byteValue;

			[FieldOffset(8)]
			public long longValue;

			[FieldOffset(8)]
			public double dateValue;

			[FieldOffset(8)]
			public Int16 boolValue;
		};

		private struct FILTERREGION
		{
			public int idChunk;
			public int cwcStart;
			public int cwcExtent;
		}
		#endregion Filter Structures
	}

	#region Properties Enums
	/// <summary>
	/// Flags are combined using the bitwise OR operator.
	/// 
	/// Reference: http://msdn.microsoft.com/en-us/library/ms894571.aspx
	/// 
	/// </summary>
	[Flags]
	public enum IFILTER_INIT
	{
		/// <summary>
		/// Translate the document to canonical paragraphs. Without it zero return characters are treated as hard breaks and all paragraphs are returned as is.
		/// </summary>
		IFILTER_INIT_CANON_PARAGRAPHS = 0x00000001,
		/// <summary>
		/// Hard line breaks in the document are preserved in canonical form (Unicode char 2028) instead of being returned as Unicode char 2029.
		/// </summary>
		IFILTER_INIT_HARD_LINE_BREAKS = 0x00000002,
		/// <summary>
		/// Convert explicit hyphens in the source document into standard hyphens (Unicode character 2010).
		/// </summary>
		IFILTER_INIT_CANON_HYPHENS = 0x00000004,
		/// <summary>
		/// Convert soft returns (tabs, spaces, non-breaking spaces and so forth) to canonical forms (usually Unicode char 20).
		/// </summary>
		IFILTER_INIT_CANON_SPACES = 0x00000008,
		/// <summary>
		/// Return search properties from IFilter::GetValue.
		/// </summary>
		IFILTER_INIT_APPLY_INDEX_ATTRIBUTES = 0x00000010,
		/// <summary>
		/// Return other properties from IFilter::GetValue.
		/// </summary>
		IFILTER_INIT_APPLY_OTHER_ATTRIBUTES = 0x00000020,
		/// <summary>
		/// The filter understands and will return only segments indexed by indexing server. Certain filters set this flag themselves. For example, a filter for embedded OLE may return only the embedded OLE for indexing purpose, which lets the parent filter return a complete document.
		/// </summary>
		IFILTER_INIT_INDEXING_ONLY = 0x00000040,
		/// <summary>
		/// The filter should follow hyperlinks.
		/// </summary>
		IFILTER_INIT_SEARCH_LINKS = 0x00000080,
		/// <summary>
		/// Apply Web crawl properties as well (Optional).
		/// </summary>
		IFILTER_INIT_APPLY_CRAWL_ATTRIBUTES = 0x00000100,
		/// <summary>
		/// If this flag is omitted, the filter will return only the PROPVARIANT type. This flag is not required in IFilter::Init if you want to get properties through the IFilter::GetValue method.
		/// Filters can return properties with its own memory allocation. If the filter returns properties with its own allocated memory, the caller cannot modify the values or free the memory associated with the PROPVARIANT. The filter maintains ownership of the memory and is responsible for freeing the memory when appropriate.
		/// </summary>
		IFILTER_INIT_FILTER_OWNED_VALUE_OK = 0x00000200,
	}

	internal enum PROPID
	{
		PID_UNKNOWN = -1,
		PID_DICTIONARY = 0x00000000,
		PID_CODEPAGE = 0x00000001,
		PID_TITLE = 0x00000002,
		PID_SUBJECT = 0x00000003,
		PID_AUTHOR = 0x00000004,
		PID_KEYWORDS = 0x00000005,
		PID_COMMENTS = 0x00000006,
		PID_TEMPLATE = 0x00000007,
		PID_LASTAUTHOR = 0x00000008,
		PID_REVNUMBER = 0x00000009,
		PID_EDITTIME = 0x0000000a,
		PID_LASTPRINTED = 0x0000000b,
		PID_CREATE_DTM = 0x0000000c,
		PID_LASTSAVE_DTM = 0x0000000d,
		PID_PAGECOUNT = 0x0000000e,
		PID_WORDCOUNT = 0x0000000f,
		PID_CHARCOUNT = 0x00000010,
		PID_THUMBNAIL = 0x00000011,
		PID_APPNAME = 0x00000012,
		PID_SECURITY = 0x00000013
	}

	/// <summary> 
	/// DSPROPID 
	/// Additional properties for Document Summary Information Stream 
	/// </summary> 
	internal enum DSPROPID
	{
		PID_UNKNOWN = -1,
		PID_DICTIONARY = 0x00000000,
		PID_CODEPAGE = 0x00000001,
		PID_CATEGORY = 0x00000002,
		PID_PRESFORMAT = 0x00000003,
		PID_BYTECOUNT = 0x00000004,
		PID_LINECOUNT = 0x00000005,
		PID_PARCOUNT = 0x00000006,
		PID_SLIDECOUNT = 0x00000007,
		PID_NOTECOUNT = 0x00000008,
		PID_HIDDENCOUNT = 0x00000009,
		PID_MMCLIPCOUNT = 0x0000000A,
		PID_SCALE = 0x0000000B,
		PID_HEADINGPAIR = 0x0000000C,
		PID_DOCPARTS = 0x0000000D,
		PID_MANAGER = 0x0000000E,
		PID_COMPANY = 0x0000000F,
		PID_LINKSDIRTY = 0x00000010,
		PID_URL = 0x00000014,
	}
	#endregion Properties Enums

	#region Filter Enums
	/// <summary>
	/// CHUNKSTATE enumerates the flags that describe the content of a chunk. The IFilter::GetChunk method returns one or more of these flags in the STAT_CHUNK structure.
	/// </summary>
	internal enum CHUNKSTATE
	{
		/// <summary>
		/// The chunk contains text.
		/// </summary>
		CHUNK_TEXT = 0x1,
		/// <summary>
		/// The chunk contains a value with a property.
		/// </summary>
		CHUNK_VALUE = 0x2,
		/// <summary>
		/// The filter has rendered the property using its own allocated memory. If this value is not set, the filter has allocated the property and not using its own memory, which means that the caller can free the memory associated with the property and also change the value of the property. This member cannot be examined without examining the CHUNK_VALUE flag.
		/// </summary>
		CHUNK_FILTER_OWNED_VALUE = 0x4,
	}

	/// <summary>
	/// 
	/// Reference: http://msdn.microsoft.com/en-us/library/ms893165.aspx
	/// </summary>
	internal enum CHUNK_BREAKTYPE
	{
		/// <summary>
		/// CHUNK_NO_BREAK The chunk is a continuation of the preceding text or value property. It cannot be the first chunk.
		/// </summary>
		CHUNK_NO_BREAK = 0,
		/// <summary>
		/// CHUNK_EOW The chunk is adjacent to the preceding chunk at the end of a word.
		/// </summary>
		CHUNK_EOW = 1,
		/// <summary>
		/// CHUNK_EOS The chunk is adjacent to the preceding chunk at the end of a sentence.
		/// </summary>
		CHUNK_EOS = 2,
		/// <summary>
		/// CHUNK_EOP This chunk is adjacent to the preceding chunk at the end of a paragraph. An example is a chunk that starts a new numbered list.
		/// </summary>
		CHUNK_EOP = 3,
		/// <summary>
		/// CHUNK_EOC This chunk is adjacent to the preceding chunk by the mere fact that they were contiguous at the file level.
		/// </summary>
		CHUNK_EOC = 4
	}
	#endregion Filter Enums

	#region Filter Structures
	internal struct FULLPROPSPEC
	{
		public Guid guidPropSet;
		public PROPSPEC psProperty;
	}

	[StructLayout(LayoutKind.Explicit)]
	internal struct PROPSPEC
	{
		/// <summary>
		/// On 64-bit, an IntPtr at offset 4 is misaligned relative to the native PROPSPEC. Only
		/// propid is read here.
		/// </summary>
		[FieldOffset(0)]
		public PROPSPECKIND ulKind;
		//Can be one of these two values, determines which to use
		[FieldOffset(4)]
		public UInt32 propid;
		[FieldOffset(4)]
		public IntPtr lpwstr;
	}

	internal enum PROPSPECKIND
	{
		PRSPEC_LPWSTR = 0,
		PRSPEC_PROPID = 1,
	}

	/// <summary>
	/// The field order must match the native STAT_CHUNK exactly, because GetChunk fills it by
	/// reference.
	/// </summary>
	internal struct STAT_CHUNK
	{
		public int idChunk;
		[MarshalAs(UnmanagedType.U4)]
		public CHUNK_BREAKTYPE breakType;
		[MarshalAs(UnmanagedType.U4)]
		public CHUNKSTATE flags;
		public int locale;
		public FULLPROPSPEC attribute;
		public int idChunkSource;
		public int cwcStartSource;
		public int cwcLenSource;
	}
	#endregion Filter Structures
}
