/*
 * Decides whether an exported item is kept by testing its property values against an array of
 * property/condition filters. FilterItem walks the filters. It first gives an immediate pass to an
 * item whose numeric ID passes a filter, or whose parent or property set is Root. It then combines
 * the filter results either as OR, where any match keeps the item, or as AND, where every filter
 * must be present and match. FilterItemValuePair tests one value against one filter according to
 * the property's type, setting an internal flag that means "fails" and returning its inverse
 * through a single exit. The private IsPassOperator overloads turn a comparison result or a pair
 * of values into pass or fail for a ConditionOperator, and the operator-only overload decides
 * whether a null value can pass. User values are resolved through the exporter before they are
 * compared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// Filter helper class
    /// </summary>
    public static class FilterHelpers
    {
        /// <summary>
        /// Returns if the item passes the filter
        /// </summary>
        /// <param name="item">the item</param>
        /// <param name="_oringFilter">true if a single matching filter is enough</param>
        /// <param name="_filters">the filters</param>
        /// <param name="_exporter">the exporter</param>
        /// <returns>true for pass false for discard</returns>
        public static bool FilterItem(Item item, bool _oringFilter, PropertyValuePair[] _filters, IEcmXmlStoreExporter _exporter)
        {
            // Stays false in OR mode and is set only after an AND filter passes. So an empty
            // filter array, or OR filters that never match, discard the item.
            bool _isScopePass = false;
            foreach (var filter in _filters)
            {
                // This ID shortcut runs for every filter before the property check. In both OR and
                // AND modes, a pass here accepts the item outright.
                if (item.GetPropertyValue(Constants.ItemID) != null)
                {
                    // A cast failure while the ID is evaluated, for example when the filter's type
                    // cannot unbox an int, is swallowed, and the normal property check below runs.
                    try
                    {
                        int itemID;
                        // Text that does not parse leaves itemID at 0, which skips the shortcut.
                        int.TryParse(item.GetPropertyValue(Constants.ItemID).ToString(), out itemID);
                        if (itemID != 0)
                        {
                            // The boxed int is tested as if it were the filter property's value,
                            // so the filter's PropertyType decides how it is read. An item with a
                            // nonzero ID whose parent name or property set id equals
                            // Constants.Root is accepted whatever the filter says.
                            if (FilterItemValuePair(itemID, filter, _exporter) || item.Parent.Name.Equals(Constants.Root) || item.PropertySet.Id.Equals(Constants.Root))
                            {
                                return true;
                            }
                        }
                    }
                    catch (InvalidCastException)
                    {
                    }
                }
                // In OR mode a filter whose property the item lacks is skipped; in AND mode the
                // next line discards the item instead.
                if (_oringFilter && item.PropertySet.Contains(filter.Property) == false) continue;
                if (item.PropertySet.Contains(filter.Property) == false) return false;
                var itemValue = item.GetPropertyValue(filter.Property);
                if (_oringFilter) //If ORing, a single matching filter is enough
                {
                    // A non-matching filter falls through to the next one; if none match, the loop
                    // ends with _isScopePass still false.
                    if (FilterItemValuePair(itemValue, filter, _exporter)==false) continue;
                    return true;
                }
                //if ANDing, every filter must match
                if(FilterItemValuePair(itemValue,filter,_exporter)==false)return false;
                // Reached only in AND mode after a match; the loop continues so that later filters
                // can still reject the item.
                _isScopePass = true;
            }
            // Example: in AND mode, filters A and B that are both present and matching return
            // true; if B is missing from PropertySet, the Contains check returns false.
            return _isScopePass;
        }
        #region Filter Work Functions
        /// <summary>
        /// Returns if the item value passes the filter pair
        /// </summary>
        /// <param name="itemValue">the item value</param>
        /// <param name="filterPair">the filter pair</param>
        /// <param name="exporter">the exporter</param>
        /// <returns>true for pass false for discard</returns>
        public static bool FilterItemValuePair(Object itemValue, PropertyValuePair filterPair, IEcmXmlStoreExporter exporter)
        {
            // Inside the switch this flag means the value fails the filter, and the method returns
            // its inverse, so true means pass. Cases that leave it false pass, and so do property
            // types with no case.
            bool returnValue = false;
            // The filter's Value must be a FilterValue; otherwise the explicit cast throws
            // InvalidCastException, which FilterItem catches only during its ID check.
            FilterValue values = (FilterValue)filterPair.Value;
            // The do/while(false) exists so that a break can jump to the shared return false at
            // the end; a break inside the switch leaves only the switch.
            do
            {
                if (itemValue != null)
                {
                    string valueText = null;
                    bool isRegex = values.IsValueRegExExpression;
                    // Filter operands are read from this array by index. Between reads entries 0
                    // and 1 and most single-value operators read entry 0, so a shorter array
                    // throws IndexOutOfRangeException.
                    Array filterProcessesValues = values.ProcessesValues;
                    switch (filterPair.Property.PropertyType)
                    {
                        case PropertyType.Choice:
                            // Only the first element of an array or list value is tested; any
                            // further selections are ignored.
                            if (itemValue is object[])
                            {
                                valueText = ((Object[])itemValue)[0].ToString();
                            }
                            else if (itemValue is IList)
                            {
                                valueText = ((IList)itemValue)[0].ToString();
                            }
                            else
                            {
                                valueText = itemValue.ToString();
                            }

                            // CSVInclusion fails when the text is absent from the filter values,
                            // and CSVExclusion fails when it is present. Array.IndexOf uses
                            // Equals, so the match is exact and case-sensitive.
                            if(values.Condition == ConditionOperator.CSVInclusion || values.Condition == ConditionOperator.CSVExclusion)
                            {
                                int valueIndex = Array.IndexOf(filterProcessesValues, valueText);

                                if (values.Condition == ConditionOperator.CSVInclusion)
                                {
                                   if (valueIndex == -1)
                                   {
                                       returnValue = true;
                                       break;
                                   }
                                }
                                else
                                {
                                    if (valueIndex != -1)
                                    {
                                        returnValue = true;
                                        break;
                                    }
                                }
                                // Leaves the switch, so the membership loop below never runs for
                                // these two operators.
                                break;
                            }

                            // Also reused by the MultipleChoice case, because all switch sections
                            // share one scope.
                            bool ok = false;
                            for (var i = 0; i < filterProcessesValues.Length; ++i)
                            {
                                // Each filter value is cast to string, so the text must match
                                // exactly, including case.
                                if ((string)filterProcessesValues.GetValue(i) == valueText)
                                {
                                    ok = true;
                                    break;
                                }
                            }
                            // Choice values get no wildcard handling: Like, like EQ, passes only
                            // when the text is one of the filter values. Example: with filter
                            // values Open and Closed and EQ, an item value of Open sets ok,
                            // returnValue stays false, and the value passes.
                            if (ok == false && values.Condition == ConditionOperator.EQ) returnValue = true;
                            // NEQ and UnLike fail when the text is listed. Any other operator,
                            // such as GT, leaves returnValue false and passes.
                            if (ok == true && (values.Condition == ConditionOperator.NEQ || values.Condition == ConditionOperator.UnLike)) returnValue = true;

                            if (ok == false && values.Condition == ConditionOperator.Like) returnValue = true;
                            break;
                        case PropertyType.MultipleChoice:
                            // Assigned rather than declared, because ok already exists in the
                            // shared switch scope.
                            ok = false;
                            // A multiple-choice value that is not an object[] is not examined and
                            // passes.
                            if (itemValue is object[])
                            {
                                //'IN/NOTIN' OPERATOR
                                if (values.Condition == ConditionOperator.CSVInclusion || values.Condition == ConditionOperator.CSVExclusion)
                                {
                                    ok = false;
                                    object[] ilst = (object[])itemValue;
                                    foreach (var listValue in ilst)
                                    {
                                        // ok becomes true as soon as any selected value, compared
                                        // by its ToString text, appears among the filter values.
                                        if (Array.IndexOf(filterProcessesValues, listValue.ToString()) != -1)
                                        {
                                            ok = true;
                                            break;
                                        }
                                    }

                                    if (values.Condition == ConditionOperator.CSVInclusion && !ok)
                                    {
                                        returnValue = true;
                                        break;
                                    }
                                    else if (values.Condition == ConditionOperator.CSVExclusion && ok)
                                    {
                                        returnValue = true;
                                        break;
                                    }
                                    // CSVInclusion with at least one listed selection, and
                                    // CSVExclusion with none, reach this line and pass.
                                    returnValue = false;
                                    break;
                                }

                                // For the other operators, the selection must have the same count
                                // as the filter values, and every selected value must be listed.
                                // Example: item {A, B} against filter values {B, A} sets ok, while
                                // item {A} against {A, B} skips this block and leaves ok false.
                                // Two empty arrays also leave ok false.
                                if (filterProcessesValues.Length == ((object[])itemValue).Length)
                                {
                                    ok = false;
                                    object[] ilst = (object[])itemValue;
                                    foreach (var listValue in ilst)
                                    {
                                        if (Array.IndexOf(filterProcessesValues, listValue.ToString()) != -1)
                                        {
                                            ok = true;
                                        }
                                        else
                                        {
                                            ok = false;
                                            // A single unlisted value decides the result, so the
                                            // loop stops with ok false.
                                            break;
                                        }
                                    }


                                }
                                if (ok == false && values.Condition == ConditionOperator.EQ) returnValue = true;
                                if (ok == true && (values.Condition == ConditionOperator.NEQ || values.Condition == ConditionOperator.UnLike)) returnValue = true;

                                // As with Choice, Like is treated as equality of the selections,
                                // with no wildcards.
                                if (ok == false && values.Condition == ConditionOperator.Like) returnValue = true;
                            }
                            break;
                        case PropertyType.DateTime:
                            // A value that is neither a DateTime nor a string fails the string
                            // cast. Strings are parsed by DateTime.Parse using the current
                            // culture.
                            DateTime val = (itemValue is DateTime) ? (DateTime)itemValue : DateTime.Parse((string)itemValue);
                            // Example: 10:15:42.500 is cut to 10:15:42.000 here and to
                            // 10:15:00.000 on the next line, so values effectively compare to the
                            // minute.
                            val = val.Subtract(TimeSpan.FromMilliseconds(val.Millisecond));//dont care about milliseconds - it becomes unpredictable after TimeZone conversion
                            val = val.Subtract(TimeSpan.FromSeconds(val.Second));//don't care about seconds either - it becomes unpredictable after TimeZone conversion
                            //TIME ZONE
                            val = TimeZoneConverter.ConvertToUtc(val);

                            // Between uses filter entries 0 and 1 as the two ends of the range.
                            if (values.Condition == ConditionOperator.Between)
                            {
                                // The cast requires both entries to be boxed DateTime values.
                                DateTime dt = (DateTime)filterProcessesValues.GetValue(0);
                                // Only seconds are removed from the bounds; their milliseconds are
                                // kept.
                                dt = dt.Subtract(TimeSpan.FromSeconds(dt.Second));//don't care about seconds either - it becomes unpredictable after TimeZone conversion

                                DateTime dt2 = (DateTime)filterProcessesValues.GetValue(1);
                                dt2 = dt2.Subtract(TimeSpan.FromSeconds(dt2.Second));//don't care about seconds either - it becomes unpredictable after TimeZone conversion

                                // Bounds given in reverse order are swapped, so Between works
                                // either way round.
                                if (dt.CompareTo(dt2) > 0)
                                {
                                    DateTime tmp = dt;
                                    dt = dt2;
                                    dt2 = tmp;
                                }

                                //TIME ZONE                                
                                var filterDT1 = TimeZoneConverter.ConvertToUtc(dt);
                                var filterDT2 = TimeZoneConverter.ConvertToUtc(dt2);

                                // Both ends are exclusive, so a value equal to either bound fails.
                                // Example: with bounds 09:00 and 17:00 (converted the same way), a
                                // value of 12:30 leaves the switch with returnValue false and
                                // passes, while 17:00 reaches the next line and fails.
                                if (val.CompareTo(filterDT1) > 0 && val.CompareTo(filterDT2) < 0)
                                {
                                    break;
                                }

                                returnValue = true;
                            }
                            else
                            {
                                // IN/NOT IN compares the truncated, converted value's ToString
                                // text, in the current culture's default format, so filter entries
                                // must be written in exactly that form.
                                if (values.Condition == ConditionOperator.CSVInclusion || values.Condition == ConditionOperator.CSVExclusion)
                                {
                                    int indexOfValueStr = Array.IndexOf(filterProcessesValues, val.ToString());
                                    if (values.Condition == ConditionOperator.CSVInclusion && indexOfValueStr == -1)
                                    {
                                        returnValue = true;
                                        break;
                                    }
                                    else if (values.Condition == ConditionOperator.CSVExclusion && indexOfValueStr != -1)
                                    {
                                        returnValue = true;
                                        break;
                                    }
                                    break;
                                }

                                //TIME ZONE
                                var valueDateTime = (DateTime)filterProcessesValues.GetValue(0);

                                // The sign of DateTime.Compare goes through the int overload,
                                // where Like acts as EQ and UnLike as NEQ. Any other operator,
                                // such as Contains, makes the value fail. This filter date is
                                // converted, but its seconds are not removed.
                                returnValue = !IsPassOperator(DateTime.Compare(val, TimeZoneConverter.ConvertToUtc(valueDateTime)), values.Condition);
                            }

                            break;
                        case PropertyType.Boolean:
                            // The operand is entry 0, read with Convert.ToBoolean. The bool
                            // overload understands only EQ and NEQ, so every other operator fails
                            // a boolean value.
                            var boolVal = (bool)Utils.Convert(itemValue, typeof(bool));
                            var conditionBool = Convert.ToBoolean(filterProcessesValues.GetValue(0));
                            returnValue = !IsPassOperator(boolVal, conditionBool, values.Condition);
                            break;
                        case PropertyType.Integer:
                        case PropertyType.Size:

                            // Convert.ToInt64 accepts numeric types and numeric strings; Size
                            // shares this path with Integer.
                            var intVal = Convert.ToInt64(itemValue);
                            if (values.Condition == ConditionOperator.Between)
                            {
                                long lowerBound = Convert.ToInt64(filterProcessesValues.GetValue(0));
                                long upperBound = Convert.ToInt64(filterProcessesValues.GetValue(1));
                                // The bounds are exclusive and, unlike the DateTime case, are not
                                // swapped, so with lower 10 and upper 5 no value passes. Example:
                                // with bounds 1 and 10, the value 10 fails and 9 passes.
                                if (lowerBound < intVal && intVal < upperBound)
                                {
                                    break;
                                }
                                returnValue = true;
                            }
                            else
                            {
                                if (values.Condition == ConditionOperator.CSVInclusion || values.Condition == ConditionOperator.CSVExclusion)
                                {
                                    // Matches only filter entries equal to the value's decimal
                                    // text, such as the string "42". An entry stored as a number
                                    // is not equal under Array.IndexOf.
                                    int valueIndex = Array.IndexOf(filterProcessesValues, intVal.ToString());
                                    if (values.Condition == ConditionOperator.CSVInclusion && valueIndex == -1)
                                    {
                                        returnValue = true;
                                        break;
                                    }
                                    else if (values.Condition == ConditionOperator.CSVExclusion && valueIndex != -1)
                                    {
                                        returnValue = true;
                                        break;
                                    }
                                    break;
                                }

                                // The single operand is entry 0, converted in the same way as the
                                // item value.
                                long conditionVal2 = Convert.ToInt64(filterProcessesValues.GetValue(0));
                                // Example: GE with operand 100 and value 150 makes IsPassOperator
                                // true, so returnValue is false and the value passes.
                                returnValue = !IsPassOperator(intVal, conditionVal2, values.Condition); 
                            }
                            break;
                        case PropertyType.FloatingPoint:

                            // This is an unboxing cast, so the item value must be a boxed double;
                            // an int or a string throws InvalidCastException. The same holds for
                            // the filter operands below.
                            var floatVal = (double)itemValue;
                            if (values.Condition == ConditionOperator.Between)
                            {
                                double lowerBound = (double)filterProcessesValues.GetValue(0);
                                double upperBound = (double)filterProcessesValues.GetValue(1);
                                if (lowerBound < floatVal && floatVal < upperBound)
                                {
                                    break;
                                }
                                returnValue = true;
                            }
                            else
                            {
                                if (values.Condition == ConditionOperator.CSVInclusion || values.Condition == ConditionOperator.CSVExclusion)
                                {
                                    // The double's ToString text, formatted with the current
                                    // culture, must exactly equal a filter entry.
                                    int valueIndex = Array.IndexOf(filterProcessesValues, floatVal.ToString());
                                    if (values.Condition == ConditionOperator.CSVInclusion && valueIndex == -1)
                                    {
                                        returnValue = true;
                                        break;
                                    }
                                    else if (values.Condition == ConditionOperator.CSVExclusion && valueIndex != -1)
                                    {
                                        returnValue = true;
                                        break;
                                    }
                                    break;
                                }

                                double conditionVal2 = (double)filterProcessesValues.GetValue(0);
                                returnValue = !IsPassOperator(floatVal, conditionVal2, values.Condition);
                            }
                            break;
                        case PropertyType.User:
                            // The raw user text is kept as login; the Contains branch later tests
                            // this text rather than the resolved name.
                            var login = itemValue.ToString();
                            // An empty user value, or one the exporter cannot resolve, fails every
                            // condition.
                            if (string.IsNullOrEmpty(login)) { returnValue = true; break; }

                            var usr = exporter.GetEntityDetails(login);
                            if (usr == null) { returnValue = true; break; }

                            //'Like' related vars
                            string name = string.Empty;
                            // String copies of the filter values, used by the case-insensitive
                            // name lookups below.
                            string[] conditionValues = ObjectToStringArray(filterProcessesValues);

                            if(usr is User)
                            {
                                // For a User, the login name is used when the condition is Like or
                                // UnLike, or when some filter value equals it ignoring case;
                                // otherwise the full name is used. Example: the filter value
                                // jsmith keeps the login name jsmith, while John Smith switches to
                                // the full name.
                                name = ((User)usr).LoginName;
                                //'Like' filter is only applied for login name.  If that fails, we try full name
                                if (values.Condition != ConditionOperator.Like &&
                                    values.Condition != ConditionOperator.UnLike &&
                                    Array.FindIndex(conditionValues, (String conditionValue) => conditionValue.Equals(name, StringComparison.InvariantCultureIgnoreCase)) == -1 )
                                {
                                    name = ((User)usr).FullName;
                                }
                            }
                            else if (usr is Group)
                            {
                                // A resolved entity that is neither a User nor a Group leaves name
                                // empty.
                                name = ((Group)usr).DisplayName;
                            }

                            //'IN/NOTIN' OPERATOR
                            if (values.Condition == ConditionOperator.CSVInclusion || values.Condition == ConditionOperator.CSVExclusion)
                            {
                                // Unlike the text and choice IN/NOT IN tests, this membership test
                                // ignores case.
                                int valueIndex = Array.FindIndex(conditionValues, (String conditionValue) => 
                                    conditionValue.Equals(name, StringComparison.InvariantCultureIgnoreCase));

                                if (values.Condition == ConditionOperator.CSVInclusion && valueIndex == -1)
                                {
                                    returnValue = true;
                                    break;
                                }
                                else if (values.Condition == ConditionOperator.CSVExclusion && valueIndex != -1)
                                {
                                    returnValue = true;
                                    break;
                                }
                                break;
                            }

                            ///'LIKE' OPERATOR
                            if (values.Condition == ConditionOperator.Like || values.Condition == ConditionOperator.UnLike)
                            {
                                // Only the first filter value is used as the pattern.
                                string compareValue = (string)filterProcessesValues.GetValue(0);

                                // Without the regex flag, the value is treated as a wildcard
                                // pattern. Metacharacters from the list are escaped first, then
                                // the two wildcard constants are replaced by letter, digit and
                                // underscore groups, and the result is anchored. Escaping after
                                // the replacement would break the inserted groups. Example: a.b
                                // becomes ^a\.b$.
                                if (isRegex == false)
                                {
                                    //we need to modify the wild cards in here, here we will
                                    //escape different characters in order
                                    string escapechars = @".$^{[(|)*+?";//all the characters that should be escapped
                                    for (int i = 0; i < escapechars.Length; ++i)
                                        compareValue = compareValue.Replace(escapechars[i].ToString(),
                                            @"\" + escapechars[i]);
                                    compareValue = compareValue.Replace(Constants.FilterMultiSearchChar, "([a-zA-Z0-9_])*")
                                        .Replace(Constants.FilterSinglSearchhChar, "([a-zA-Z0-9_]){1}");
                                    compareValue = @"^" + compareValue + @"$";
                                }

                                // Stays null only when the entity is neither a User nor a Group,
                                // and that fails the value.
                                MatchCollection mc = null;
                                try
                                {
                                    if(usr is User)
                                        mc = Regex.Matches(name, compareValue, RegexOptions.IgnoreCase);
                                    else if (usr is Group)
                                        mc = Regex.Matches(name, compareValue, RegexOptions.IgnoreCase);

                                    if (mc == null)
                                    {
                                        returnValue = true;
                                        break;
                                    }

                                    // A match must begin at index 0, which with the anchored
                                    // wildcard pattern means the whole name matched. Passing 0 or
                                    // 1 to the int overload makes a match pass Like and fail
                                    // UnLike, and makes no match do the reverse.
                                    if (mc.Count > 0 && mc[0].Index == 0)
                                    {
                                        returnValue = !IsPassOperator(0, values.Condition);
                                        break;
                                    }
                                    returnValue = !IsPassOperator(1, values.Condition);
                                    break;
                                }
                                catch (Exception)
                                {
                                    // Any regex failure, such as an invalid pattern supplied as a
                                    // regex, counts as no match: Like fails and UnLike passes.
                                    returnValue = !IsPassOperator(1, values.Condition);
                                    break;
                                }
                            }
                            else if (values.Condition == ConditionOperator.Contains)
                            {
                                // Starts as failing and passes once any colon-separated part of
                                // the raw login contains any comma-separated term, ignoring case.
                                // Example: login dom:jsmith with terms smith, admin passes because
                                // jsmith contains smith. An empty term, such as one from a
                                // trailing comma, is found in every part.
                                returnValue = true;
                                string conditionStatement = (string)filterProcessesValues.GetValue(0);
                                var itemVals = login.Split(':');
                                foreach(string itemVal in itemVals)
                                {
                                    var conditionVals = conditionStatement.Split(',');

                                    foreach(var conditionVal in conditionVals)
                                    {
                                        if (itemVal.Trim().IndexOf(conditionVal.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            returnValue = false;
                                            break;
                                        }
                                    }

                                    // Leaves the outer loop once a match is found, because the
                                    // inner break only exits the term loop.
                                    if (returnValue == false)
                                        break;
                                }

                                break;
                            }
                            else
                            {
                                // -2 marks that the entity was neither a User nor a Group, and
                                // that fails the value.
                                int ret = -2;
                                if (usr is User)
                                {
                                    var strVal = (string)filterProcessesValues.GetValue(0);

                                    // Compares against the login name ignoring case, then against
                                    // the full name if the login differs, so EQ passes when either
                                    // name equals the operand.
                                    ret = string.Compare(((User)usr).LoginName, strVal, true);
                                    if (ret != 0)
                                        ret = string.Compare(((User)usr).FullName, strVal, true);
                                }
                                else if (usr is Group)
                                {
                                    var strVal = (string)filterProcessesValues.GetValue(0);

                                    ret = string.Compare(((Group)usr).DisplayName, strVal, true);
                                }

                                if (ret == -2)
                                {
                                    returnValue = true;
                                    break;
                                }

                                // The sign of the comparison goes through the int overload. The
                                // ordering operators therefore use the full-name result whenever
                                // the login name is not equal.
                                returnValue = !IsPassOperator(ret, values.Condition);
                                break;
                            }
                        case PropertyType.ShortText:
                        case PropertyType.LongText:
                        case PropertyType.RichText:
                        case PropertyType.HyperLink:

                            // Rich text is reduced to plain text before any comparison, so markup
                            // never takes part in a match.
                            valueText = itemValue.ToString();
                            if (filterPair.Property.PropertyType == PropertyType.RichText)
                            {
                                valueText = XmlUtils.GetPlainTextFromHTML(valueText);
                            }

                            //'IN/NOTIN' OPERATOR
                            if (values.Condition == ConditionOperator.CSVInclusion || values.Condition == ConditionOperator.CSVExclusion)
                            {
                                // Tests exact, case-sensitive membership of the whole text.
                                int valueIndex = Array.IndexOf(filterProcessesValues, valueText);
                                if (values.Condition == ConditionOperator.CSVInclusion && valueIndex == -1)
                                {
                                    returnValue = true;
                                    break;
                                }
                                else if (values.Condition == ConditionOperator.CSVExclusion && valueIndex != -1)
                                {
                                    returnValue = true;
                                    break;
                                }
                                break;
                            }

                            /*
                             * 'BETWEEN' OPERATOR
                             */
                            if (values.Condition == ConditionOperator.Between)
                            {
                                var lowerBound = (string)filterProcessesValues.GetValue(0);
                                var upperBound = (string)filterProcessesValues.GetValue(1);
                                // String.CompareTo is culture-sensitive, and both bounds are
                                // exclusive and are not swapped. Example: with bounds b and d, the
                                // value c passes and d fails.
                                if (valueText.CompareTo(lowerBound) > 0 && valueText.CompareTo(upperBound) < 0)
                                {
                                    break;
                                }
                                returnValue = true;
                                break;
                            }

                            /*
                             * 'LIKE' AND 'NOT LIKE' OPERATORS
                             */
                            if (values.Condition == ConditionOperator.Like || values.Condition == ConditionOperator.UnLike)
                            {
                                // Same pattern building as for users, applied to the plain text.
                                string compareValue = (string)filterProcessesValues.GetValue(0);

                                if (isRegex == false)
                                {
                                    //we need to modify the wild cards in here, here we will
                                    //escape different characters in order
                                    string escapechars = @".$^{[(|)*+?";//all the characters that should be escapped
                                    for (int i = 0; i < escapechars.Length; ++i)
                                        compareValue = compareValue.Replace(escapechars[i].ToString(),
                                            @"\" + escapechars[i]);
                                    compareValue = compareValue.Replace(Constants.FilterMultiSearchChar, "([a-zA-Z0-9_])*")
                                        .Replace(Constants.FilterSinglSearchhChar, "([a-zA-Z0-9_]){1}");
                                    compareValue = @"^" + compareValue + @"$";
                                }

                                try
                                {
                                    // Only the first match is inspected, and it must begin at
                                    // index 0.
                                    MatchCollection mc = Regex.Matches(valueText, compareValue, RegexOptions.IgnoreCase);
                                    if (mc.Count > 0 && mc[0].Index == 0)
                                    {
                                        returnValue = !IsPassOperator(0, values.Condition);
                                        break;
                                    }
                                    returnValue = !IsPassOperator(1, values.Condition);
                                    break;
                                }
                                catch (Exception)
                                {
                                    returnValue = !IsPassOperator(1, values.Condition);
                                    break;
                                }
                            }

                            /*
                             * 'CONTAINS' OPERATOR
                             * CONTAINS is implemented only on the colon seperated strings version
                             */
                            if (values.Condition == ConditionOperator.Contains)
                            {
                                // Same colon and comma containment test as for users, here on the
                                // item's text. Example: the text red:green with terms blue, GREE
                                // passes.
                                returnValue = true;
                                string conditionStatement = (string)filterProcessesValues.GetValue(0);
                                var itemVals = valueText.Split(':');
                                foreach(string itemVal in itemVals)
                                {
                                    var conditionVals = conditionStatement.Split(',');

                                    foreach(var conditionVal in conditionVals)
                                    {
                                        if (itemVal.Trim().IndexOf(conditionVal.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            returnValue = false;
                                            break;
                                        }
                                    }

                                    if (returnValue == false)
                                        break;
                                }

                                break;
                            }

                            //SPECIAL CASE:  if it's PropertyName, it's should not accept special characters but rather treat them as content (PPP-1792)
                            if ((values.Condition == ConditionOperator.EQ || values.Condition == ConditionOperator.NEQ) && filterPair.Property.PropertyType == PropertyType.LongText)
                            {
                                // For this property the text may list several names separated by
                                // semicolons. Each non-empty trimmed name is compared with each
                                // filter value, ignoring case, and the value passes once any pair
                                // satisfies the operator. Example: the text "Title; Owner" with EQ
                                // and filter value owner passes.
                                if(filterPair.Property.Id == ECMProperties.PropertyName)
                                {
                                    returnValue = true;

                                    // Could be multiple properties names delimitted by semi colon ';'
                                    var propertyNames = valueText.Split(';');

                                    for(var i = 0; i < propertyNames.Length; i++)
                                    {
                                        var s = propertyNames[i];
                                        if(string.IsNullOrEmpty(s) == false)
                                        {
                                            foreach(string conditionVal2 in filterProcessesValues)
                                            {
                                                if (IsPassOperator(string.Compare(s.Trim(), conditionVal2, true), values.Condition))
                                                {
                                                    returnValue = false;
                                                    // Exits only the filter-value loop; the loop over
                                                    // names continues but cannot turn the result back to
                                                    // failing.
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // Leaves the switch so that the general comparison below does
                                    // not overwrite the result.
                                    break;
                                }
                            }

                            // In the general case the value passes if any filter value satisfies
                            // the operator against the whole text, ignoring case. Example: EQ with
                            // red and blue passes the text Blue, and NEQ with red and blue also
                            // passes the text red, because red differs from blue.
                            returnValue = true;

                            // The foreach casts each filter value to string, so non-string entries
                            // throw InvalidCastException.
                            foreach (string conditionVal2 in filterProcessesValues)
                            {
                                if (IsPassOperator(string.Compare(valueText, conditionVal2, true), values.Condition))
                                {
                                    returnValue = false;
                                    break;
                                }
                            }

                            break;
                    }

                    // A failed value leaves the do/while and reaches the final return false.
                    if (returnValue)
                    {
                        break;
                    }

                    return true;
                }
                else
                {
                    // A null value fails the operators that need a value and passes the rest.
                    // Example: null passes NEQ, UnLike and CSVExclusion but fails EQ and
                    // CSVInclusion.
                    if (IsPassOperator(values.Condition))
                    {
                        break;
                    }
                    return true;
                }
            } while (false);
            return false;
        }

        #endregion


        #region Utility Methods
        /// <summary>
        /// Is pass the operator
        /// </summary>
        /// <param name="e">comparison result</param>
        /// <param name="n">condition</param>
        /// <returns>true if pass false otherwise</returns>
        private static bool IsPassOperator(int e, ConditionOperator n)
        {
            // Maps the sign of a comparison result to the operator, with Like and UnLike acting as
            // equality and inequality. Between, Contains, the CSV operators and any others return
            // false, which callers turn into a failure.
            switch (n)
            {
                case ConditionOperator.LT:
                    return e < 0;
                case ConditionOperator.LE:
                    return e <= 0;
                case ConditionOperator.GT:
                    return e > 0;
                case ConditionOperator.GE:
                    return e >= 0;
                case ConditionOperator.EQ:
                case ConditionOperator.Like:
                    return e == 0;
                case ConditionOperator.NEQ:
                case ConditionOperator.UnLike:
                    return e != 0;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Is pass the operator
        /// </summary>
        /// <param name="e">value</param>
        /// <param name="n">filter value</param>
        /// <param name="condition">condition</param>
        /// <returns>true if pass false otherwise</returns>
        private static bool IsPassOperator(bool e, bool n, ConditionOperator condition)
        {
            // Only the equality operators are meaningful for booleans; every other operator
            // returns false.
            switch (condition)
            {
                case ConditionOperator.NEQ:
                    return e != n;
                case ConditionOperator.EQ:
                    return e == n;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Is pass the operator
        /// </summary>
        /// <param name="e">value</param>
        /// <param name="n">filter value</param>
        /// <param name="condition">condition</param>
        /// <returns>true if pass false otherwise</returns>
        private static bool IsPassOperator(long e, long n, ConditionOperator condition)
        {
            // Same mapping as the int overload, applied to the two numbers directly; UnLike and
            // Like count as NEQ and EQ.
            switch (condition)
            {
                case ConditionOperator.NEQ:
                case ConditionOperator.UnLike:
                    return e != n;
                case ConditionOperator.LT:
                    return e < n;
                case ConditionOperator.LE:
                    return e <= n;
                case ConditionOperator.GT:
                    return e > n;
                case ConditionOperator.GE:
                    return e >= n;
                case ConditionOperator.EQ:
                case ConditionOperator.Like:
                    return e == n;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Is pass the operator
        /// </summary>
        /// <param name="e">value</param>
        /// <param name="n">filter value</param>
        /// <param name="condition">condition</param>
        /// <returns>true if pass false otherwise</returns>
        private static bool IsPassOperator(double e, double n, ConditionOperator condition)
        {
            // EQ, NEQ, Like and UnLike use exact floating-point equality, so 0.1 + 0.2 is not
            // equal to 0.3.
            switch (condition)
            {
                case ConditionOperator.NEQ:
                case ConditionOperator.UnLike:
                    return e != n;
                case ConditionOperator.LT:
                    return e < n;
                case ConditionOperator.LE:
                    return e <= n;
                case ConditionOperator.GT:
                    return e > n;
                case ConditionOperator.GE:
                    return e >= n;
                case ConditionOperator.EQ:
                case ConditionOperator.Like:
                    return e == n;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Converts the values to a strings array
        /// </summary>
        /// <param name="vals">the values</param>
        /// <returns>the values as strings</returns>
        public static string[] ObjectToStringArray(IList vals)
        {
            // Produces one string per element, in order; an empty list gives an empty array.
            string[] ret = new string[vals.Count];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = vals[i].ToString();
            }
            return ret;
        }
        /// <summary>
        /// Returns if the operator requires a value, so that an empty value does not pass
        /// </summary>
        /// <param name="e">the condition operator</param>
        /// <returns>true if a value is required / false otherwise</returns>
        private static bool IsPassOperator(ConditionOperator e)
        {
            // Lists the operators that need a value. NEQ, UnLike and CSVExclusion are absent, so a
            // missing value satisfies them.
            switch (e)
            {
                case ConditionOperator.EQ:
                case ConditionOperator.GT:
                case ConditionOperator.GE:
                case ConditionOperator.LT:
                case ConditionOperator.LE:
                case ConditionOperator.Between:
                case ConditionOperator.Like:
                case ConditionOperator.CSVInclusion:
                case ConditionOperator.Contains:
                    return true;
                default:
                    return false;
            }
        }

        #endregion
    }
}
