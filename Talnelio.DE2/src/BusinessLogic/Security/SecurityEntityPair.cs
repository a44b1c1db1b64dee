/*
 * Pairs one source security entity with one target entity. Both are fixed and non-null from
 * construction, while Mapping is set and cleared by the owning SecurityEntityMapping.
 */
using System.Diagnostics;
using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic.Security
{
	/// <summary>
	/// SecurityEntity pair
	/// </summary>
	[DebuggerDisplay("Source={_sourceEntity.Name} Target={_targetEntity.Name}")]
	public class SecurityEntityPair : System.ICloneable
	{
		private readonly SecurityEntity _sourceEntity;
		private readonly SecurityEntity _targetEntity;

		/// <summary>
		/// A null entity throws NullReferenceException.
		/// </summary>
		public SecurityEntityPair(SecurityEntity sourceEntity, SecurityEntity targetEntity)
		{
			if (sourceEntity == null)
			{
				throw new System.NullReferenceException("sourceEntity");
			}
			if (targetEntity == null)
			{
				throw new System.NullReferenceException("targetEntity");
			}

			_sourceEntity = sourceEntity;
			_targetEntity = targetEntity;
		}

		#region ICloneable Members

		/// <summary>
		/// The clone shares both entities but has no Mapping and Id 0, so it can be added to
		/// another mapping.
		/// </summary>
		public object Clone()
		{
			return new SecurityEntityPair(_sourceEntity, _targetEntity);
		}

		#endregion

		#region object Members

		public override bool Equals(object obj)
		{
			var other = obj as SecurityEntityPair;
			if (other == null)
			{
				return false;
			}

			return _sourceEntity == other.SourceEntity && _targetEntity == other.TargetEntity;
		}

		/// <summary>
		/// Weights the source hash by 251 so that swapped pairs usually hash differently; source
		/// hash 2 and target hash 5 give 2*251+5 = 507.
		/// </summary>
		public override int GetHashCode()
		{
			return _sourceEntity.GetHashCode()*251 + _targetEntity.GetHashCode();
		}

		#endregion

		#region Public Properties

		public SecurityEntity SourceEntity
		{
			get { return _sourceEntity; }
		}

		public SecurityEntity TargetEntity
		{
			get { return _targetEntity; }
		}

		public SecurityEntityMapping Mapping { get; set; }
		public int Id { get; set; }
		#endregion
	}
}
