/*
 * Filters LiveLink records by modification date, using the first filter spec on the modified
 * property. Whole seconds are stripped from both bounds and from each record's ModifyDate before
 * comparing. So 10:15:42 is compared as 10:15:00.
 */
using System;
using System.Collections.Generic;
using com.opentext.api;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmLiveLinkExporter.Filtering
{
    internal class ModifiedFilteringUtil : IFilteringUtil
    {
        private DateTime _dateTime1;
        private DateTime _dateTime2;
        private ConditionOperator _operator;

        private ModifiedFilteringUtil()
        {
        }

        public bool ShouldExportItem(com.opentext.api.LLValue element)
        {
            LLValue modifiedField = element.toValue("ModifyDate");
            // A missing or undefined ModifyDate never excludes a record.
            if (modifiedField == null || !modifiedField.isDefined())
            {
                return true;
            }

            DateTime modificationDate = LLUtils.GetDateTime(modifiedField.ToString());
            modificationDate = modificationDate.Subtract(TimeSpan.FromSeconds(modificationDate.Second));

            return ShouldExportItem(modificationDate);
        }

        public bool ShouldExportItem(DateTime modificationDate)
        {
            switch (_operator)
            {
                case ConditionOperator.Between:
                    // Both ends are exclusive: with bounds 10:00 and 11:00, a record stamped
                    // exactly 10:00 or 11:00 is rejected.
                    return _dateTime1 < modificationDate && modificationDate < _dateTime2;
                case ConditionOperator.EqualsDate:
                    return _dateTime1 == modificationDate;
                case ConditionOperator.GreaterThanDate:
                    return _dateTime1 < modificationDate;
                case ConditionOperator.GreaterThanOrEqualsDate:
                    return _dateTime1 <= modificationDate;
                // The bound sits on the left, so this means modificationDate <= _dateTime1, and
                // LessThanDate below means modificationDate < _dateTime1.
                case ConditionOperator.LessThanOrEqualsDate:
                    return _dateTime1 >= modificationDate;
                case ConditionOperator.LessThanDate:
                    return _dateTime1 > modificationDate;
                case ConditionOperator.NotEqualsDate:
                    return _dateTime1 != modificationDate;
                // Operators that are not date comparisons, and any unlisted operator, accept every
                // record.
                case ConditionOperator.In:
                case ConditionOperator.Like:
                case ConditionOperator.NotIn:
                case ConditionOperator.NotLike:
                    return true;
                default:
                    return true;
            }
        }

        public static ModifiedFilteringUtil Create(IEnumerable<PropertyValuePair> filters)
        {
            if (filters == null)
            {
                return null;
            }

            ModifiedFilteringUtil result = null;

            foreach (PropertyValuePair item in filters)
            {
                if (item.Property.Id != "modified")
                {
                    continue;
                }

                // Only the first spec on modified is used; the break below ignores any later ones.
                result = new ModifiedFilteringUtil();

                FilterValue value = (FilterValue)item.Value;

                result._operator = value.Condition;

                // A missing value leaves its bound at DateTime.MinValue. So Between with a single
                // value has an upper bound that no date is below, and it rejects every record.
                if (value.Values.Length >= 1)
                {
                    // The cast throws InvalidCastException when a value is not a DateTime.
                    result._dateTime1 = (DateTime)value.Values[0];
                }
                if (value.Values.Length >= 2)
                {
                    result._dateTime2 = (DateTime)value.Values[1];
                }
                break;
            }

            if (result != null)
            {
                // The bounds are truncated the same way as record dates. For example, a bound of
                // 09:30:20 becomes 09:30:00, so EqualsDate matches a record stamped 09:30:45.
                result._dateTime1 = result._dateTime1.Subtract(TimeSpan.FromSeconds(result._dateTime1.Second));
                result._dateTime2 = result._dateTime2.Subtract(TimeSpan.FromSeconds(result._dateTime2.Second));
            }

            return result;
        }
    }
}
