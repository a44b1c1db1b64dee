/*
 * Rewrites storage keys inside HTML content. Each old-to-new pair is normalized, its old key is
 * placed into two XPath queries, and matching nodes get the key swapped in their attributes. Pairs
 * that cannot be applied are collected, and once the document is serialized, a block carrying each
 * missed new key is appended to the text. Any exception is logged and leaves the input unchanged.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using HtmlAgilityPack;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
	public class WebPartContentBuilder
	{
		public string ModifyContent( string existingContent, Dictionary<string, string> oldStorageKeyToNew )
		{
			// Null or empty content, or a null or empty map, returns the input as is without
			// parsing.
			if ( String.IsNullOrEmpty( existingContent ) || oldStorageKeyToNew == null || (oldStorageKeyToNew.Count == 0) )
				return existingContent;

			// Stays equal to the input unless the whole rewrite succeeds, so the catch below
			// returns the original content.
			string result = existingContent;

			var notReplacedKeys = new List<string>();

			HtmlDocument doc = new HtmlDocument();
			try
			{
				doc.LoadHtml( existingContent );

				foreach ( var keys in oldStorageKeyToNew )
				{
					// Pairs with an empty side are skipped entirely and are not reported as
					// missed; this check also keeps PrepereKeyValue from receiving null.
					if ( String.IsNullOrEmpty( keys.Key ) || String.IsNullOrEmpty( keys.Value ) )
						continue;

					var oldKey = PrepereKeyValue( keys.Key );
					string xpathImage = StringTable.Get( 90181 ) + oldKey + StringTable.Get( 16859 );
					string xpathTable = StringTable.Get( 90197 ) + oldKey + StringTable.Get( 16859 );

					HtmlNodeCollection nodesImage = doc.DocumentNode.SelectNodes( xpathImage );
					HtmlNodeCollection nodesTable = doc.DocumentNode.SelectNodes( xpathTable );

					var newKey = PrepereKeyValue( keys.Value );

					// SelectNodes returns null when nothing matches, so a pair is applied only if
					// both queries found nodes. If, for example, only the second query matched,
					// neither set is changed, and the new key is appended after the document
					// instead.
					if ( nodesImage != null && nodesTable != null )
					{
						ReplaceKey( nodesImage, oldKey, newKey );
						ReplaceKeyValues( nodesTable, oldKey, newKey );
						continue;
					}

					notReplacedKeys.Add( newKey );
				}

				var resultTextBuilder = new StringBuilder();
				using ( StringWriter sw = new StringWriter( resultTextBuilder ) )
				{
					doc.Save( sw );
				}

				// Missed keys are added after the saved document text, not inserted into it.
				if ( notReplacedKeys.Count > 0 )
					FormatContent( resultTextBuilder, notReplacedKeys );

				result = resultTextBuilder.ToString();
			}
			catch ( Exception ex )
			{
				LogHelper.LogInfo( StringTable.Get( 92085 ), new object[] { ex } );
			}

			return result;
		}

		static string PrepereKeyValue( string keyValue )
		{
			return keyValue.Replace( StringTable.Get( 97688 ), "" ).Replace( StringTable.Get( 21273 ), StringTable.Get( 19099 ) );
		}

		//------------------------------------------------------------------------------
		static void ReplaceKey( IEnumerable<HtmlNode> nide, string oldKey, string newKey )
		{
			if ( nide == null )
				return;

			foreach ( var node in nide )
			{
				ReplaceKeyValues( node, StringTable.Get( 59609 ), oldKey, newKey );
				ReplaceKeyValues( node, StringTable.Get( 92072 ), oldKey, newKey );
			}
		}

		static void ReplaceKeyValues( IEnumerable<HtmlNode> nide, string oldKey, string newKey )
		{
			if ( nide == null )
				return;

			foreach ( var node in nide )
				ReplaceKeyValues( node, StringTable.Get( 59609 ), oldKey, newKey );
		}

		static void ReplaceKeyValues( HtmlNode node, string attrKeys, string oldKey, string newKey )
		{
			if ( node == null )
				return;

			// Nodes without the attribute are left alone; Replace swaps every occurrence of the
			// old key in the value.
			if ( node.Attributes.Contains( attrKeys ) )
				node.Attributes[attrKeys].Value = node.Attributes[attrKeys].Value.Replace( oldKey, newKey );
		}

		//------------------------------------------------------------------------------
		static void FormatContent( StringBuilder resultTextBuilder, IEnumerable<string> newKeys )
		{
			foreach ( var newKey in newKeys )
				resultTextBuilder.Append( PrepereMissedKeyValue( newKey ) );
		}

		static StringBuilder PrepereMissedKeyValue( string newKey )
		{
			var result = new StringBuilder();
			result.AppendLine( StringTable.Get( 92050 ) );
			result.AppendLine( StringTable.Get( 92134 ) );
			result.Append( newKey );
			result.Append( StringTable.Get( 91956 ) );
			result.AppendLine( StringTable.Get( 91954 ) );
			result.Append( newKey );
			result.Append( StringTable.Get( 91961 ) );
			result.AppendLine( StringTable.Get( 27857 ) );
			result.AppendLine( StringTable.Get( 91942 ) );
			result.Append( newKey );
			result.Append( StringTable.Get( 91944 ) );
			result.AppendLine( StringTable.Get( 27857 ) );
			result.AppendLine( StringTable.Get( 27857 ) );
			return result;
		}
	}
}
