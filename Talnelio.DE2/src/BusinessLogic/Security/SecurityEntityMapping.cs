/*
 * Keeps a one-to-one mapping from source security entities to target entities, stored as
 * SecurityEntityPair objects in a dictionary keyed by the source entity. Add and Remove set and
 * clear each pair's Mapping back-reference and raise the added and removed events, so a pair is
 * owned by at most one mapping at a time. After Register, the removal of an entity from either
 * InfoStoreSecurity drops every pair that uses it, and Dispose detaches those handlers again.
 * GenerateSuggestion adds pairs only for source entities that are not yet mapped, picking among
 * the suggestor's candidates by entity type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.Common.Security.EntityMappings;

namespace Talnelio.DE2.BusinessLogic.Security
{
	public class SecurityEntityMapping : IEnumerable<SecurityEntityPair>, ICloneable, IDisposable
	{

		/// <summary>
		/// Keyed by source entity, so a source has at most one pair, and adding a second pair for
		/// the same source replaces the first.
		/// </summary>
		private readonly Dictionary<SecurityEntity, SecurityEntityPair> _sourceToPair =
			new Dictionary<SecurityEntity, SecurityEntityPair>();

		public const string MappedToEmpty = "{D3A98B62-323C-4130-AA18-2CA791C9E57A}";

		private readonly InfoStoreSecurity _sourceSecurity;
		private readonly InfoStoreSecurity _targetSecurity;

		/// <summary>
		/// A null security throws NullReferenceException with the parameter name as its message,
		/// before any field is set.
		/// </summary>
		public SecurityEntityMapping(InfoStoreSecurity sourceSecurity, InfoStoreSecurity targetSecurity)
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

		/// <summary>
		/// Detaches exactly the two handlers Register attached; afterwards, removals in either
		/// security no longer change this mapping.
		/// </summary>
		private void Dispose(bool disposing)
		{
			// If disposing equals true, dispose all managed
			// and unmanaged resources.
			if (disposing)
			{
				// Dispose managed resources.
				_sourceSecurity.EntityRemoved -= OnSourceSecurityEntityRemoved;
				_targetSecurity.EntityRemoved -= OnTargetSecurityEntityRemoved;
			}
		}

		/// <summary>
		/// Must be called for the mapping to follow entity removals. Neither the constructor nor
		/// Clone subscribes, so a clone ignores removals until Register is called on it.
		/// </summary>
		internal void Register()
		{
			_sourceSecurity.EntityRemoved += OnSourceSecurityEntityRemoved;
			_targetSecurity.EntityRemoved += OnTargetSecurityEntityRemoved;
		}

		public event EventHandler<SecurityEntityPairEventArgs> SecurityEntityPairAdded;
		public event EventHandler<SecurityEntityPairEventArgs> SecurityEntityPairRemoved;

		/// <summary>
		/// The event args carry both the pair and this mapping, so one handler can serve several
		/// mappings.
		/// </summary>
		private void RaiseSecurityEntityPairAdded(SecurityEntityPair pair)
		{
			if (SecurityEntityPairAdded != null)
			{
				SecurityEntityPairAdded(this, new SecurityEntityPairEventArgs(pair, this));
			}
		}

		private void RaiseSecurityEntityPairRemoved(SecurityEntityPair pair)
		{
			if (SecurityEntityPairRemoved != null)
			{
				SecurityEntityPairRemoved(this, new SecurityEntityPairEventArgs(pair, this));
			}
		}

		/// <summary>
		/// A null pair is ignored, but a pair that already belongs to any mapping throws, even when
		/// that mapping is this one. Any existing pair for the same source is removed first, so
		/// subscribers see the removed event before the added event. Example: with A mapped to X,
		/// adding (A,Y) raises removed for (A,X), then added for (A,Y).
		/// </summary>
		public void Add(SecurityEntityPair pair)
		{
			if (pair == null)
			{
				return;
			}

			if (pair.Mapping != null)
			{
				throw new ArgumentException("Cannot add or insert the securityEntity pair in more than one place. You must first remove it from its current location or clone it.");
			}
			SecurityEntityPair oldPair;
			if (_sourceToPair.TryGetValue(pair.SourceEntity, out oldPair))
			{
				Remove(oldPair);
			}
			pair.Mapping = this;
			_sourceToPair[pair.SourceEntity] = pair;

			RaiseSecurityEntityPairAdded(pair);
		}

		/// <summary>
		/// Builds a new, unowned pair and passes it to Add(pair), so the same replacement and
		/// events apply; the returned pair is the stored instance.
		/// </summary>
		public SecurityEntityPair Add(SecurityEntity sourceEntity, SecurityEntity targetEntity)
		{
			if (sourceEntity == null)
			{
				throw new ArgumentNullException("sourceEntity");
			}
			if (targetEntity == null)
			{
				throw new ArgumentNullException("targetEntity");
			}

			var securityEntityPair = new SecurityEntityPair(sourceEntity, targetEntity);
			Add(securityEntityPair);
			return securityEntityPair;
		}

		/// <summary>
		/// OfType skips items that are not SecurityEntityPair and also skips null entries.
		/// </summary>
		public void AddRange(IEnumerable c)
		{
			foreach (SecurityEntityPair securityEntity in c.OfType<SecurityEntityPair>())
			{
				Add(securityEntity);
			}
		}

		/// <summary>
		/// Unlike AddRange, every pair must be in the mapping: Remove throws on the first one that
		/// is not, and pairs removed before it stay removed.
		/// </summary>
		public void RemoveRange(IEnumerable c)
		{
			foreach (SecurityEntityPair securityEntity in c.OfType<SecurityEntityPair>())
			{
				Remove(securityEntity);
			}
		}

		/// <summary>
		/// Membership is tested with SecurityEntityPair.Equals, which compares the source and
		/// target entities. The removed event fires after the entry leaves the dictionary but while
		/// pair.Mapping still points here.
		/// </summary>
		public void Remove(SecurityEntityPair pair)
		{
			if (pair == null)
			{
				throw new ArgumentNullException("pair");
			}
			if (!Contains(pair))
			{
				throw new ArgumentException("Provided pair is not part of the mapping", "pair");
			}
			SecurityEntityPair mappedPair;
			if (_sourceToPair.TryGetValue(pair.SourceEntity, out mappedPair) && mappedPair.Equals(pair))
			{
				_sourceToPair.Remove(pair.SourceEntity);
			}

			RaiseSecurityEntityPairRemoved(pair);

			pair.Mapping = null;
		}

		/// <summary>
		/// Unlike Remove(pair), a source that is unmapped or mapped to another target is silently
		/// ignored, because GetPair returns null.
		/// </summary>
		public void Remove(SecurityEntity sourceEntity, SecurityEntity targetEntity)
		{
			if (sourceEntity == null)
			{
				throw new ArgumentNullException("sourceEntity");
			}
			if (targetEntity == null)
			{
				throw new ArgumentNullException("targetEntity");
			}

			var pair = GetPair(sourceEntity, targetEntity);

			if (pair != null)
			{
				Remove(pair);
			}
		}

		public bool IsMapped(SecurityEntity sourceEntity)
		{
			if (sourceEntity == null)
			{
				throw new ArgumentNullException("sourceEntity");
			}
			SecurityEntityPair mappedPair;
			_sourceToPair.TryGetValue(sourceEntity, out mappedPair);

			return (mappedPair != null);
		}

		/// <summary>
		/// Returns the stored pair only when its target is the given target by ==; a source mapped
		/// elsewhere yields null.
		/// </summary>
		public SecurityEntityPair GetPair(SecurityEntity sourceEntity, SecurityEntity targetEntity)
		{
			if (sourceEntity == null)
			{
				throw new ArgumentNullException("sourceEntity");
			}
			if (targetEntity == null)
			{
				throw new ArgumentNullException("targetEntity");
			}

			SecurityEntityPair pair;
			// ReSharper disable once PossibleNullReferenceException
			// ReSharper disable once UnusedVariable
			if (_sourceToPair.TryGetValue(sourceEntity, out pair) && pair != null && pair.TargetEntity == targetEntity)
			{
				return pair;
			}

			return null;
		}

		/// <summary>
		/// Falls back to the pair stored for InfoStoreSecurity.DefaultUser when the source has
		/// none, so unmapped sources resolve to the default user's target; the result is null only
		/// if neither is mapped.
		/// </summary>
		public SecurityEntity GetTarget(SecurityEntity sourceEntity)
		{
			if (sourceEntity == null)
			{
				throw new ArgumentNullException("sourceEntity");
			}

			SecurityEntityPair pair;
			if (!_sourceToPair.TryGetValue(sourceEntity, out pair))
			{
				_sourceToPair.TryGetValue(InfoStoreSecurity.DefaultUser, out pair);
			}

			return pair == null ? null : pair.TargetEntity;
		}

		/// <summary>
		/// Same as the three-argument overload, with an empty collection of extra targets.
		/// </summary>
		public void GenerateSuggestion(InfoItemCollection sourceItems, InfoItem targetItem)
		{
			GenerateSuggestion(sourceItems, targetItem, new SecurityEntityCollection(0));
		}

		/// <summary>
		/// Candidate targets are the entities available to the target item's ACL, or every target
		/// entity when targetItem is null, plus additionalTargetEntities. Sources already in the
		/// mapping keep their pairs. Only unmapped sources are passed to the suggestor, and a
		/// source with no suitable suggestion stays unmapped.
		/// </summary>
		public void GenerateSuggestion(InfoItemCollection sourceItems, InfoItem targetItem, SecurityEntityCollection additionalTargetEntities)
		{
			var sourceEntities = _sourceSecurity.GetMappingEntities(sourceItems, false);

			IEnumerable<SecurityEntity> targetEntities;
			if (targetItem != null)
			{
				targetEntities = _targetSecurity.GetAclAvailableEntities(targetItem);
			}
			else
			{
				targetEntities = _targetSecurity.Entities;
			}


			int additionalTargetSecurityEntitiesCount = 0;
			int targetSecurityEntitiesCount = 0;
			if (additionalTargetEntities != null)
			{
				additionalTargetSecurityEntitiesCount = additionalTargetEntities.Count;
			}
			if (targetEntities != null)
			{
				targetSecurityEntitiesCount = targetEntities.Count();
			}
			// Capacity is the sum of both counts, and a missing collection counts as zero.
			var combinedTargetSecurityEntities = new SecurityEntityCollection(targetSecurityEntitiesCount + additionalTargetSecurityEntitiesCount);
			if (targetEntities != null)
			{
				combinedTargetSecurityEntities.AddRange(targetEntities);
			}
			if (additionalTargetEntities != null)
			{
				// ReSharper disable once PossibleNullReferenceException
				combinedTargetSecurityEntities.AddRange(additionalTargetEntities);
			}

			var sourceCount = sourceEntities.Count;
			var targetCount = combinedTargetSecurityEntities.Count;

			var entityMappingSuggestor = new EntityMappingSuggestor();

			// Every target is registered with the suggestor before any source is queried.
			for (var i = 0; i < targetCount; i++)
			{
				entityMappingSuggestor.AddEntity(combinedTargetSecurityEntities[i]);
			}

			for (var i = 0; i < sourceCount; i++)
			{
				var sourceEntity = sourceEntities[i];

				if (!_sourceToPair.ContainsKey(sourceEntity))
				{
					var suggestions = entityMappingSuggestor.GetSuggestions(sourceEntity);
					if (suggestions != null)
					{
						if (suggestions.Any())
						{
							var bestMatch = GetBestMatch(sourceEntity, suggestions);
							if (bestMatch != null)
							{
								// Goes through Add, so each new pair raises the added event.
								Add(sourceEntity, bestMatch);
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Returns the first candidate, in enumeration order, whose type IsSameType accepts against
		/// the source entity's type. Returns null when no candidate qualifies or when the input is
		/// null or empty.
		/// </summary>
		private static SecurityEntity GetBestMatch(SecurityEntity entityToMatch, IEnumerable<SecurityEntity> matches)
		{
			if ((entityToMatch == null) || (matches == null) || (!matches.Any()))
			{
				return null;
			}

			var type = entityToMatch.GetType();

			SecurityEntity partialMatch = null;

			if (string.IsNullOrEmpty(entityToMatch.Name))
			{
				var nameWithoutDomain = string.Empty;
			}
			else
			{
				GetNameWithoutDomain(entityToMatch.Name);
			}

			foreach (var match in matches)
			{
				var testType = match.GetType();
				if (IsSameType(type, testType))
				{
					return match;
				}

			}

			if (partialMatch == null)
			{
				return matches.FirstOrDefault(match => IsSameType(type, match.GetType()));
			}
			return partialMatch;
		}

		/// <summary>
		/// Returns a backslash followed by everything after the first character found from
		/// StringSplits.Slashes, or followed by the whole name when none occurs; for example,
		/// "admins" with no such character gives "\admins".
		/// </summary>
		private static string GetNameWithoutDomain(string name)
		{
			var slashIndex = name.IndexOfAny(StringSplits.Slashes);
			if (slashIndex < 0)
			{
				return @"\" + name;
			}

			return @"\" + name.Substring(slashIndex + 1);
		}

		/// <summary>
		/// Two types count as the same when they share a direct base type or one derives from the
		/// other. A type compared with itself also passes, because its base type is equal.
		/// </summary>
		private static bool IsSameType(Type type1, Type type2)
		{
			return (type1.BaseType == type2.BaseType) || (type2.IsSubclassOf(type1)) || (type1.IsSubclassOf(type2));
		}

		/// <summary>
		/// ContainsValue scans all values linearly and compares them with
		/// SecurityEntityPair.Equals.
		/// </summary>
		public bool Contains(SecurityEntityPair pair)
		{
			return _sourceToPair.ContainsValue(pair);
		}


		/// <summary>
		/// Looks up by source and compares the targets with ==, so a different pair instance
		/// holding the same entities also counts.
		/// </summary>
		public bool ContainsSimilar(SecurityEntityPair pair)
		{
			SecurityEntityPair storedEntityPair;
			if (!_sourceToPair.TryGetValue(pair.SourceEntity, out storedEntityPair))
			{
				return false;
			}
			return (storedEntityPair.TargetEntity == pair.TargetEntity);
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
		/// Enumerates the dictionary values directly, so adding or removing pairs during
		/// enumeration makes the enumerator throw.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return _sourceToPair.Values.GetEnumerator();
		}

		/// <summary>
		/// The copy shares both InfoStoreSecurity objects but holds clones of every pair. Each
		/// clone is unowned, so Add accepts it. The copy has no event subscribers, is not
		/// registered for removals and does not copy Id.
		/// </summary>
		public object Clone()
		{
			var clonedMapping = new SecurityEntityMapping(_sourceSecurity, _targetSecurity);

			clonedMapping.ClearEvents();

			foreach (SecurityEntityPair securityEntityPair in this)
			{
				clonedMapping.Add((SecurityEntityPair)securityEntityPair.Clone());
			}
			return clonedMapping;
		}

		private void ClearEvents()
		{
			SecurityEntityPairAdded = null;
			SecurityEntityPairRemoved = null;
		}

		/// <summary>
		/// ToList buffers the matching pairs before any Remove, because removing from the
		/// dictionary while the query still enumerates it would throw.
		/// </summary>
		private void OnSourceSecurityEntityRemoved(object sender, SecurityEntityEventArgs e)
		{
			foreach (var pair in this.AsParallel().Where(p => p.SourceEntity == e.Entity).ToList())
			{
				Remove(pair);
			}
		}

		private void OnTargetSecurityEntityRemoved(object sender, SecurityEntityEventArgs e)
		{
			foreach (var pair in this.AsParallel().Where(p => p.TargetEntity == e.Entity).ToList())
			{
				Remove(pair);
			}
		}

		#region IGenericEnumerable Members

		IEnumerator<SecurityEntityPair> IEnumerable<SecurityEntityPair>.GetEnumerator()
		{
			return _sourceToPair.Values.GetEnumerator();
		}

		#endregion
	}
}
