/*
 * Holds one filter condition, made of a list of properties, an operator and parameter values, and
 * tests candidate values against it. It can also describe itself as text, validate itself and
 * write itself to XML. For Like and UnLike, PrepareCondition must run before CheckValue so that
 * the user's wildcards become regular expressions. CheckValue tries each parameter in turn through
 * the private three-argument CheckValue. That method reduces each comparison to a number n and
 * then reads n according to the operator. MaxParams limits both the evaluation loop and the count
 * check in CheckValidity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using Talnelio.Common;
using Talnelio.DE2.Common;
using System.Text.RegularExpressions;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// This class is used to store information about a single filtering condition
	/// </summary>
	public class InfoStoreFilterCondition
	{
		/// 
		/// Constructor
		/// 
		public InfoStoreFilterCondition(IEnumerable<InfoItemProperty> properties, ConditionOperator op, bool dateOnly, params object[] parameters)
		{
			_dateOnly = dateOnly;

			if (properties == null)
				throw new ArgumentNullException("properties");

			// Like and UnLike compare by regular expression, so every property must have a string
			// element type; a single non-string property rejects the whole condition.
			foreach (InfoItemProperty property in properties)
			{
				if (op == ConditionOperator.Like || op == ConditionOperator.UnLike)
				{
					if (Utils.GetElementType(property.SystemType) != typeof(String))
						throw new ArgumentException("Cannot use Like/Unlike operator for non-string properties", nameof(op));
				}
			}

			// The properties are copied into a new list, so AddProperty and RemoveProperty change
			// only this condition's list and not the caller's sequence.
			_properties = new List<InfoItemProperty>(properties);
			_operator = op;

			// If the first argument is itself an object[], it is taken as the whole parameter
			// list. Passing an array as one argument therefore behaves like passing its items one
			// by one.
			if ((parameters != null) && (parameters.Length > 0) && parameters[0] is object[])
				_parameters = (object[])parameters[0];
			else
				_parameters = parameters;
		}

		/// <summary>
		/// Builds text such as "(Name) Equals to ( 'a' or 'b' )" for properties "Name" and "name"
		/// with EQ and the parameters "a" and "b". The duplicate "name" is dropped and each string
		/// parameter is quoted.
		/// </summary>
		public override string ToString()
		{
			StringBuilder s = new StringBuilder();

			// Create a list of names containing only lower-case characters to make sure we don't
			// duplicate a property with different case (and make the names look uglier)
			ArrayList priNames = new ArrayList();

			foreach (InfoItemProperty property in this._properties)
			{
				// Names are compared in lower case, but the first spelling seen is the one that is
				// shown.
				if (!priNames.Contains(property.DisplayName.ToLower()))
				{
					priNames.Add(property.DisplayName.ToLower());

					if (s.Length > 0)
						s.Append(", ");
					s.Append(property.DisplayName);
				}
			}

			if (priNames.Count > 0)
			{
				s = new StringBuilder("(" + s + ")");
			}

			string result = s + " ";

			switch (this._operator)
			{
				case ConditionOperator.EQ:
					result += "Equals to";
					break;
				case ConditionOperator.NEQ:
					result += "Different than";
					break;
				case ConditionOperator.GE:
					result += "At least";
					break;
				case ConditionOperator.GT:
					result += "Greater than";
					break;
				case ConditionOperator.LE:
					result += "Not more than";
					break;
				case ConditionOperator.LT:
					result += "Smaller than";
					break;
				case ConditionOperator.Between:
					result += "Between";
					break;
				case ConditionOperator.Like:
					result += "Matches";
					break;
				case ConditionOperator.UnLike:
					result += "Doesn't match";
					break;
				case ConditionOperator.CSVInclusion:
					result += "Appears in";
					break;
				case ConditionOperator.CSVExclusion:
					result += "Doesn't appears in";
					break;
				case ConditionOperator.EmptyValue:
					result += "Empty Value";
					break;
				case ConditionOperator.NonEmptyValue:
					result += "Non Empty Value";
					break;
				default:
					result += "?";
					break;
			}

			// Each parameter is converted to the first property's element type before it is shown,
			// so the parameters are listed only when that property exists.
			if (HasProperties)
			{
				result += " ";

				string paramsList = "";
				// Parentheses are added only when there is more than one parameter; a single
				// parameter is shown bare.
				if (_parameters.Length > 1)
					paramsList = "( ";

				bool first = true;
				foreach (object parameter in _parameters)
				{
					if (!first)
					{
						// Between and NEQ join their parameters with "and", since every one of
						// them must hold. The other operators join with "or", since any one of
						// them may match.
						if ((_operator == ConditionOperator.Between) || (_operator == ConditionOperator.NEQ))
							paramsList += " and ";
						else
							paramsList += " or ";
					}

					object newValue = Utils.Convert(parameter, Utils.GetElementType(this._properties[0].SystemType));

					string text = newValue.ToString();
					if (newValue is DateTime)
					{
						DateTime dt = (DateTime)newValue;
						// A DateTime whose time part is midnight is shown with the short date
						// pattern "d", so no time is printed.
						if (newValue.Equals(dt.Date))
						{
							// This is a date only (no time part), make sure we show it that way.
							text = dt.ToString("d");
						}
					}
					if (Utils.GetElementType(this._properties[0].SystemType) == typeof(string))
						paramsList += "'" + text + "'";
					else
						paramsList += text;

					first = false;
				}
				result += paramsList;

				if (_parameters.Length > 1)
					result += " )";
			}

			return result;
		}

		/// <summary>
		/// Returns null when the list is empty or missing, so callers must check the result before
		/// using it.
		/// </summary>
		public InfoItemProperty FirstProperty
		{
			get
			{
				if (_properties != null && _properties.Count > 0)
					return _properties[0];
				else
					return null;
			}
		}

		public IEnumerable<InfoItemProperty> InfoItemProperties
		{
			get { return _properties; }
		}

		private bool HasProperties
		{
			get { return _properties != null && _properties.Count > 0; }
		}

		public void RemoveProperty(InfoItemProperty property)
		{
			if (_properties != null)
				_properties.Remove(property);
		}

		public void AddProperty(InfoItemProperty property)
		{
			// Duplicates are detected with List.Contains, which uses the property's equality.
			if (_properties == null)
				_properties = new List<InfoItemProperty>(1) { property };
			else if (!_properties.Contains(property))
				_properties.Add(property);
		}

		private List<InfoItemProperty> _properties;

		/// <summary>
		/// EmptyValue and NonEmptyValue take no parameters. Between takes exactly two, and the
		/// ordering operators take one, as MaxParams states.
		/// </summary>
		public enum ConditionOperator
		{
			EQ,
			NEQ,
			GT,
			GE,
			LT,
			LE,
			Between,
			Like,
			UnLike,
			CSVInclusion,
			CSVExclusion,
			EmptyValue,
			NonEmptyValue
		}

		public ConditionOperator Operator
		{
			get { return _operator; }
			set { _operator = value; }
		}

		public bool DateFilterType
		{
			get { return _dateOnly; }
			set { _dateOnly = value; }
		}

		private ConditionOperator _operator;
		/// <summary>
		/// The array reference never changes, but PrepareCondition overwrites its elements in
		/// place.
		/// </summary>
		private readonly object[] _parameters;
		private bool _dateOnly;

		public object[] Parameters
		{
			get { return _parameters; }
		}

		/// <summary>
		/// Turns the Like and UnLike parameters into regular expressions. For example, "a.b*"
		/// becomes "a\.b[\s\S]*". Calling it again escapes the already escaped text a second time.
		/// </summary>
		internal void PrepareCondition()
		{
			if (Operator == ConditionOperator.Like || Operator == ConditionOperator.UnLike)
			{
				for (int i = 0; i < Parameters.Length; i++)
				{
					// Backslashes are doubled first, so the backslashes added by the later
					// escaping steps are not doubled again.
					String newValue = Parameters[i].ToString();
					// Escape all '\' chars, otherwise any mishandled '\' can still screw us up badly.
					newValue = newValue.Replace("\\", "\\\\");
					// Escape any any special character which normal user will not want to use - escape it 
					// so that the condition will work.
					string spChars = @".$^{[(|)+";
					for( int j=0; j< spChars.Length; j++)
                    {
						char c = spChars[j];
						string newString = @"\" + c.ToString();
						newValue = newValue.Replace(c.ToString(), newString);
					}
					// A "*" matches any run of characters, newlines included. A "?" matches
					// exactly one character.
					newValue = newValue.Replace("*", @"[\s\S]*").Replace("?", @"[\s\S]{1}");

					Parameters[i] = newValue;
				}
			}
		}

		/// 
		/// This function checks if the condition is met for a given value.
		/// 
		public bool CheckValue(object value)
		{
			// Returns whether the value satisfies the condition. An array value passes for a given
			// parameter when any one of its elements does.
			bool res = false;

			// Null, an empty string and DateTime.MinValue all count as empty. NonEmptyValue simply
			// inverts that result.
			if (Operator == ConditionOperator.EmptyValue || Operator == ConditionOperator.NonEmptyValue)
			{
				// Empty Value operator is a special case which ignores the Parameters value. 
				res = value == null || CheckIsEmptyValue(value);
				if (Operator == ConditionOperator.NonEmptyValue)
					res = !res;
			}
			else
            {

				// Stops early once the answer is known. With EQ and the parameters 1 and 2, a
				// value of 2 fails at i=0 and passes at i=1, giving true. With NEQ and the same
				// parameters, it passes at i=0 and fails at i=1, so the loop breaks with false.
				for (int i = 0; (i < MaxParams) && (i < Parameters.Length); i++)
				{
					// This is an array (probably multi-text). Check if any of the values match the condition
					if (value is Array values)
					{
						res = false;
						foreach (object aValue in values)
						{
							if (CheckValue(aValue, Parameters[i]))
							{
								res = true;
								break;
							}
						}
					}
					else
					{
						res = CheckValue(value, Parameters[i]);
					}

					// For negated operators every parameter must hold, so the first failure
					// decides the result. For all other operators the first success decides it.
					if ((Operator == ConditionOperator.NEQ)
						|| (Operator == ConditionOperator.UnLike)
						|| (Operator == ConditionOperator.CSVExclusion))
					{
						if (!res)
							break;
					}
					else
					{
						if (res)
							break;
					}
				}
            }

			return res;
		}

		/// <summary>
		/// Only strings and DateTime values can be empty here. Any other type, including zero
		/// numbers, counts as non-empty.
		/// </summary>
		private static bool CheckIsEmptyValue(object value)
		{
			bool isEmpty = false;
			bool isNullDate = false;
			if (value is string)
            {
				String valString = (String)value;
				isEmpty = string.IsNullOrEmpty(valString);
			}
			else if (value is DateTime)
            {
				DateTime valDate = (DateTime)value;
				isNullDate = valDate == DateTime.MinValue;
			}
			return isEmpty || isNullDate;
		}

		private bool CheckValue(object value, object parameter)
		{
			return CheckValue(value, parameter, Operator);
		}

		/// 
		/// This function checks if the condition is met for a given value.
		/// 
		private bool CheckValue(object value, object parameter, ConditionOperator op)
		{
			int n;
			// A null value is replaced by a default taken from the parameter's type. A DateTime
			// parameter gives MinValue, and a numeric parameter gives 0. A bool parameter gives
			// the parameter itself, so EQ passes and NEQ fails. Anything else gives "".
			if (value == null)
			{
				if (parameter != null)
				{
					Type type = parameter.GetType();
					if (type == typeof(DateTime))
						value = DateTime.MinValue;
					else if (type == typeof(bool))
						value = parameter;
					else if (type == typeof(int) ||
							 type == typeof(uint) ||
							 type == typeof(long) ||
							 type == typeof(ulong) ||
							 type == typeof(float) ||
							 type == typeof(double) ||
							 type == typeof(decimal) ||
							 type == typeof(short) ||
							 type == typeof(byte))
						value = 0;
					else
						value = "";
				}
				else
				{
					value = "";
				}
			}
			if (op == ConditionOperator.Like || op == ConditionOperator.UnLike ||
				op == ConditionOperator.CSVExclusion || op == ConditionOperator.CSVInclusion)
            {
				string text = value.ToString();
				string pattern = parameter.ToString();
				// The pattern is not anchored and case is ignored, so a match anywhere in the text
				// counts.
				var matches = Regex.Matches(text, pattern, RegexOptions.IgnoreCase);
				// n is 0 for a match and 1 for no match, which the switch below reads for Like,
				// UnLike, CSVInclusion and CSVExclusion.
				if (matches.Count > 0 && matches[0].Index >= 0)
				{
					n = 0;
				}
				else

				{
					n = 1;
				}
            }
			else if (_properties[0].SystemType == typeof(DateTime))//Compare DateTime
			{
				if (value.ToString().Length == 0)
					n = 0;
				else
				{
					// The parameter is only relabelled as UTC and not converted. The value is
					// rebuilt as UTC without its milliseconds, so both sides are compared by their
					// clock fields.
					DateTime propNum = DateTime.SpecifyKind(Convert.ToDateTime(parameter), DateTimeKind.Utc);
					// Convert value to UTC for right comparison
					DateTime val1 = (DateTime)Utils.Convert(value, typeof(DateTime));
					DateTime valueUTC = new DateTime(val1.Year, val1.Month, val1.Day, val1.Hour, val1.Minute, val1.Second, DateTimeKind.Utc);

					// We can have comparison of date without time fraction
					if (propNum == propNum.Date)
					{
						valueUTC = valueUTC.Date;
					}
					// Maybe hour/minute only parts have been given, the seconds part in that case does not make sense 
					else if ((propNum.Second == 0) && (valueUTC.Second != 0))
					{
						valueUTC = new DateTime(valueUTC.Year,
                                                valueUTC.Month,
                                                valueUTC.Day,
                                                valueUTC.Hour,
                                                valueUTC.Minute, 0);
					}
                    // When DateFilterType is set, only the calendar dates are compared.
                    if (!_dateOnly)
                    {
						n = Comparer.Default.Compare(valueUTC, propNum);
					}
                    else
                    {
						n = Comparer.Default.Compare(valueUTC.Date, propNum.Date);
					}

				}
			}
			else//Compare other property type
			{
				// An empty value and an empty or null parameter count as equal.
				if ((value.ToString().Length == 0 || value.ToString() == string.Empty)
						&& (parameter == null || parameter.ToString().Length == 0))
					n = 0;
				else
				{
					object left = value;
					object right = parameter;

					var lt = left.GetType();
					var rt = right.GetType();

					if (lt != rt)
                    {
						// The value is converted to the parameter's type with the invariant
						// culture, and this can throw if the value cannot be converted.
						left = Convert.ChangeType(left, rt, CultureInfo.InvariantCulture);
                    }
					// Numbers of different types are both widened to double. An int 5 against a
					// long 5 compares 5.0 with 5.0, giving n = 0. The check uses the original
					// values, not the converted left.
					if (IsNumericType(value) && IsNumericType(parameter))
                    {
						if (value.GetType() != parameter.GetType())
						{
							left = (double)Convert.ChangeType(value, typeof(double), CultureInfo.InvariantCulture);
							right = (double)Convert.ChangeType(parameter, typeof(double), CultureInfo.InvariantCulture);
						}
					}					

					n = Comparer.Default.Compare(left, right);
				}
			}

			switch (op)
			{
				case ConditionOperator.EQ:
				case ConditionOperator.Like:
				case ConditionOperator.CSVInclusion:
					return n == 0;
				case ConditionOperator.UnLike:
				case ConditionOperator.CSVExclusion:
					return n == 1;
				case ConditionOperator.NEQ:
					return n != 0;
				case ConditionOperator.LT:
					return n < 0;
				case ConditionOperator.LE:
					return n <= 0;
				case ConditionOperator.GT:
					return n > 0;
				case ConditionOperator.GE:
					return n >= 0;
				case ConditionOperator.Between:
					// Between ignores n and checks the value against both bounds, inclusive. It
					// always reads the first two parameters, whatever index the loop is at.
					return (CheckValue(value, _parameters[0], ConditionOperator.GE)
						 && CheckValue(value, _parameters[1], ConditionOperator.LE));
				default:
					throw new DEUnexpectedException();
			}
		}

		private static bool IsNumericType(object o)
		{
			return o is byte ||
						   o is short ||
						   o is int ||
						   o is long ||
						   o is float ||
						   o is double ||
						   o is decimal;
		}

		/// 
		/// This function returns the maximum number of parameters supported by the filter condition with
		/// the current operator
		/// 
		public int MaxParams
		{
			// Returns int.MaxValue for the list-style operators, so the evaluation loop is limited
			// only by how many parameters there are.
			get
			{
				switch (this._operator)
				{
					case ConditionOperator.EQ:
					case ConditionOperator.NEQ:
					case ConditionOperator.Like:
					case ConditionOperator.UnLike:
					case ConditionOperator.CSVInclusion:
					case ConditionOperator.CSVExclusion:
						return int.MaxValue;
					case ConditionOperator.GT:
					case ConditionOperator.GE:
					case ConditionOperator.LT:
					case ConditionOperator.LE:
						return 1;
					case ConditionOperator.Between:
						return 2;
					case ConditionOperator.EmptyValue:
					case ConditionOperator.NonEmptyValue:
						return 0;
					default:
						throw new DEUnexpectedException();
				}
			}
		}

		/// 
		/// This function returns true if this condition has all its parameters 
		/// set to empty strings
		/// 
		public bool IsEmpty
		{
			// A null parameter makes the condition non-empty, while whitespace-only strings count
			// as empty. A condition with no parameters counts as empty.
			get
			{
				if (Parameters == null)
					return true;

				foreach (object parameter in Parameters)
				{
					if (parameter == null || parameter.ToString().Trim().Length > 0)
						return false;
				}

				return true;
			}
		}

		/// 
		/// This function returns true, if any interest values parameters are used to compare null or 0 etc.
		/// This values as "Empty" or "Non Empty" in UI.
		/// 
		public bool IsParameterLessValue
		{
			get
			{
				if ((ConditionOperator.EmptyValue == Operator) ||
					 (ConditionOperator.NonEmptyValue == Operator))
				{
					return true;
				}
				return false;
			}
		}

		/// 
		/// This function returns a string containing a text describing the error
		/// in the use of operator, and it's parameters, or null if there is none.
		/// 
		public string CheckValidity()
		{
			// The checks run in this order: properties, the parameter count against MaxParams, the
			// Between range, and then each parameter's conversion. The first failure's message is
			// returned.
			if (!HasProperties)
				return "No properties";

			// Operators that take parameters need at least one; EmptyValue and NonEmptyValue
			// take none.
			if (_parameters.Length == 0 && MaxParams > 0)
				return "Not enough parameters";

			if (_parameters.Length > MaxParams)
				return "Too many parameters";

			if (_operator == ConditionOperator.Between)
			{
				if (_parameters.Length < 2)
					return "Not enough parameters";
				// Comparer.Default compares the two raw parameter objects as they are, without
				// converting them first.
				if (Comparer.Default.Compare(_parameters[0], _parameters[1]) > 0)
					return "Invalid range for operator 'Between'";
			}

			foreach (object parameter in _parameters)
			{
				try
				{
					// A non-null parameter that converts to null is reported as illegal. An
					// exception thrown by the conversion is reported using its message.
					if (Utils.Convert(parameter, _properties[0].SystemType) == null && parameter != null)
						return "'" + parameter + "': Not a legal value for property " + _properties[0].DisplayName;
				}
				catch (Exception z)
				{
					return "'" + parameter + "': " + z.Message;
				}
			}

			return null;
		}

		/// 
		/// This function returns the XML representation of this condition
		/// 
		public XmlElement GetXml()
		{
			// The element belongs to a new XmlDocument of its own, so it must be imported before
			// it can be added to another document. Only the first property is written.
			XmlDocument xmlDocument = new XmlDocument();
			XmlElement xmlElement;
			XmlElement parameters;

			xmlElement = xmlDocument.CreateElement("Condition");
			xmlDocument.AppendChild(xmlElement);

			PropertyType propType = this._properties[0].PropertyType;
			xmlElement.SetAttribute("Type", propType.ToString());
			xmlElement.SetAttribute("Property", this._properties[0].DisplayName);
			xmlElement.SetAttribute("Operator", this._operator.ToString());
			parameters = xmlDocument.CreateElement("Parameters");
			xmlElement.AppendChild(parameters);

			if (this._parameters != null)
			{
				foreach (Object parameter in this._parameters)
				{
					XmlElement parameterElement;
					XmlText text;

					parameterElement = xmlDocument.CreateElement("Parameter");
					parameters.AppendChild(parameterElement);
					if (propType == PropertyType.DateTime)
					{
						// Dates use the pattern dd-MM-yyyy HH:mm:s, with the colons escaped so
						// they are written literally.
						text = xmlDocument.CreateTextNode(Convert.ToDateTime(parameter).ToString(@"dd-MM-yyyy HH\:mm\:s"));
					}
					else
					{
						text = xmlDocument.CreateTextNode(parameter.ToString());
					}
					parameterElement.AppendChild(text);
				}
			}
			else
			{
				// With no parameter array, the call returns null even though the element has
				// already been built.
				return null;
			}

			return xmlElement;
		}
	}
}
