/*
 * Carries the one rule condition that a condition event concerns to its handlers.
 */
using System;

namespace Talnelio.Common.RuleEngine {
  public class RuleConditionEventArgs : EventArgs {
    public RuleCondition RuleCondition;

    public RuleConditionEventArgs(RuleCondition ruleCondition) {
      RuleCondition = ruleCondition;
    }
  }
}
