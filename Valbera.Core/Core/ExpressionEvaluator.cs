/*
 * Evaluates ShowIf expressions by recursive descent. Eval resets the cursor, then ParseOr,
 * ParseAnd, ParseNot, ParseComparison and ParsePrimary run in order of rising precedence, each
 * moving the shared _position forward through Peek and Accept. Values stay untyped (strings,
 * doubles, bools, model values) until IsTrue, AreEqual and Compare coerce them. Because _text and
 * _position are instance fields, one instance must not evaluate two expressions at once.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using Valbera.Integration;

namespace Valbera.Core
{
    /// <summary>
    /// Evaluates ShowIf expressions over a parameter model: parameter Ids, 'string'/"string", number, true/false/null literals,
    /// ==, !=, &lt;, &gt;, &lt;=, &gt;=, &amp;&amp;, ||, ! and parentheses. An unknown Id is null.
    /// </summary>
    public class ExpressionEvaluator
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private readonly ParameterModel _model;
        private string _text;
        private int _position;

        public ExpressionEvaluator(ParameterModel model)
        {
            _model = model;
        }

        /// <summary>
        /// Throws FormatException on bad syntax. A bool result goes through IsTrue, so 'abc' gives
        /// true. Other types go through Convert.ChangeType with the invariant culture, so '2.5'
        /// read as double gives 2.5.
        /// </summary>
        public T Eval<T>(string expression)
        {
            _text = expression;
            _position = 0;
            var value = ParseOr();
            SkipSpaces();
            // Text left over after a complete expression, as in "a b", is an error and is not
            // ignored.
            if (_position < _text.Length)
            {
                throw Error("unexpected '" + _text[_position] + "'");
            }
            if (typeof(T) == typeof(bool))
            {
                return (T)(object)IsTrue(value);
            }
            return value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T), Invariant);
        }

        private object ParseOr()
        {
            var value = ParseAnd();
            while (Accept("||"))
            {
                var right = ParseAnd();
                // The right side is always parsed and evaluated, with no short-circuit, so a
                // syntax error on the right still throws; the result is a bool.
                value = IsTrue(value) || IsTrue(right);
            }
            return value;
        }

        private object ParseAnd()
        {
            var value = ParseNot();
            while (Accept("&&"))
            {
                var right = ParseNot();
                value = IsTrue(value) && IsTrue(right);
            }
            return value;
        }

        private object ParseNot()
        {
            // Without the Peek, a leading "!=" would be read as a not followed by '='.
            if (!Peek("!=") && Accept("!"))
            {
                // The recursion allows stacked nots, so "!!x" gives IsTrue(x).
                return !IsTrue(ParseNot());
            }
            return ParseComparison();
        }

        private object ParseComparison()
        {
            var left = ParsePrimary();
            // The two-character operators are tried before '<' and '>' so that "<=" is not read as
            // '<' then '='. Only one comparison is taken: in "a < b < c" the "< c" is left over
            // and Eval throws.
            foreach (var op in new[] { "==", "!=", "<=", ">=", "<", ">" })
            {
                if (Accept(op))
                {
                    var right = ParsePrimary();
                    switch (op)
                    {
                        case "==": return AreEqual(left, right);
                        case "!=": return !AreEqual(left, right);
                        case "<": return Compare(left, right) < 0;
                        case ">": return Compare(left, right) > 0;
                        case "<=": return Compare(left, right) <= 0;
                        default: return Compare(left, right) >= 0;
                    }
                }
            }
            return left;
        }

        private object ParsePrimary()
        {
            SkipSpaces();
            if (_position >= _text.Length)
            {
                throw Error("unexpected end");
            }
            var c = _text[_position];
            if (Accept("("))
            {
                var value = ParseOr();
                if (!Accept(")"))
                {
                    throw Error("')' expected");
                }
                return value;
            }
            if (c == '\'' || c == '"')
            {
                // No escape is read; the next quote of the same kind closes the string.
                var end = _text.IndexOf(c, _position + 1);
                if (end < 0)
                {
                    throw Error("unterminated string");
                }
                var text = _text.Substring(_position + 1, end - _position - 1);
                _position = end + 1;
                return text;
            }
            var start = _position;
            // A number starts with a digit, '-' or '.' and then takes only digits and dots. In
            // "1e5" the number stops at 'e' and the rest is left over, while "1.2.3" or a lone "-"
            // makes double.Parse throw FormatException.
            if (char.IsDigit(c) || c == '-' || c == '.')
            {
                _position++;
                while (_position < _text.Length && (char.IsDigit(_text[_position]) || _text[_position] == '.'))
                {
                    _position++;
                }
                return double.Parse(_text.Substring(start, _position - start), Invariant);
            }
            // Identifiers may hold letters, digits, '_' and '.', so a dotted Id is read as one
            // name.
            while (_position < _text.Length && (char.IsLetterOrDigit(_text[_position]) || _text[_position] == '_' || _text[_position] == '.'))
            {
                _position++;
            }
            if (start == _position)
            {
                throw Error("unexpected '" + c + "'");
            }
            var name = _text.Substring(start, _position - start);
            // Keywords match regardless of case, so "TRUE" is always the literal and never a
            // parameter lookup.
            switch (name.ToLowerInvariant())
            {
                case "true": return true;
                case "false": return false;
                case "null": return null;
            }
            // An XElement value is replaced by the text of its Value attribute (null when that
            // attribute is absent); any other value is used as it is.
            var modelValue = _model[name];
            return modelValue is XElement config ? (string)config.Attribute("Value") : modelValue;
        }

        private static bool IsTrue(object value)
        {
            switch (value)
            {
                case null: return false;
                case bool b: return b;
                // Text that parses as a bool gives that bool; any other non-empty text is true, so
                // 'no' counts as true.
                case string s: return bool.TryParse(s, out var parsed) ? parsed : s.Length > 0;
            }
            // A number is true unless it is zero, and any other non-number object counts as true.
            return !IsNumber(value) || Convert.ToDouble(value, Invariant) != 0;
        }

        private static bool AreEqual(object left, object right)
        {
            if (left == null || right == null)
            {
                // Null equals only null or empty text: '' == null is true, and 'x' == null is
                // false.
                return (left == null || "".Equals(left)) && (right == null || "".Equals(right));
            }
            if (left is bool || right is bool)
            {
                // With a bool on either side, both sides are compared by truth: 'yes' == true is
                // true, and 0 == false is true.
                return IsTrue(left) == IsTrue(right);
            }
            return Compare(left, right) == 0;
        }

        /// <summary>
        /// Compares as numbers when one side is a number and the other reads as one, else as text ignoring case.
        /// </summary>
        private static int Compare(object left, object right)
        {
            // 10 > '9' compares 10 with 9 as numbers and is true. '10' > '9' compares text and is
            // false, because '1' sorts before '9'.
            if ((IsNumber(left) || IsNumber(right)) && TryGetNumber(left, out var l) && TryGetNumber(right, out var r))
            {
                return l.CompareTo(r);
            }
            // Non-string values of the same type use their own ordering. A number beside text that
            // is not a number, as in 5 < 'abc', falls through to a text comparison.
            if (left is IComparable comparable && left.GetType() == right?.GetType() && !(left is string))
            {
                return comparable.CompareTo(right);
            }
            // Convert.ToString turns null into empty text here, so null < 'a' is true.
            return string.Compare(Convert.ToString(left, Invariant), Convert.ToString(right, Invariant), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNumber(object value)
        {
            switch (Type.GetTypeCode(value?.GetType()))
            {
                case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16: case TypeCode.Int32: case TypeCode.UInt32:
                case TypeCode.Int64: case TypeCode.UInt64: case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
                    return true;
            }
            return false;
        }

        private static bool TryGetNumber(object value, out double number)
        {
            if (IsNumber(value))
            {
                number = Convert.ToDouble(value, Invariant);
                return true;
            }
            number = 0;
            // Text is parsed with the invariant float style, so '1.5' and '1e3' are numbers but
            // '1,5' is not.
            return value is string s && double.TryParse(s, NumberStyles.Float, Invariant, out number);
        }

        private bool Peek(string token)
        {
            SkipSpaces();
            // The token is compared ordinally at the cursor, and a remainder shorter than the
            // token does not match.
            return string.CompareOrdinal(_text, _position, token, 0, token.Length) == 0;
        }

        private bool Accept(string token)
        {
            if (!Peek(token))
            {
                return false;
            }
            _position += token.Length;
            return true;
        }

        private void SkipSpaces()
        {
            while (_position < _text.Length && char.IsWhiteSpace(_text[_position]))
            {
                _position++;
            }
        }

        /// <summary>
        /// The message carries the whole expression and the position where parsing stopped; for
        /// example, "a ==" gives "unexpected end at 4".
        /// </summary>
        private FormatException Error(string message) => new FormatException($"Invalid expression '{_text}': {message} at {_position}.");
    }
}
