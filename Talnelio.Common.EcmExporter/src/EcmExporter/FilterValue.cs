/*
 * Pairs a ConditionOperator with its operand values and a regex flag that the constructor sets to
 * false; ProcessesValues returns the same Values array.
 */
using System;

namespace Talnelio.Common.EcmExporter
{
    public struct FilterValue
    {
        public ConditionOperator Condition;

        public Object[] Values;

        public bool IsValueRegExExpression;

        /// <summary>
        /// Passing a single null as values binds null as the array itself, so Values is null rather
        /// than an empty array.
        /// </summary>
        public FilterValue(ConditionOperator condition, params Object[] values)
        {
            Condition = condition;
            Values = values;
            IsValueRegExExpression = false;
        }

        public Object[] ProcessesValues
        {
            get
            {
                return Values;
            }
        }


    }
}
