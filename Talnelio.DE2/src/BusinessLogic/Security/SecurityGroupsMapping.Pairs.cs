/*
 * Defines the event arguments that carry a pair and its owning SecurityGroupsMapping, and the pair
 * type itself, which joins one source group to one target group. Both groups are fixed at
 * construction. Equality and hashing depend only on the two groups, not on Mapping or Id.
 */
using System;
using System.Diagnostics;
using Talnelio.Common.Security;
namespace Talnelio.DE2.BusinessLogic.Security
{
    #region SecurityGroupPairEventArgs

    public class SecurityGroupPairEventArgs : EventArgs
    {
        public readonly SecurityGroupsPair Pair;
        public readonly SecurityGroupsMapping Mapping;

        public SecurityGroupPairEventArgs(SecurityGroupsPair pair, SecurityGroupsMapping parentMapping)
        {
            Pair = pair;
            Mapping = parentMapping;
        }
    }

    #endregion

    #region SecurityGroupsPair

    /// <summary>
    /// The debugger shows each group's Name, not its DisplayName.
    /// </summary>
    [DebuggerDisplay("Source={_sourceGroup.Name} Target={_targetGroup.Name}")]
    public class SecurityGroupsPair : ICloneable
    {
        private readonly Group _sourceGroup;
        private readonly Group _targetGroup;

        public SecurityGroupsPair(Group sourceGroup, Group targetGroup)
        {
            // Both groups are required, so Equals and GetHashCode can dereference them without
            // checks.
            if (sourceGroup == null)
                throw new NullReferenceException("sourceGroup");
            if (targetGroup == null)
                throw new NullReferenceException("targetGroup");

            _sourceGroup = sourceGroup;
            _targetGroup = targetGroup;
        }

        #region Properties

        public Group SourceGroup
        {
            get { return _sourceGroup; }
        }

        public Group TargetGroup
        {
            get { return _targetGroup; }
        }

        /// <summary>
        /// Gets or sets the SecurityGroupsMapping which owns this instance.
        /// </summary>
        public SecurityGroupsMapping Mapping { get; set; }

        /// <summary>
        /// Gets or sets the key in the parent collection.
        /// </summary>
        public int Id { get; set; }

        #endregion

        #region Methods

        public object Clone()
        {
            // Only the groups are copied. Mapping and Id keep their defaults, null and 0, so the
            // clone belongs to no mapping.
            return new SecurityGroupsPair(_sourceGroup, _targetGroup);
        }

        public override bool Equals(object obj)
        {
            var other = obj as SecurityGroupsPair;
            if (other == null)
                return false;
            // Groups are compared with ==, so two pairs with the same groups are equal even if
            // they belong to different mappings or have different Ids.
            return (_sourceGroup == other.SourceGroup && _targetGroup == other.TargetGroup);
        }

        public override int GetHashCode()
        {
            // Order matters. Source hash 2 and target hash 3 give 2*251+3 = 505, while the
            // reversed pair gives 3*251+2 = 755.
            return _sourceGroup.GetHashCode()*251 + _targetGroup.GetHashCode();
        }

        #endregion
    }

    #endregion
}
