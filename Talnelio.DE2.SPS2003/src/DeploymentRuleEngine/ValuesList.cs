/*
 * List of arbitrary values given a collection data contract, so the serializer writes it as a
 * Values element holding one Value element per item. The parameterless constructor is protected
 * and is kept for deserialization.
 */
namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;

	/// <summary>
	/// Deals with the serialization issue of IEnumerable&lt;object>
	/// </summary>
	[CollectionDataContract(Name = "Values", ItemName = "Value", Namespace = "DRE")]
	public class ValuesList : List<object>
	{
		public ValuesList(IEnumerable<object> collection) : base(collection)
		{
		}

		public ValuesList(int capacity) : base(capacity)
		{
		}

		protected ValuesList()
		{
		}

		public override string ToString()
		{
			// Formats the items as "(a, b, c)"; an empty list gives "()".
			return "(" + string.Join(", ", this.Select(v => v.ToString())) + ")";
		}
	}
}
