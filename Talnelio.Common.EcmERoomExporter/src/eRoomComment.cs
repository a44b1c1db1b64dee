/*
 * Turns eRoom topic comments into one HTML or plain-text block. GetComments reads a topic's items
 * in order, keeps only the comment items and rebuilds their reply tree from each comment's Level.
 * GetAllHtml and GetAllText then walk that tree recursively, sorting siblings by creation date and
 * rendering each node with GetHtml or GetText. A single comment can also be rendered directly,
 * without its replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using eRoomAPI = eRoom.eRoomAPI;

namespace Talnelio.Common.EcmERoomExporter
{
	/// <summary>
	/// One node of the rebuilt comment tree. Children starts empty and is filled only by
	/// GetComments.
	/// </summary>
	class eRoomComment
	{
		public eRoomComment()
		{
			this.Children = new List<eRoomComment>(0);
		}
		public String Title { get; set; }
		public String Creator { get; set; }
		public String CreatorOrganization { get; set; }
		public DateTime CreationDate { get; set; }
		public String ContentText { get; set; }
		public String ContentHtml { get; set; }
		/// <summary>
		/// Depth as reported by eRoom; GetComments compares this value between consecutive comments
		/// to decide parent and child.
		/// </summary>
		public Int32 Level { get; set; }
		public List<eRoomComment> Children { get; private set; }
	}

	static class eRoomCommentsUtils
	{
		#region eRoomCommentCreationComparer class
		class eRoomCommentCreationComparer : IComparer<eRoomComment>
		{
			static eRoomCommentCreationComparer()
			{
				eRoomCommentCreationComparer.Instance = new eRoomCommentCreationComparer();
			}
			/// <summary>
			/// Orders by CreationDate ascending and puts null entries after all others.
			/// </summary>
			public Int32 Compare(eRoomComment x, eRoomComment y)
			{
				if (x == null) return 1;
				if (y == null) return -1;
				return Comparer<DateTime>.Default.Compare(x.CreationDate, y.CreationDate);
			}

			public static eRoomCommentCreationComparer Instance { get; private set; }
		}
		#endregion

		/// <summary>
		/// Renders the title in bold, followed by the creator, organization and creation date in
		/// the form d MMM yy hh:mmtt, then the HTML body in a paragraph on the next line if there
		/// is one. A title starting with "Notes for version " that has no HTML body yields an empty
		/// string, which the callers drop.
		/// </summary>
		static String GetHtml(eRoomComment comment)
		{
			if (comment.Title.StartsWith("Notes for version ") && String.IsNullOrEmpty(comment.ContentHtml))
				return String.Empty;

			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("<B>{0}</B> ({1}, {2}, {3})", comment.Title, comment.Creator, comment.CreatorOrganization, comment.CreationDate.ToString("d MMM yy hh:mmtt"));
			if (!String.IsNullOrEmpty(comment.ContentHtml))
			    sb.AppendFormat("\r\n<P>{0}</P>", comment.ContentHtml);

		    return sb.ToString();
		}

		/// <summary>
		/// Text counterpart of GetHtml, with the same header and the same rule for empty version
		/// notes, checked against ContentText.
		/// </summary>
		static String GetText(eRoomComment comment)
		{
			if (comment.Title.StartsWith("Notes for version ") && String.IsNullOrEmpty(comment.ContentText))
				return String.Empty;

			StringBuilder sb = new StringBuilder();
			sb.Append(String.Format("{0} ({1}, {2}, {3})", comment.Title, comment.Creator, comment.CreatorOrganization, comment.CreationDate.ToString("d MMM yy hh:mmtt")));
			if (!String.IsNullOrEmpty(comment.ContentText))
				sb.Append(String.Format("\r\n{0}", comment.ContentText));
			return sb.ToString();
		}

		/// <summary>
		/// Renders a comment followed by its replies as a nested list. Children is sorted in place,
		/// so the tree's order changes as a side effect. The replies are still rendered even when
		/// the comment's own header is empty.
		/// </summary>
		static String GetAllHtml(eRoomComment comment)
		{
			StringBuilder sb = new StringBuilder();

			String commentHtml = GetHtml(comment);
			if (!String.IsNullOrEmpty(commentHtml))
				sb.AppendLine(commentHtml);

			if (comment.Children.Count > 0)
			{
				comment.Children.Sort(eRoomCommentCreationComparer.Instance);
				sb.AppendLine(GetAllHtml(comment.Children));
			}
			
			return sb.ToString();
		}

		/// <summary>
		/// Plain-text counterpart of GetAllHtml; it also sorts Children in place.
		/// </summary>
		static String GetAllText(eRoomComment comment)
		{
			StringBuilder sb = new StringBuilder();

			String commentText = GetText(comment);
			if (!String.IsNullOrEmpty(commentText))
				sb.AppendLine(commentText);

			if (comment.Children.Count > 0)
			{
				comment.Children.Sort(eRoomCommentCreationComparer.Instance);
				sb.AppendLine(GetAllText(comment.Children));
			}
		
			return sb.ToString();
		}

		/// <summary>
		/// Wraps the sorted comments in one &lt;UL&gt; and puts each non-empty rendering in its own
		/// &lt;LI&gt;. An empty input gives an empty string rather than an empty list.
		/// </summary>
		static String GetAllHtml(IEnumerable<eRoomComment> comments)
		{
			StringBuilder sb = new StringBuilder();
			List<eRoomComment> cmnts = new List<eRoomComment>(comments);
			if (cmnts.Count > 0)
			{
				sb.AppendLine("<UL>");
				cmnts.Sort(eRoomCommentCreationComparer.Instance);
				foreach (eRoomComment childComment in cmnts)
				{
					String msg = GetAllHtml(childComment);
					if (!String.IsNullOrEmpty(msg))
					{
						sb.AppendLine("<LI>");
						sb.AppendLine(msg);
						sb.AppendLine("</LI>");
					}
				}
				sb.AppendLine("</UL>");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Writes each non-empty rendering followed by ten '-' characters. The dashes have no line
		/// break after them, so the next comment starts on the same line, right after them.
		/// </summary>
		static String GetAllText(IEnumerable<eRoomComment> comments)
		{
			StringBuilder sb = new StringBuilder();
			List<eRoomComment> cmnts = new List<eRoomComment>(comments);
			if (cmnts.Count > 0)
			{
				cmnts.Sort(eRoomCommentCreationComparer.Instance);
				foreach (eRoomComment childComment in cmnts)
				{
					String msg = GetAllText(childComment);
					if (!String.IsNullOrEmpty(msg))
					{
                        sb.AppendLine(msg);
                        sb.Append('-', 10);
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Entry point for a whole topic: builds the tree and renders it as nested HTML lists.
		/// </summary>
		public static String GetTopicCommentsHtml(eRoomAPI.IERUTopic topic)
		{	
			return GetAllHtml(eRoomCommentsUtils.GetComments(topic));
		}

		public static String GetTopicCommentsText(eRoomAPI.IERUTopic topic)
		{
			return GetAllText(eRoomCommentsUtils.GetComments(topic));
		}

		public static String GetCommentHtml(eRoomAPI.IERUComment comment)
		{
			return GetHtml(FromComment(comment));
		}

		public static String GetCommentText(eRoomAPI.IERUComment comment)
		{
			return GetText(FromComment(comment));
		}

		static IEnumerable<eRoomComment> GetAll(eRoomComment comment)
		{
			List<eRoomComment> comments = new List<eRoomComment>() { comment };
			foreach (eRoomComment child in comment.Children)
				comments.AddRange(GetAll(child));
			return comments;
		}	

		/// <summary>
		/// Copies the fields of an eRoom comment into an eRoomComment with no children.
		/// </summary>
		static eRoomComment FromComment(eRoomAPI.IERUComment comment)
		{
			return new eRoomComment()
			{
				ContentHtml = comment.Body.Html,
				ContentText = comment.Body.Text,
				CreationDate = comment.CreateDate,
				Creator = comment.Creator.User.DisplayName,
				CreatorOrganization = comment.Creator.User.Organization,
				Title = comment.Name,
				Level = comment.Level
			};
		}

		/// <summary>
		/// Returns null for any item that is not a comment, and GetComments uses that null to skip
		/// it.
		/// </summary>
		static eRoomComment FromItem(eRoomAPI.IERUItem item)
		{
			if (!(item is eRoomAPI.IERUComment)) return null;
			return new eRoomComment()
			{
				ContentHtml = ((eRoomAPI.IERUComment)item).Body.Html,
				ContentText = ((eRoomAPI.IERUComment)item).Body.Text,
				CreationDate = item.CreateDate,
				Creator = item.Creator.User.DisplayName,
				CreatorOrganization = item.Creator.User.Organization,
				Title = item.Name,
				Level = ((eRoomAPI.IERUComment)item).Level
			};
		}

		/// <summary>
		/// Rebuilds the reply tree from a flat sequence in which each reply follows its parent. The
		/// stack holds the path from the current root to the last comment. Example with levels 1,
		/// 2, 2, 1, 3 for A to E: A becomes a root, B goes under A, C pops B and goes under A, D
		/// pops C and A and becomes a root, and E goes under D.
		/// </summary>
		static IEnumerable<eRoomComment> GetComments(eRoomAPI.IERUTopic topic)
		{
			Stack<eRoomComment> stck = new Stack<eRoomComment>();
			List<eRoomComment> comments = new List<eRoomComment>();
			foreach (eRoomAPI.IERUItem item in topic.TopicItems)
			{
				eRoomComment comment = FromItem(item);
				if (comment != null)
				{
					//no comments exist

					if (stck.Count == 0)
					{
						comments.Add(comment);
						stck.Push(comment);
					}
					//staying on the same level
					else if (stck.Peek().Level == comment.Level)
					{
						stck.Pop();
						if (stck.Count == 0)
						{
							comments.Add(comment);
							stck.Push(comment);
						}
						else
						{
							stck.Peek().Children.Add(comment);
							stck.Push(comment);
						}
					}
					//going down the levels
					else if (stck.Peek().Level < comment.Level)
					{
						stck.Peek().Children.Add(comment);
						stck.Push(comment);
					}
					//going up the levels
					else
					{
						// Pops every entry at the same or a deeper level. Whatever remains on top
						// is the nearest shallower comment and becomes the parent; if the stack is
						// empty, the comment becomes a root.
						while (stck.Count > 0 && stck.Peek().Level >= comment.Level)
							stck.Pop();
						if (stck.Count == 0)
						{
							comments.Add(comment);
							stck.Push(comment);
						}
						else
						{
							stck.Peek().Children.Add(comment);
							stck.Push(comment);
						}
					}
				}
			}

			return comments;
		}
	}
}
