/*
 * Keeps a one-to-one mapping from source groups to target groups as SecurityGroupsPair objects
 * keyed by the source group, using the same ownership, event and removal-tracking pattern as
 * SecurityEntityMapping. Add ignores a pair equal to one already stored and otherwise replaces any
 * pair for the same source. GenerateSuggestion gathers groups from both securities and registers
 * each target group with a GroupMappingSuggestor under its display name. For each source whose
 * current target is not among those groups, it takes the first suggestion, or the CreateNewGroup
 * placeholder when there is none and Options.OptionAutoMapUnmappedGroups is set. The removal
 * handlers react only to Group entities.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.Common.Security.GroupMappings;

namespace Talnelio.DE2.BusinessLogic.Security
{
	public class SecurityGroupsMapping : IEnumerable<SecurityGroupsPair>, ICloneable, IDisposable
	{
		/// <summary>
		/// Every auto-mapped group that receives no suggestion points to this one shared instance.
		/// </summary>
		public static readonly Group CreateNewGroup = new Group(@"!<Create New Group>!", @"!<Create New Group>!", "Create new group", "");
		public static readonly string NewDummyGroupID = "{1E0770E6-7D9C-4ae8-B8C5-4A20FAD7121F}";

		/// <summary>
		/// Keyed by the source group, so each source has at most one pair.
		/// </summary>
		private readonly Dictionary<SecurityEntity, SecurityGroupsPair> _sourceToPair = new Dictionary<SecurityEntity, SecurityGroupsPair>();

		private readonly InfoStoreSecurity _sourceSecurity;
		private readonly InfoStoreSecurity _targetSecurity;

		public SecurityGroupsMapping(InfoStoreSecurity sourceSecurity, InfoStoreSecurity targetSecurity)
		{
			if (sourceSecurity == null)
			{
				throw new NullReferenceException("sourceSecurity");
			}
			if (targetSecurity == null)
			{
				throw new NullReferenceException("targetSecurity");
			}

			_sourceSecurity = sourceSecurity;
			_targetSecurity = targetSecurity;
		}

		public void Dispose()
		{
			Dispose(true);

			// This object will be cleaned up by the Dispose method.
			// Therefore, you should call GC.SupressFinalize to
			// take this object off the finalization queue
			// and prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// If disposing equals true, dispose all managed
			// and unmanaged resources.
			if (disposing)
			{
				// Dispose managed resources.
				_sourceSecurity.EntityRemoved -= OnSourceSecurityGroupRemoved;
				_targetSecurity.EntityRemoved -= OnTargetSecurityGroupRemoved;
			}
		}

		/// <summary>
		/// Must be called for the mapping to track removals; neither the constructor nor Clone
		/// subscribes.
		/// </summary>
		internal void Register()
		{
			_sourceSecurity.EntityRemoved += OnSourceSecurityGroupRemoved;
			_targetSecurity.EntityRemoved += OnTargetSecurityGroupRemoved;

		}

		public event EventHandler<SecurityGroupPairEventArgs> SecurityGroupPairAdded;
		public event EventHandler<SecurityGroupPairEventArgs> SecurityGroupPairRemoved;

		private void RaiseSecurityGroupPairAdded(SecurityGroupsPair pair)
		{
			if (SecurityGroupPairAdded != null)
			{
				SecurityGroupPairAdded(this, new SecurityGroupPairEventArgs(pair, this));
			}
		}

		private void RaiseSecurityGroupPairRemoved(SecurityGroupsPair pair)
		{
			if (SecurityGroupPairRemoved != null)
			{
				SecurityGroupPairRemoved(this, new SecurityGroupPairEventArgs(pair, this));
			}
		}

		/// <summary>
		/// If an equal pair is already stored, Add returns without raising any event. A pair owned
		/// by any mapping throws, and a different pair for the same source is removed first, so the
		/// removed event fires before the added one.
		/// </summary>
		public void Add(SecurityGroupsPair pair)
		{
			if (ContainsSimilar(pair))
			{
				return;
			}

			if (pair == null)
			{
				return;
			}
			if (pair.Mapping != null)
			{
				throw new ArgumentException("Cannot add or insert the securityGroup pair in more than one place. You must first remove it from its current location or clone it.");
			}
			SecurityGroupsPair oldPair;
			if (_sourceToPair.TryGetValue(pair.SourceGroup, out oldPair))
			{
				Remove(oldPair);
			}
			pair.Mapping = this;
			_sourceToPair[pair.SourceGroup] = pair;

			RaiseSecurityGroupPairAdded(pair);
		}

		/// <summary>
		/// Wraps the groups in a fresh pair. If an equal pair is already stored, that pair stays,
		/// and the returned new pair is not part of the mapping.
		/// </summary>
		public SecurityGroupsPair Add(Group sourceGroup, Group targetGroup)
		{
			if (sourceGroup == null)
			{
				throw new ArgumentNullException("sourceGroup");
			}
			if (targetGroup == null)
			{
				throw new ArgumentNullException("targetGroup");
			}

			var securityGroupPair = new SecurityGroupsPair(sourceGroup, targetGroup);
			Add(securityGroupPair);
			return securityGroupPair;
		}

		public void AddRange(IEnumerable c)
		{
			foreach (SecurityGroupsPair securityGroup in c.OfType<SecurityGroupsPair>())
			{
				Add(securityGroup);
			}
		}

		/// <summary>
		/// Each pair must be stored: Remove throws on the first one that is not, and pairs removed
		/// before it stay removed.
		/// </summary>
		public void RemoveRange(IEnumerable c)
		{
			foreach (SecurityGroupsPair securityGroup in c.OfType<SecurityGroupsPair>())
			{
				Remove(securityGroup);
			}
		}

		/// <summary>
		/// Contains compares against all values using SecurityGroupsPair.Equals. The removed event
		/// fires after the dictionary entry is gone but before pair.Mapping is cleared.
		/// </summary>
		public void Remove(SecurityGroupsPair pair)
		{
			if (pair == null)
			{
				throw new ArgumentNullException("pair");
			}
			if (!Contains(pair))
			{
				throw new ArgumentException("Provided pair is not part of the mapping", "pair");
			}
			SecurityGroupsPair mappedPair;
			if (_sourceToPair.TryGetValue(pair.SourceGroup, out mappedPair) && mappedPair.Equals(pair))
			{
				_sourceToPair.Remove(pair.SourceGroup);
			}

			RaiseSecurityGroupPairRemoved(pair);

			pair.Mapping = null;
		}

		/// <summary>
		/// Does nothing when the source is unmapped or mapped to a different target.
		/// </summary>
		public void Remove(Group sourceGroup, Group targetGroup)
		{
			if (sourceGroup == null)
			{
				throw new ArgumentNullException("sourceGroup");
			}
			if (targetGroup == null)
			{
				throw new ArgumentNullException("targetGroup");
			}

			var pair = GetPair(sourceGroup, targetGroup);

			if (pair != null)
			{
				Remove(pair);
			}
		}

		public bool IsMapped(Group sourceGroup)
		{
			if (sourceGroup == null)
			{
				throw new ArgumentNullException("sourceGroup");
			}
			SecurityGroupsPair mappedPair;
			_sourceToPair.TryGetValue(sourceGroup, out mappedPair);

			return (mappedPair != null);
		}

		public SecurityGroupsPair GetPair(Group sourceGroup, Group targetGroup)
		{
			if (sourceGroup == null)
			{
				throw new ArgumentNullException("sourceGroup");
			}
			if (targetGroup == null)
			{
				throw new ArgumentNullException("targetGroup");
			}

			SecurityGroupsPair pair;
			_sourceToPair.TryGetValue(sourceGroup, out pair);
			if (pair != null && pair.TargetGroup == targetGroup)
			{
				return pair;
			}

			return null;
		}

		/// <summary>
		/// Unlike SecurityEntityMapping.GetTarget, there is no default fallback, so an unmapped
		/// source gives null.
		/// </summary>
		public Group GetTarget(Group sourceGroup)
		{
			if (sourceGroup == null)
			{
				throw new ArgumentNullException("sourceGroup");
			}

			SecurityGroupsPair pair;
			_sourceToPair.TryGetValue(sourceGroup, out pair);

			return pair == null ? null : pair.TargetGroup;
		}

		/// <summary>
		/// Source groups come from the source items and target groups from the single target item;
		/// the group overload then does the matching.
		/// </summary>
		public void GenerateSuggestion(InfoItemCollection sourceItems, InfoItem targetItem)
		{
			var sourceGroups = _sourceSecurity.GetMappingGroups(sourceItems);

			var targetGroups = _targetSecurity.GetMappingGroups(targetItem);

			GenerateSuggestion(sourceGroups, targetGroups);
		}

		/// <summary>
		/// Every target is registered before any source is queried. A source keeps its pair when
		/// its current target is among targetGroups; otherwise the first suggestion replaces it.
		/// Example: S is mapped to T, T is not in targetGroups, and the suggestions are [U, V]; the
		/// result is the pair (S,U), with removed raised for (S,T) and added raised for (S,U).
		/// </summary>
		public void GenerateSuggestion(GroupCollection sourceGroups, GroupCollection targetGroups)
		{
			var sourceCount = sourceGroups.Count;
			var targetCount = targetGroups.Count;

			var groupMappingSuggestor = new GroupMappingSuggestor();

			for (var i = 0; i < targetCount; i++)
			{
				var targetGroup = targetGroups[i];

				// Each target group is registered together with the display name of its security
				// entity item in the target security.
				var item = _targetSecurity.GetSecurityEntityItem(targetGroup);
				groupMappingSuggestor.AddEntity(targetGroup, item.DisplayName);
			}

			for (var i = 0; i < sourceCount; i++)
			{
				var sourceGroup = sourceGroups[i];
				var target = GetTarget(sourceGroup);

				var contains = targetGroups.Contains(target);
				if (target != null && contains)
				{
					continue;
				}
				{

					var suggestions = groupMappingSuggestor.GetSuggestions(sourceGroup);
					// With no suggestions, the source is mapped to CreateNewGroup only when the
					// option is set. Otherwise any existing pair is left in place, even one whose
					// target is outside targetGroups.
					if (suggestions == null || (suggestions != null && !suggestions.Any()))
					{
						if (Options.OptionAutoMapUnmappedGroups)
						{
							Add(sourceGroup, CreateNewGroup);
						}
					}
					else if (suggestions != null && suggestions.Any())
					{
						// Suggestions are taken in the suggestor's order, and only the first is
						// used.
						var bestMatch = suggestions.FirstOrDefault();
						if (bestMatch != null)
						{
							// Removes the old pair through GetPair before adding, so the removed
							// event fires ahead of the added one.
							if (IsMapped(sourceGroup))
							{
								Remove(sourceGroup, target);
							}
							Add(sourceGroup, bestMatch);
						}
						else
						{
							if (Options.OptionAutoMapUnmappedGroups)
							{
								Add(sourceGroup, CreateNewGroup);
							}
						}
					}
				}
			}
		}

		public bool Contains(SecurityGroupsPair pair)
		{
			return _sourceToPair.ContainsValue(pair);
		}

		/// <summary>
		/// True only when the pair stored for the source equals the given pair by
		/// SecurityGroupsPair.Equals.
		/// </summary>
		public bool ContainsSimilar(SecurityGroupsPair pair)
		{
			SecurityGroupsPair storedGroupPair;
			return _sourceToPair.TryGetValue(pair.SourceGroup, out storedGroupPair) && storedGroupPair.Equals(pair);
		}

		public int Count
		{
			get { return _sourceToPair.Count; }
		}

		public InfoStoreSecurity SourceSecurity
		{
			get { return _sourceSecurity; }
		}

		public InfoStoreSecurity TargetSecurity
		{
			get { return _targetSecurity; }
		}
		public int Id { get; set; }

		/// <summary>
		/// Enumerates the dictionary values directly, so changing the mapping during enumeration
		/// makes the enumerator throw.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return _sourceToPair.Values.GetEnumerator();
		}

		/// <summary>
		/// The copy shares both securities and holds clones of each pair. It has no subscribers and
		/// is not registered for removals.
		/// </summary>
		public object Clone()
		{
			var clonedMapping = new SecurityGroupsMapping(_sourceSecurity, _targetSecurity);

			clonedMapping.ClearEvents();

			foreach (SecurityGroupsPair securityGroup in this)
			{
				clonedMapping.Add((SecurityGroupsPair)securityGroup.Clone());
			}
			return clonedMapping;
		}

		private void ClearEvents()
		{
			SecurityGroupPairAdded = null;
			SecurityGroupPairRemoved = null;
		}

		/// <summary>
		/// Ignores entities that are not Group. Matching pairs are buffered with ToList before
		/// removal, since Remove changes the dictionary being enumerated.
		/// </summary>
		private void OnSourceSecurityGroupRemoved(object sender, SecurityEntityEventArgs e)
		{
			if (!(e.Entity is Group))
			{
				return;
			}

			foreach (SecurityGroupsPair pair in this.Where(pair => pair.SourceGroup == e.Entity).ToList())
			{
				Remove(pair);
			}
		}

		/// <summary>
		/// Matches on the target group instead of the source, so every source mapped to the removed
		/// target loses its pair.
		/// </summary>
		private void OnTargetSecurityGroupRemoved(object sender, SecurityEntityEventArgs e)
		{
			if (!(e.Entity is Group))
			{
				return;
			}

			foreach (SecurityGroupsPair pair in this.Where(pair => pair.TargetGroup == e.Entity).ToList())
			{
				Remove(pair);
			}
		}

		#region IGenericEnumerable Members

		IEnumerator<SecurityGroupsPair> IEnumerable<SecurityGroupsPair>.GetEnumerator()
		{
			return _sourceToPair.Values.GetEnumerator();
		}

		#endregion
	}

}
