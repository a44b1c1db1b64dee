/*
 * Base class for rule-engine actions that act on a deployment item. The untyped entry point
 * inherited from RuleAction checks that it received exactly a DeployItemsOptions followed by an
 * InfoItem. It then passes them to the typed abstract overload that each concrete action
 * implements.
 */
namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	using Talnelio.Common.RuleEngine;
	using Talnelio.DE2.BusinessLogic;

	[DataContract(Name = "DeploymentAction", Namespace="DRE")]
	public abstract class DeploymentAction : RuleAction
	{
		/// <summary>
		/// The debugger steps over this argument-checking wrapper and goes straight into the typed
		/// overload.
		/// </summary>
		[DebuggerStepThrough]
		protected override void ConcreteExecute(params object[] args)
		{
			if (args.Length != 2)
				throw new ArgumentException(Messages.InvalidNumberOfParameters, "args");
			if (!(args[0] is DeployItemsOptions))
				throw new ArgumentException(Messages.Parameter0IsNotOfTypeDeployItemsOptions, "args");
			if (!(args[1] is InfoItem))
				throw new ArgumentException(Messages.Parameter1IsNotOfTypeInfoItem, "args");
			this.ConcreteExecute(args[0] as DeployItemsOptions, args[1] as InfoItem);
		}

		/// <summary>
		/// Both arguments are non-null here, because an `is` test is false for null and the wrapper
		/// rejects such input.
		/// </summary>
		protected abstract void ConcreteExecute(DeployItemsOptions options, InfoItem item);
	}
}
