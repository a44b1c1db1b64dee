/*
 * Base class for rule-engine conditions that test a deployment item. The untyped Evaluate path
 * inherited from RuleCondition checks for exactly two arguments, a DeployItemsOptions followed by
 * an InfoItem. It then returns whatever the typed abstract overload, implemented by each concrete
 * condition, decides.
 */
namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	using Talnelio.Common.RuleEngine;
	using Talnelio.DE2.BusinessLogic;

	[DataContract(Name = "DeploymentCondition", Namespace="DRE")]
	public abstract class DeploymentCondition : RuleCondition
	{
		[DebuggerStepThrough]
		protected override bool ConcreteEvaluate(params object[] args)
		{
			if (args.Length != 2)
				throw new ArgumentException(Messages.InvalidNumberOfParameters, "args");
			// A null element fails this test as well, so a null options object gets the same
			// ArgumentException as a wrongly typed one.
			if (!(args[0] is DeployItemsOptions))
				throw new ArgumentException(Messages.Parameter0IsNotOfTypeDeployItemsOptions, "args");
			if (!(args[1] is InfoItem))
				throw new ArgumentException(Messages.Parameter1IsNotOfTypeInfoItem, "args");
			return this.ConcreteEvaluate(args[0] as DeployItemsOptions, args[1] as InfoItem);
		}

		/// <summary>
		/// Called only with non-null, correctly typed arguments, so implementations need no checks
		/// of their own.
		/// </summary>
		protected abstract bool ConcreteEvaluate(DeployItemsOptions options, InfoItem item);
	}
}
