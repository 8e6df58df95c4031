/*
 * Defines the filter model and a small boolean expression evaluator. FieldFilterValue tests one
 * primitive value against a range, a comparison or a bit mask, and reports true when the value
 * does not meet the condition. FieldFilterNexus holds an expression such as #000 & !#001 and
 * evaluates it through Parser: split tokenizes the text, order turns the tokens into reverse
 * Polish notation, and link replaces each sign by a boolean and computes the result with
 * Operator.calculate. The ordered tokens are cached between calls, so the first evaluation must
 * request a rebuild.
 */
using System;
using System.Collections.Generic;

namespace SmartFrame.WPF.Controls
{
    #region class FieldFilterValue
    /// <summary>
    /// Min and Max are object so they can hold an int default, a double from parsing or a ulong
    /// read from hex text.
    /// </summary>
    [Serializable]
    public class FieldFilterValue
    {
        #region Property
        public bool Active { get; set; }
        /// <summary>
        /// Set by FilterForm to the row sign, e.g. #004.
        /// </summary>
        public string HashName { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Operator { get; set; } = "in";
        public object Min { get; set; } = 0;
        public object Max { get; set; } = 1;
        #endregion Property
        #region Contructor
        /// <summary>
        /// Nötig für das Serialisieren
        /// </summary>
        public FieldFilterValue()
        {
        }
        public FieldFilterValue(string name)
        {
            Name = name;
        }
        #endregion Contructor
        #region Method
        /// <summary>
        /// Returns true when fieldValue fails the filter, since every case negates its condition:
        /// for in with Min 2 and Max 5, a value of 7 gives true and 3 gives false. Null,
        /// non-primitive values, unknown operators and any conversion error return false.
        /// </summary>
        public bool CheckFilterValue(object fieldValue)
        {
            if (fieldValue == null) return false;
            if (!fieldValue.GetType().IsPrimitive) return false;
            double epsilon = 0.0002;
            try
            {
                double value = Convert.ToDouble(fieldValue);
                switch (Operator)
                {
                    case "in":
                        // Reversed bounds are swapped in the stored object, so Min and Max stay
                        // exchanged after this call.
                        if (Convert.ToDouble(Min) > Convert.ToDouble(Max)) Swap();
                        return !((value >= Convert.ToDouble(Min)) && (value <= Convert.ToDouble(Max)));
                    case "out":
                        if (Convert.ToDouble(Min) > Convert.ToDouble(Max)) Swap();
                        // For out the test is inverted: with Min 2 and Max 5, a value of 3 gives
                        // true and 7 gives false.
                        return !((value < Convert.ToDouble(Min)) || (value > Convert.ToDouble(Max)));
                    case ">":
                        // The one-sided comparisons use only Min; Max is ignored.
                        return !(value > Convert.ToDouble(Min));
                    case ">=":
                        return !(value >= Convert.ToDouble(Min));
                    case "<":
                        return !(value < Convert.ToDouble(Min));
                    case "<=":
                        return !(value <= Convert.ToDouble(Min));
                    case "!=":
                        // Equality allows a tolerance of 0.0002: a value of 1.0001 against Min 1
                        // counts as equal, so == returns false and != returns true.
                        return !(Math.Abs(value - Convert.ToDouble(Min)) >= epsilon);
                    case "==":
                        return !(Math.Abs(value - Convert.ToDouble(Min)) < epsilon);
                    case "&":
                        // Bit tests need a whole value, and a fraction returns true. The field is
                        // combined with Min and compared with Max: Min 0x0F, Max 0x05 and value
                        // 0x25 give 0x05, so the result is false. A negative value makes ToUInt64
                        // throw and ends in false.
                        if (value % 1 != 0 || Convert.ToUInt64(Min) % 1 != 0) return true;
                        return !((Convert.ToUInt64(fieldValue) & Convert.ToUInt64(Min)) == Convert.ToUInt64(Max));
                    case "|":
                        if (value % 1 != 0 || Convert.ToUInt64(Min) % 1 != 0) return true;
                        return !((Convert.ToUInt64(fieldValue) | Convert.ToUInt64(Min)) == Convert.ToUInt64(Max));
                    case "^":
                        if (value % 1 != 0 || Convert.ToUInt64(Min) % 1 != 0) return true;
                        return !((Convert.ToUInt64(fieldValue) ^ Convert.ToUInt64(Min)) == Convert.ToUInt64(Max));
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Max gets the old Min object and Min gets the old Max as a double.
        /// </summary>
        private void Swap()
        {
            var dummy = Convert.ToDouble(Max);
            Max = Min;
            Min = dummy;
        }
        #endregion Method
    }
    #endregion class FieldFilterValue
    #region class FieldFilterNexus
    [Serializable]
    public class FieldFilterNexus
    {
        #region Property
        public string nexus { get; set; }
        /// <summary>
        /// Maps each sign used in nexus to the filter name it stood for when saved; FilterForm uses
        /// it to detect a changed filter list.
        /// </summary>
        public Dictionary<string, string> fields { get; set; }
        public bool Active { get; set; }
        #endregion
        #region Field
        /// <summary>
        /// Cached reverse Polish form of nexus; it stays empty until CheckFilterNexus runs with
        /// change set to true.
        /// </summary>
        List<object> expr = new List<object>();
        #endregion
        #region Constructor
        /// <summary>
        /// Nötig für Serialsieren
        /// </summary>
        public FieldFilterNexus()
        {
        }
        #endregion Constructor
        #region Method
        /// <summary>
        /// fieldValues maps each sign to a tuple whose bool is that filter's outcome; only Item2 is
        /// read. Passing change as true re-tokenizes and re-orders nexus, which is needed on the
        /// first call and after nexus changes. Malformed text, signs missing from fieldValues or an
        /// empty cache all end in the -2 branch.
        /// </summary>
        public int CheckFilterNexus(Dictionary<string, Tuple<string, bool>> fieldValues, bool change)
        {
            /*
			 Ergebnis: Filter-Nexus-Ergebnis
            1: Ausdruck ergibt true
            0: Ausdruck ergibt false
			-2: bei Exception
			*/
            try
            {
                if (change)
                {
                    expr = Parser.split(nexus);
                    expr = Parser.order(expr);
                }
                if (Parser.link(expr, fieldValues))
                    return 1;
                return 0;
            }
            catch
            {
            }
            return -2;
        }
        #endregion Method
    }
    #endregion class FieldFilterNexus
    #region class Parser
    public static class Parser
    {
        #region Method
        /// <summary>
        /// Zerlegt den String in eine Liste von einem Operator, einem Operanden oder einem Char
        /// </summary>
        /// <param name="str">String</param>
        public static List<Object> split(string str)
        {
            // Produces signs as four-character strings, operators as Operator objects, and every
            // other non-space character, such as a parenthesis, as a one-character string. A #
            // with fewer than three characters after it, or an operator as the last character,
            // throws.
            var arrlist = new List<Object>();
            char[] charArray = str.ToCharArray();

            for (int i = 0; i < charArray.Length; i++)
            {
                char chr = charArray[i];
                if (chr.Equals(' '))
                {
                    continue;
                }
                else if (chr.Equals('#'))
                {
                    string myValue = str.Substring(i, 4);
                    arrlist.Add(myValue);
                    i += 3;
                    continue;
                }
                else if (chr.Equals('&') || chr.Equals('|') || chr.Equals('!'))
                {
                    switch (chr)
                    {
                        case '&':
                            // The constructor takes the operand count before the priority: & is
                            // binary with priority 2, | binary with 1, and ! unary with 3, so !
                            // binds tightest and | loosest.
                            arrlist.Add(new Operator("&", 2, 2));
                            break;
                        case '|':
                            arrlist.Add(new Operator("|", 2, 1));
                            break;
                        case '!':
                            arrlist.Add(new Operator("!", 1, 3));
                            break;
                    }
                    // A doubled character is read as one operator, so && equals &; this also makes
                    // !! a single negation.
                    if (charArray[i + 1] == chr) i++;
                    continue;
                }
                else
                {
                    // Einfach den Wert einfügen, ohne Punkt oder Komma
                    arrlist.Add(chr.ToString());
                    continue;
                }
            }

            return arrlist;
        }
        /// <summary>
        /// Ordnet die Operatoren und Operanden nach Reverse-Polish-Notation, um den Ausdruck korrekt zu berechnen
        /// </summary>
        /// <param name="expr">Ausdruck als Liste</param>
        public static List<Object> order(List<Object> expr)
        {
            // Signs go straight to the output while operators wait on a stack; #000 | #001 & !#002
            // becomes #000 #001 #002 ! & |.
            var ret = new List<Object>();
            var operators = new Stack<Object>();

            foreach (var item in expr)
            {
                if (item is string)
                {
                    if (item.Equals("("))
                    {
                        operators.Push(item);
                    }
                    else if (item.Equals(")"))
                    {
                        // Pops operators until the matching (; a ) without one empties the stack
                        // and throws.
                        while (true)
                        {
                            var operand = operators.Pop();

                            if (operand.Equals("("))
                            {
                                break;
                            }

                            ret.Add(operand);
                        }
                    }
                    else
                    {
                        ret.Add(item);
                    }
                }
                else if (item is Operator)
                {
                    var op = (Operator)item;

                    while (operators.Count != 0)
                    {
                        var operand = operators.Pop();

                        // This Equals is Object.Equals, not Operator.equals, so it is false for an
                        // Operator and the cast is reached. Operators of equal or higher priority
                        // move to the output first, so equal ones evaluate left to right.
                        if (operand.Equals("(") || ((Operator)operand).Priority < op.Priority)
                        {
                            operators.Push(operand);
                            break;
                        }

                        ret.Add(operand);
                    }

                    operators.Push(item);
                }
                else
                {
                    throw new Exception("Error");
                }
            }

            // Remaining operators are emitted last, top first.
            while (operators.Count != 0)
            {
                ret.Add(operators.Pop());
            }

            return ret;
        }
        /// <summary>
        /// Alle True/False Bedingung verknüpfen und berechnen
        /// </summary>
        /// <param name="generalExpr">Ausdruck als Liste</param>
        /// <param name="fieldValues">Werte als Liste</param>
        public static bool link(List<Object> generalExpr, Dictionary<string, Tuple<string, bool>> fieldValues)
        {
            // Works on a copy so the cached list in FieldFilterNexus keeps its signs for later
            // calls.
            var expr = new List<Object>(generalExpr);

            // true und false einsetzen
            foreach (var key in fieldValues.Keys)
            {
                for (int i = 0; i < expr.Count; i++)
                {
                    // Every occurrence of each key is replaced, so a sign may be used more
                    // than once.
                    if (expr[i] is string && (expr[i] as String).Equals(key))
                    {
                        expr[i] = fieldValues[key].Item2; // true or false 
                        continue;
                    }
                }
            }
            // Berechnung
            var operands = new Stack<Boolean>();
            // Any token still a string after substitution, such as a sign missing from
            // fieldValues, fails the cast to Operator and throws.
            foreach (var item in expr)
            {
                if (item is bool)
                {
                    operands.Push((bool)item);
                }
                else
                {
                    var op = (Operator)item;

                    var number = op.NumberOfOperands;
                    var operandArray = new bool[number];

                    for (int i = 0; i < number; i++)
                    {
                        // Operands are popped in reverse so that index 0 is the left one. For #000
                        // #001 #002 ! & | with true, false, true: ! gives false, & gives false, |
                        // gives true.
                        operandArray[number - i - 1] = operands.Pop();
                    }

                    operands.Push(op.calculate(op.Op, operandArray));
                }
            }
            // An empty stack throws here; leftover operands below the top are ignored.
            return operands.Pop();
        }
        #endregion Method
    }
    #endregion class Parser
    #region class Operator
    public class Operator
    {
        #region Property
        public String Op { get; set; }           // Operator
        public Int32 Priority { get; set; }      // Switching Priority
        public Int32 NumberOfOperands { get; set; } // Number of Operands
        #endregion Property
        #region Constructor
        /// <summary>
        /// The argument order is operand count, then priority, unlike the property order.
        /// </summary>
        public Operator(String op, int numberOfOperands, int priority)
        {
            Op = op;
            Priority = priority;
            NumberOfOperands = numberOfOperands;
        }
        #endregion Constructor
        #region Methode
        /// <summary>
        /// Berechnung anhand der Operatoren
        /// </summary>
        /// <param name="op">Operator</param>
        /// <param name="operands">Berechnungsergebnis</param>
        public bool calculate(String op, bool[] operands)
        {
            // Both operands are already evaluated, so & and | only choose between them; an unknown
            // symbol gives false.
            switch (op)
            {
                case "&":
                    return (operands[0]) ? operands[1] : false;
                case "|":
                    return (operands[0]) ? true : operands[1];
                case "!":
                    return !(operands[0]);
                default:
                    return false;
            }
        }
        /// <summary>
        /// Lower-case equals does not override Object.Equals and runs only when called by name: a
        /// string matches case-insensitively, a char matches a one-character operator, and anything
        /// else is compared by reference.
        /// </summary>
        public bool equals(Object o)
        {
            if (o is String)
            {
                return ((String)o).Equals(Op, StringComparison.OrdinalIgnoreCase);
            }
            else if (o is Char)
            {
                return (Op.Length == 1 && Op[0] == (char)o);
            }
            else
            {
                return this == o;
            }
        }
        #endregion Methode
    }
    #endregion class Operator
}
