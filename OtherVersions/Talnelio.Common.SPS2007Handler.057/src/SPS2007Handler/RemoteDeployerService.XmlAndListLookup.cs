/*
 * Static helpers for the partial RemoteDeployerService that turn XML and SharePoint list data into
 * values and strings. Node readers pull one child or attribute value and fall back to a fixed
 * default when the node or child is missing. String builders emit field XML for a list, rename
 * content-type attributes, remove an element by counting tag nesting, or filter reader nodes by
 * prefix. ResolveList finds a list by trying a Guid, then a title, then a URL, and returns at the
 * first lookup that does not throw. GetListLogged wraps that chain with entry and exit log lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text;
using System.Web;
using System.ServiceModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebPartPages.Communication;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Navigation;
using Microsoft.Office.DocumentManagement.DocumentSets;

using Talnelio.Common.ServiceClientManager;
using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Returns the DisplayName attribute of the TalnelioUserInfo child, or null when the node,
        /// the child or the attribute is missing.
        /// </summary>
        private static string ReadAttributeValue ( System.Xml.XmlNode node_s )
        {
            XmlNode node = node_s;
            if ( node != null )
            {
                // SelectSingleNode with a bare name matches only a direct child, and the attribute
                // name comparison is case-sensitive.
                XmlNode nodeMp = node_s.SelectSingleNode ( "TalnelioUserInfo" );
                if ( nodeMp != null )
                    foreach ( XmlAttribute la in nodeMp.Attributes )
                        if ( la.Name == "DisplayName" )
                            return la.Value;
                return null;
            }
            return null;
        }

        /// <summary>
        /// Returns null when list is null or source fails the check, returns the um result when
        /// that passes the same check, and otherwise returns one empty element per list field, each
        /// carrying the field's internal name.
        /// </summary>
        private static string BuildFieldsXml ( string source , SPList list )
        {
            using ( MemoryStream ms = new MemoryStream () )
            using ( StreamWriter sw = new StreamWriter ( ms ) )
            using ( XmlTextWriter xmlTxtWriter = new XmlTextWriter ( sw ) )
            {
                // This runs inside the using blocks, so the early return still disposes the stream
                // and writers.
                if ( list == null || ! RemoteServiceXmlUtils.AssertNotEmpty ( source ) )
                    return null;

                string result = RemoteServiceXmlUtils.um ( source , StringTable.zm ( 63751 ) );
                if ( RemoteServiceXmlUtils.AssertNotEmpty ( result ) )
                    return result;

                SPFieldCollection fields = list.Fields;
                for ( int i = 0 ; i < fields.Count ; i++ )
                {
                    string internalName = fields[i].InternalName;
                    // Three internal names are left out of the output, and every other field gives
                    // one element, in the order of list.Fields.
                    if ( internalName == StringTable.zm ( 44314 ) || internalName == StringTable.zm ( 44293 ) || internalName == StringTable.zm ( 44298 ) )
                        continue;

                    xmlTxtWriter.WriteStartElement ( StringTable.zm ( 63835 ) );
                    xmlTxtWriter.WriteAttributeString ( StringTable.zm ( 27289 ) , internalName );
                    xmlTxtWriter.WriteEndElement ();
                }

                // The text sits in the writer buffers until flushed, so reading the stream before
                // this line would give an empty or cut-off string.
                xmlTxtWriter.Flush ();
                // Rewinds to the start so the reader sees everything written, not the empty tail
                // after the last write.
                ms.Position = 0;

                using ( StreamReader sr = new StreamReader ( ms ) )
                    result = sr.ReadToEnd ();

                xmlTxtWriter.Close ();
                return result;
            }
        }

        /// <summary>
        /// Parses source, and for every Assigned_x0020_To element in the office namespace whose
        /// UserInfo attribute is non-empty, uses that value as a content type id on vlLis and
        /// writes the matching content type's name into the element's Type attribute.
        /// </summary>
        private static string RewriteContentTypeXml ( SPList vlLis , string source )
        {
            XmlDocument xmlDocTmp = new XmlDocument ();
            // With no resolver, LoadXml does not fetch external DTDs or entities named in source.
            xmlDocTmp.XmlResolver = null;
            XmlNamespaceManager nmgr = new XmlNamespaceManager ( new NameTable () );
            nmgr.AddNamespace ( "sp" , "http://schemas.microsoft.com/sharepoint/" );
            nmgr.AddNamespace ( "ows" , "urn:schemas-microsoft-com:office:office" );
            xmlDocTmp.LoadXml ( source );
            // The leading // selects matches at any depth, not only under the root element.
            foreach ( XmlNode xmlNode in xmlDocTmp.DocumentElement.SelectNodes ( "//ows:Assigned_x0020_To" , nmgr ) )
            {
                string pp = XmlUtils.GetNodeAttrStr ( xmlNode , "UserInfo" );
                if ( ! String.IsNullOrEmpty ( pp ) )
                {
                    SPContentType ctypefirst = vlLis.ContentTypes[new SPContentTypeId ( pp )];
                    // Elements whose id matches no content type on the list keep their Type value
                    // unchanged.
                    if ( ctypefirst != null )
                        xmlNode.Attributes["Type"].Value = ctypefirst.Name;
                }
            }

            return xmlDocTmp.OuterXml;
        }

        /// <summary>
        /// Keeps the text between the first prefix-length characters of source and the last
        /// occurrence of the marker, then wraps it in two fixed strings. If the marker is missing,
        /// lastIndex is -1 and Substring throws ArgumentOutOfRangeException.
        /// </summary>
        private static string BuildResourcePath ( string source )
        {
            int lastIndex = source.LastIndexOf ( StringTable.zm ( 44164 ) );
            StringBuilder sb = new StringBuilder ( source.Length + 20 );
            sb.Append ( StringTable.zm ( 44173 ) );
            sb.Append ( source.Substring ( StringTable.zm ( 44274 ).Length , lastIndex - StringTable.zm ( 44274 ).Length ) );
            sb.Append ( StringTable.zm ( 44285 ) );
            return sb.ToString ();
        }

        private static void CopyNodesExceptPrefix ( XmlReader xmlReader , XmlWriter xmlWriter , string prefix )
        {
            // WriteNode moves the reader past the node it copies, so the loop reads again only
            // after a node that is not copied.
            bool more = xmlReader.Read ();
            while ( more )
            {
                // A skipped element's children are still visited, because Read steps into them.
                // Children with another prefix are copied one by one, and the element's own end
                // tag has the same prefix, so it is skipped too.
                if ( xmlReader.Prefix != prefix )
                {
                    xmlWriter.WriteNode ( xmlReader , true );
                    more = !xmlReader.EOF;
                }
                else
                    more = xmlReader.Read ();
            }
        }

        /// <summary>
        /// Returns the integer in the File_x0020_Name child, or -2 when the node or that child is
        /// missing. Convert.ToInt32 throws FormatException for text that is not an integer.
        /// </summary>
        private static int ReadIntChildValue ( XmlNode node )
        {
            if ( node != null )
            {
                XmlNode child = node.SelectSingleNode ( "File_x0020_Name" );
                if ( child != null )
                    return Convert.ToInt32 ( child.InnerXml );
            }
            return -2;
        }

        /// <summary>
        /// Convert.ToBoolean accepts "true" or "false" in any case and throws FormatException for
        /// other text; the sibling readers below differ only in the child name and the default.
        /// </summary>
        private static bool ReadBoolSettingC ( System.Xml.XmlNode node )
        {
            if ( node != null )
            {
                XmlNode child = node.SelectSingleNode ( StringTable.zm ( 44252 ) );
                if ( child != null )
                    return Convert.ToBoolean ( child.InnerXml );
            }
            return false;
        }

        private static bool ReadBoolSettingD ( System.Xml.XmlNode node )
        {
            if ( node != null )
            {
                XmlNode child = node.SelectSingleNode ( StringTable.zm ( 44232 ) );
                if ( child != null )
                    return Convert.ToBoolean ( child.InnerXml );
            }
            return false;
        }

        private static bool ReadBoolSettingE ( System.Xml.XmlNode node )
        {
            if ( node != null )
            {
                XmlNode child = node.SelectSingleNode ( StringTable.zm ( 44067 ) );
                if ( child != null )
                    return Convert.ToBoolean ( child.InnerXml );
            }
            return false;
        }

        private static bool ReadBoolSettingF ( System.Xml.XmlNode node )
        {
            if ( node != null )
            {
                XmlNode child = node.SelectSingleNode ( StringTable.zm ( 44059 ) );
                if ( child != null )
                    return Convert.ToBoolean ( child.InnerXml );
            }
            return false;
        }

        /// <summary>
        /// Unlike most of these readers, a missing node or child yields true, not false.
        /// </summary>
        private static bool ReadBoolSettingG ( System.Xml.XmlNode node )
        {
            if ( node != null )
            {
                XmlNode child = node.SelectSingleNode ( StringTable.zm ( 44144 ) );
                if ( child != null )
                    return Convert.ToBoolean ( child.InnerXml );
            }
            return true;
        }

        private static bool ReadBoolSettingH ( System.Xml.XmlNode node )
        {
            if ( node != null )
            {
                XmlNode child = node.SelectSingleNode ( StringTable.zm ( 44132 ) );
                if ( child != null )
                    return Convert.ToBoolean ( child.InnerXml );
            }
            return false;
        }

        /// <summary>
        /// Like ReadBoolSettingG, this defaults to true when the node or child is missing.
        /// </summary>
        private static bool ReadBoolSettingI ( System.Xml.XmlNode node )
        {
            if ( node != null )
            {
                XmlNode child = node.SelectSingleNode ( StringTable.zm ( 44114 ) );
                if ( child != null )
                    return Convert.ToBoolean ( child.InnerXml );
            }
            return true;
        }

        /// <summary>
        /// Removes the first element named pVal together with its nested same-named elements by
        /// counting tag nesting in the raw text. For "a&lt;b&gt;x&lt;/b&gt;c" with pVal "b", the
        /// first match is at 2, so zrr is 1; the next match is at 7 after '/', so depth drops to 0.
        /// The '&gt;' is at 8, Remove(1, 8) runs, and the result is "ac".
        /// </summary>
        private static string RemoveEnclosingElement ( string tempvar , string pVal )
        {
            int zrr = 0;
            int len = -1;

            len = tempvar.IndexOf ( pVal , len + 1 );
            // No match (-1) or a match at index 0 returns the text unchanged, since there is no
            // '<' before it.
            if ( len <= 0 )
            {
                return tempvar;
            }
            zrr = len - 1;
            if ( tempvar[zrr] != '<' )
            {
                throw ( new Exception ( "" ) );
            }

            // depth counts open tags; each later match after '<' opens one more, each after '/'
            // closes one, and a match after any other character throws.
            int depth = 1;
            while ( depth != 0 )
            {
                len = tempvar.IndexOf ( pVal , len + 1 );
                if ( len <= 0 )
                {
                    throw ( new Exception ( "" ) );
                }
                if ( tempvar[len - 1] == '<' )
                {
                    depth++;
                }
                else
                   if ( tempvar[len - 1] == '/' )
                {
                    depth--;
                }
                else
                {
                    throw ( new Exception ( "" ) );
                }
            }

            // Looks for the '>' that ends the closing tag, so the removed range runs from the
            // opening '<' through that '>' inclusive.
            len = tempvar.IndexOf ( '>' , len + 1 );
            if ( len > 0 )
            {
                int indx = len;
                return tempvar.Remove ( zrr , indx - zrr + 1 );
            }
            else
            {
                throw ( new Exception ( "" ) );
            }
        }

        /// <summary>
        /// Passes its arguments unchanged to ResolveList and logs around the call. By default a
        /// Guid lookup that finds nothing throws, which sends the search on to the title and URL
        /// lookups.
        /// </summary>
        private static SPList GetListLogged ( SPWeb spWeb , string pictureListGuid , bool throwExceptionIfNotFound = true , bool currentUserIsImpersonated = false )
        {
            LogHelper.LogInfo ( "in GetPictureList, spWeb=[{0}]." , new object[] { pictureListGuid , spWeb.Url } );

            SPList spList = null;

            spList = ResolveList ( spWeb , pictureListGuid , throwExceptionIfNotFound , currentUserIsImpersonated );

            LogHelper.LogInfo ( "in GetPictureList, exiting." , new object[] { pictureListGuid , spWeb.Url } );

            return spList;
        }

        private static SPList ResolveList ( SPWeb spWeb , string pictureListGuid , bool throwExceptionIfNotFound , bool currentUserIsImpersonated )
        {
            LogHelper.LogInfo ( "in InternalGetUserPicturesList, pictureListGuid=[{0}], spWeb=[{1}]." , new object[] { pictureListGuid , ( spWeb == null ) ? "NULL" : spWeb.Url } );

            // Null web or identifier is rejected here, before any lookup is tried.
            if ( spWeb == null || pictureListGuid == null )
            {
                LogHelper.LogInfo ( StringTable.zm ( 37750 ) , new object[0] );

                throw new ArgumentNullException ();
            }

            // An empty identifier selects the site's user information list, and the Guid, title
            // and URL lookups are not tried.
            if ( pictureListGuid == "" )
            {
                LogHelper.LogInfo ( "in InternalGetUserPicturesList, pictureListGuid is NULL, using 'Site User Info' list." , new object[0] );

                SPList spList1 = spWeb.SiteUserInfoList;

                return spList1;
            }

            SPList spList = null;

            try
            {
                // When throwExceptionIfNotFound is false and this call returns without throwing,
                // its result is returned as it is, even null, and no fallback runs.
                spList = spWeb.Lists.GetList ( new Guid ( pictureListGuid ) , throwExceptionIfNotFound , currentUserIsImpersonated );

                LogHelper.LogInfo ( StringTable.zm ( 37564 ) , new object[0] );

                return spList;
            }
            catch
            {
            }

            try
            {
                spList = FindListByTitle ( spWeb , pictureListGuid );

                LogHelper.LogInfo ( StringTable.zm ( 37534 ) , new object[0] );

                return spList;
            }
            catch
            {
            }

            // This last lookup is not wrapped, so if the identifier is neither a Guid, a title nor
            // a URL, its exception reaches the caller.
            spList = FindListByUrl ( spWeb , pictureListGuid );

            LogHelper.LogInfo ( StringTable.zm ( 37631 ) , new object[0] );

            return spList;
        }

        private static SPList FindListByTitle ( SPWeb spWeb , string pictureListTitle )
        {
            LogHelper.LogInfo ( StringTable.zm ( 37586 ) , new object[0] );

            if ( spWeb == null || pictureListTitle == null )
                throw ( new ArgumentNullException () );

            // The flag is set on the web's shared Lists collection, so it stays set for any later
            // use of spWeb.Lists.
            spWeb.Lists.IncludeRootFolder = true;

            SPList pictureList = spWeb.Lists [pictureListTitle];

            LogHelper.LogInfo ( StringTable.zm ( 37430 ) , new object[0] );

            return pictureList;
        }

        /// <summary>
        /// The identifier is passed to SPWeb.GetList as a list URL, even though the parameter is
        /// named as a title.
        /// </summary>
        private static SPList FindListByUrl ( SPWeb spWeb , string pictureListTitle )
        {
            object[] paramArr = new object[] {  pictureListTitle                                  };

            LogHelper.LogInfo ( "in InternalGetPictureListByTitle, pictureListTitle=[{0}]."       , paramArr );

            if ( spWeb == null )
                throw ( new ArgumentException ( ) );

            SPList ret = spWeb.GetList ( pictureListTitle );

            LogHelper.LogInfo ( "list found." , new object[0] );

            return ret;
        }
    }
}
