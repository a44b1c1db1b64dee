/*
 * Attribute on a rule part class giving a maximum instance count, which stays -1 unless it is set
 * by name.
 */
using System;

namespace Talnelio.Common.RuleEngine {

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
  public sealed class RulePartUsageAttribute : Attribute {
    int _maxInstances;

    public RulePartUsageAttribute() {
      MaxInstances = -1;
    }

    public int MaxInstances {
      get { return _maxInstances; }
      set { _maxInstances = value; }
    }
  }
}
