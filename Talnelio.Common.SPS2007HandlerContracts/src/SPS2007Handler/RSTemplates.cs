/*
 * Defines two serializable data types: one describing a site template and one describing a
 * resolved principal. All properties carry DataMember, so the data contract serializer includes
 * them; some template properties are also marked to become XML attributes under XmlSerializer.
 * RSPrincipalInfo can hold an array of further RSPrincipalInfo instances, so a serialized result
 * can nest several levels deep.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
	/// <summary>
	/// Under XmlSerializer, the properties marked XmlAttribute (Id through IsCustom) are written as
	/// attributes, while the unmarked ones stay child elements.
	/// </summary>
	[DataContract]
	public class RSTemplate
	{
		/// <summary>
		/// IsRootWebOnly and IsSubWebOnly are separate flags; nothing in this class stops both from
		/// being true at once.
		/// </summary>
		[DataMember]
		public bool IsRootWebOnly { get; set; }

		[DataMember]
		public string DisplayCategory { get; set; }

		[DataMember]
		public string FilterCategories { get; set; }

		[DataMember]
		public bool HasProvisionClass { get; set; }

		[DataMember]
		public bool IsSubWebOnly { get; set; }

		/// <summary>
		/// XmlAttribute affects only XmlSerializer output; the data contract serializer ignores it.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public int Id { get; set; }

		[DataMember]
		[XmlAttribute]
		public string Title { get; set; }

		[DataMember]
		[XmlAttribute]
		public string Name { get; set; }

		[DataMember]
		[XmlAttribute]
		public bool IsUnique { get; set; }

		[DataMember]
		[XmlAttribute]
		public bool IsHidden { get; set; }

		[DataMember]
		[XmlAttribute]
		public string ImageUrl { get; set; }

		[DataMember]
		[XmlAttribute]
		public bool IsCustom { get; set; }
		/// <summary>
		/// None of these members is required, so a count or Configuration missing from the
		/// serialized input stays at 0.
		/// </summary>
		[DataMember]
		public int Configuration { get; set; }
		[DataMember]
		public int DocumentLibraryCount { get; set; }
		[DataMember]
		public int ListTemplateCount { get; set; }
		[DataMember]
		public int WebPartCount { get; set; }
		[DataMember]
		public int WebPartGalleryCount { get; set; }

	}

	/// <summary>
	/// DataMember sits on the properties rather than the private fields, so serialization reads and
	/// writes through these getters and setters.
	/// </summary>
	[DataContract]
	public class RSPrincipalInfo
	{
		private string _accountName;
		[DataMember]
		public string AccountName
		{
			get { return _accountName; }
			set { _accountName = value; }
		}

		private Int32 _userInfoId;
		[DataMember]
		public Int32 UserInfoId
		{
			get { return _userInfoId; }
			set { _userInfoId = value; }
		}

		private string _displayName;
		[DataMember]
		public string DisplayName
		{
			get { return _displayName; }
			set { _displayName = value; }
		}

		private string _email;
		[DataMember]
		public string Email
		{
			get { return _email; }
			set { _email = value; }
		}

		private string _department;
		[DataMember]
		public string Department
		{
			get { return _department; }
			set { _department = value; }
		}
		private string _title;
		[DataMember]
		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		private bool _isResolved;
		[DataMember]
		public bool IsResolved
		{
			get { return _isResolved; }
			set { _isResolved = value; }
		}
		/// <summary>
		/// Starts as null; each nested item can hold its own MoreMatches array.
		/// </summary>
		private RSPrincipalInfo[] _moreMatches;
		/// <summary>
		/// IsNullable = false makes XmlSerializer leave out null array items instead of writing
		/// them as nil elements.
		/// </summary>
		[DataMember]
		[XmlArrayItem(IsNullable = false)]
		public RSPrincipalInfo[] MoreMatches
		{
			get { return _moreMatches; }
			set { _moreMatches = value; }
		}
		/// <summary>
		/// Holds the enum's zero value until it is set or deserialized.
		/// </summary>
		private RSSPPrincipalType _principalType;
		[DataMember]
		public RSSPPrincipalType PrincipalType
		{
			get { return _principalType; }
			set { _principalType = value; }
		}
	}
}
