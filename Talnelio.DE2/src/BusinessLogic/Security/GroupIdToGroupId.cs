using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic.Security
{
	/// <summary>
	/// Mathces source group ID to target group ID
	/// </summary>
	public class GroupIdToGroupId : GroupMatchingRule
	{
		#region Public Methods


		/// <summary>
		/// Returns a bool that indicates that the source matches the target.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public override bool IsMatching(string source, Group target)
		{
			return base.IsMatching(source, ((target.Uid)));
		}

		/// <summary>
		/// Returns a bool that indicates that the source matches the target.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public override bool IsMatching(Group source, string target)
		{
			return base.IsMatching((source.Uid), target);
		}


		/// <summary>
		/// Returns a bool that indicates that the source matches the target.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public override bool IsMatching(Group source, Group target)
		{
			return base.IsMatching((source.Uid), (target.Uid));
		}
		#endregion
	}
}
