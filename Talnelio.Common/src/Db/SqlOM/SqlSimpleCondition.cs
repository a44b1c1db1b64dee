/*
 * Represents a comparison of a simple expression with a value. It renders as the left side, the
 * operator, and the value encoded through SqlExpression.SqlEncodeValue.
 */
using System;
using System.Linq;
using System.Text;

namespace Talnelio.Common.Db.SqlOM
{
    public class SqlSimpleCondition : SqlCondition
    {
        public SqlSimpleExpression LeftHandSide;
        public object RightHandSide;
        public string ConditionOperator;

        public SqlSimpleCondition(SqlSimpleExpression leftHandSide, string conditionOperator, object rightHandSide)
        {
            LeftHandSide = leftHandSide;
            ConditionOperator = conditionOperator;
            RightHandSide = rightHandSide;            
        }
        /// <summary>
        /// Without an operator, a fixed default operator string is used.
        /// </summary>
        public SqlSimpleCondition(SqlSimpleExpression leftHandSide, object rightHandSide)
            : this(leftHandSide, df.bxy(27842), rightHandSide)
        {
        }

        /// <summary>
        /// A simple condition always counts as non-empty.
        /// </summary>
        public override bool IsEmpty { get { return false; } }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            bool convertToNull = false;
            string conditionOperator = ConditionOperator;
            // A null or DBNull right-hand side replaces the operator in the text only, so the
            // instance is left as it is and every call renders the same way.
            if (RightHandSide == null || RightHandSide is DBNull)
            {
                // Only when the original operator is one particular string is the rendered text
                // wrapped in the prefix and suffix strings at the end; any other operator is
                // simply replaced.
                if (ConditionOperator == df.bxy(104282))
                    convertToNull = true;
                conditionOperator = df.bxy(104263);
            }
            sb.Append(LeftHandSide.ToString()).Append(' ').Append(conditionOperator);
            sb.Append(' ').Append(SqlExpression.SqlEncodeValue(RightHandSide));
            return (convertToNull) ? df.bxy(104256) + sb + df.bxy(104445) : sb.ToString();
        }
    }
}
