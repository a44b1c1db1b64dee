using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic.Security
{
	/// <summary>
	/// Matches source group name wit target group name
	/// </summary>
	public class GroupNameToGroupName : GroupMatchingRule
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
			return base.IsMatching(source, (target.Name));
		}

		/// <summary>
		/// Returns a bool that indicates that the source matches the target.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public override bool IsMatching(Group source, string target)
		{
			return base.IsMatching((source.Name), target);
		}


		/// <summary>
		/// Returns a bool that indicates that the source matches the target.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public override bool IsMatching(Group source, Group target)
		{
			return base.IsMatching((source.Name), (target.Name));
		}
		#endregion
	}
}
