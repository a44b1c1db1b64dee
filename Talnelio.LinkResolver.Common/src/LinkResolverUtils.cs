/*
 * Groups stateless helpers: finding a running process by name and window title, parsing an EcmType
 * from text, turning objects into XML text and back, and reading objects from BinaryFormatter
 * bytes. None of them keep state, so they can be called in any order.
 */
using System;
using System.Diagnostics;

namespace Talnelio.LinkResolver.Common
{
  public static class LinkResolverUtils
  {
    public const string PRODUCTFULLNAME = "Talnelio URL Redirector";

    /// <summary>
    /// Scans every process once and returns the first one whose name and main window title both
    /// match, ignoring case; returns null when none match.
    /// </summary>
    public static Process GetProcess(string processName, string processMainWindowTitle)
    {
        Process[] processes = Process.GetProcesses();
        Process rProcess = null;
        for (int i = 0; i < processes.Length; i++)
        {
            if (string.Compare(processes[i].ProcessName, processName, true) == 0 && string.Compare(processes[i].MainWindowTitle, processMainWindowTitle, true) == 0)
            {
                rProcess = processes[i];
                break;
            }
        }

        return rProcess;
    }

    /// <summary>
    /// Enum.Parse here is case-sensitive and also accepts numeric text, so "3" yields value 3 even
    /// if no member has it; null, empty or unknown names throw and fall back to Unknown.
    /// </summary>
    public static EcmType TryGetEcmType(string strEcmType)
    {
        EcmType rEcmType = EcmType.Unknown;
        try
        {
            rEcmType = (EcmType)Enum.Parse(typeof(EcmType), strEcmType);
        }
        catch { }

        return rEcmType;
    }

    
    public class DBFileCorruptedException : System.Exception
    {
        public DBFileCorruptedException(string message) : base(message) {}
    }
    
    /// <summary>
    /// Uses the runtime type, so a derived object keeps its own fields; for null the serializer is
    /// built for object and nothing is written, so the result is an empty string.
    /// </summary>
    public static string SerializeToXml(object o)
    {
      System.Xml.Serialization.XmlSerializer serializer;

      //whatever type o actually is; a derived type or the parameter type
      Type oType = o == null ? typeof(object) : o.GetType();

      try
      {
        //try creating the serializer knowing the type
        serializer = new System.Xml.Serialization.XmlSerializer(oType);
      }
      catch(NullReferenceException)
      {
        //retry creating the serializer once
        serializer = new System.Xml.Serialization.XmlSerializer(oType);
      }
  
      using(System.IO.StringWriter writer = new System.IO.StringWriter())
      {
        if( o != null )
          serializer.Serialize(writer, o);
        return writer.ToString();
      }
    }

    public static object DeserializeFromXml(string xml, Type objectType)
    {
      if(xml == null)
        throw new NullReferenceException("xml");

      if(objectType == null)
        throw new NullReferenceException("objectType");

      System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(objectType);
      using( System.IO.StringReader reader = new System.IO.StringReader(xml) )
      {
        return serializer.Deserialize(reader);
      }
    }

    public static object DeserializeBinary(byte[] binData)
    {
      using( System.IO.MemoryStream memStream = new System.IO.MemoryStream(binData) )
      {
        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        return f.Deserialize(memStream);
      }
    }
  }
}
