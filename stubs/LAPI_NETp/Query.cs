// Stand-in for the LiveLink API (com.opentext.api): the where-clause ListObjects takes, evaluated on the
// records of a folder's children. Terms: Field op value (op: = <> != < <= > >=), joined by AND / OR, with
// parentheses; values are numbers or quoted text. Field names are matched without regard to case.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace com.opentext.api
{
    internal class Query
    {
        private readonly List<string> _tokens = new List<string>();
        private int _pos;
        private LLValue _record;

        public Query(string text)
        {
            foreach (Match m in Regex.Matches(text ?? string.Empty, @"'(?:[^']|'')*'|<>|!=|<=|>=|[=<>()]|[^\s=<>!()']+"))
                _tokens.Add(m.Value);
        }

        public bool Matches(LLValue record)
        {
            if (_tokens.Count == 0) return true;
            _record = record;
            _pos = 0;
            return Or();
        }

        private string Peek() { return _pos < _tokens.Count ? _tokens[_pos] : null; }
        private string Next() { return _tokens[_pos++]; }

        private bool Or()
        {
            bool result = And();
            while (string.Equals(Peek(), "OR", StringComparison.OrdinalIgnoreCase)) { Next(); result = And() | result; }
            return result;
        }

        private bool And()
        {
            bool result = Term();
            while (string.Equals(Peek(), "AND", StringComparison.OrdinalIgnoreCase)) { Next(); result = Term() & result; }
            return result;
        }

        private bool Term()
        {
            if (Peek() == "(")
            {
                Next();
                bool inner = Or();
                if (Peek() == ")") Next();
                return inner;
            }
            if (string.Equals(Peek(), "NOT", StringComparison.OrdinalIgnoreCase)) { Next(); return !Term(); }
            string field = Next();
            string op = Next();
            string value = Next();
            LLValue actual;
            try { actual = _record.toValue(field); }
            catch (LLUnknownFieldException) { return false; }
            int cmp;
            if (value.StartsWith("'"))
                cmp = string.Compare(actual.ToString(), value.Substring(1, value.Length - 2).Replace("''", "'"), StringComparison.OrdinalIgnoreCase);
            else
            {
                double expected = double.Parse(value, CultureInfo.InvariantCulture);
                double number;
                try { number = actual.toDouble(); }
                catch (Exception) { return false; }
                cmp = number.CompareTo(expected);
            }
            switch (op)
            {
                case "=": return cmp == 0;
                case "<>":
                case "!=": return cmp != 0;
                case "<": return cmp < 0;
                case "<=": return cmp <= 0;
                case ">": return cmp > 0;
                case ">=": return cmp >= 0;
                default: throw new LLIllegalOperationException("Unknown operator in query: " + op);
            }
        }
    }
}
