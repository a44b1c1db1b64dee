using System;
using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic.Security
{
	/// <summary>
	/// Base for rules deciding whether a source group matches a target group by one attribute.
	/// </summary>
	public abstract class GroupMatchingRule
	{
		#region Public Methods
		/// <summary>
		/// Returns a bool that indicates that the source matches the target.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public abstract bool IsMatching(string source, Group target);

		/// <summary>
		/// Returns a bool that indicates that the source matches the target.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public abstract bool IsMatching(Group source, string target);

		/// <summary>
		/// Returns a bool that indicates that the source matches the target.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public abstract bool IsMatching(Group source, Group target);


		/// <summary>
		/// Returns a bool that indicates that the source matches the target.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public bool IsMatching(string source, string target)
		{
			if (String.IsNullOrEmpty(source) || String.IsNullOrEmpty(target))
				return false;
			if (source.Trim().Length == 0 || target.Trim().Length == 0)
				return false;
			return ((String.Compare(source, target, true) == 0));
		}

		#endregion	
	}
}
