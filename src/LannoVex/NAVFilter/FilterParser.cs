/*
 * Tokenizes a filter string, one character at a time, into ParsedNavFilterElement tokens. It then
 * resolves each .. range operator by its neighbours, inserts an implicit LIKE before bare
 * literals, and checks the token order against a transition table. Finally it hands every token to
 * the visitor in order. A parenthesized group is kept as raw text and parsed again recursively
 * when the visitor's AddFieldGroup handles it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LannoVex.NAVFilter
{
    static class FilterParser
    {
        /// <summary>
        /// Example: "10..20|&gt;30" scans to Literal 10, Unparsed .., Literal 20, Logic |,
        /// RightSide &gt;, Literal 30. The .. becomes TwoSides, and no LIKE is added because every
        /// literal touches an operator. The visitor emits " ( f &gt;= ? AND f &lt;= ? )  OR f &gt;
        /// ?" with values 10, 20 and 30 in that order.
        /// </summary>
        internal static void Parse(string filterString, NavFilterVisitor visitor)
        {
            var parsedElements = new List<ParsedNavFilterElement>();
            for (var i = 0; i < filterString.Length; i++)
            {
                // Characters are handled as one-character strings. text2 is a one-character
                // lookahead and is empty at the last position.
                string text = filterString.Substring(i, 1);
                var text2 = "";
                if (i + 1 < filterString.Length)
                {
                    text2 = filterString.Substring(i + 1, 1);
                }

                switch (text)
                {
                    case "<":
                        {
                            string text3;
                            switch (text2)
                            {
                                case ">":
                                    text3 = "<>";
                                    break;
                                case "=":
                                    text3 = "<=";
                                    break;
                                default:
                                    text3 = "<";
                                    break;
                            }

                            parsedElements.Add(new ParsedNavFilterElement(ParsedNavFilterElementType.RightSide, text3));
                            // Skips the second character of a two-character operator, and the
                            // loop's own i++ moves past the rest.
                            i += text3.Length - 1;
                            break;
                        }
                    case ">":
                        {
                            string text4 = (text2 == "=") ? ">=" : ">";
                            parsedElements.Add(new ParsedNavFilterElement(ParsedNavFilterElementType.RightSide, text4));
                            i += text4.Length - 1;
                            break;
                        }
                    case "=":
                        parsedElements.Add(new ParsedNavFilterElement(ParsedNavFilterElementType.RightSide, "="));
                        break;
                    // A single dot not followed by another dot falls through to the default
                    // branch, so "1.5" stays one literal.
                    case "." when text2 == ".":
                        parsedElements.Add(new ParsedNavFilterElement(ParsedNavFilterElementType.Unparsed, ".."));
                        i++;
                        break;
                    case "|":
                    case "&":
                        parsedElements.Add(new ParsedNavFilterElement(ParsedNavFilterElementType.Logic, text));
                        break;
                    // Collects characters up to the matching close parenthesis while tracking
                    // nesting depth. The outer pair is dropped and inner pairs are kept, so
                    // "(a|(b))" yields the group text "a|(b)". Reaching the end with depth above
                    // zero throws.
                    case "(":
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            int num = 1;
                            while (i + 1 < filterString.Length)
                            {
                                i++;
                                text = filterString.Substring(i, 1);
                                if (text == "(")
                                {
                                    num++;
                                }

                                if (text == ")")
                                {
                                    num--;
                                }

                                if (num == 0)
                                    break;
                                stringBuilder.Append(text);
                            }

                            if (num != 0)
                            {
                                throw new Exception("Missing parenthesis");
                            }

                            parsedElements.Add(new ParsedNavFilterElement(ParsedNavFilterElementType.Group, stringBuilder));
                            break;
                        }
                    default:
                        {
                            ParsedNavFilterElement parsedNavFilterElement = null;
                            if (parsedElements.Count > 0)
                            {
                                parsedNavFilterElement = parsedElements.Last();
                            }

                            // An unquoted literal is expandable, so every following character
                            // joins it, spaces included, until an operator appears: "a b" is one
                            // literal. A quoted literal is not expandable, so only spaces may
                            // follow it before the next operator.
                            if (parsedNavFilterElement != null &&
                                parsedNavFilterElement.Type == ParsedNavFilterElementType.Literal)
                            {
                                if (parsedNavFilterElement.Expandable)
                                {
                                    parsedNavFilterElement.Append(text);
                                }
                                else
                                {
                                    if (!(text == " "))
                                    {
                                        throw new Exception("Two Literals in succession");
                                    }
                                }
                            }
                            else
                            {
                                // A quote starts a quoted literal. computeLiteralEscaping leaves i
                                // on the closing quote.
                                if (text == "'")
                                {
                                    parsedElements.Add(new ParsedNavFilterElement(ParsedNavFilterElementType.Literal,
                                        computeLiteralEscaping(filterString, ref i, ref text)));
                                }
                                else
                                {
                                    // Spaces that do not follow a literal are dropped. Any other
                                    // character starts a new expandable literal.
                                    if (!(text == " "))
                                    {
                                        parsedElements.Add(new ParsedNavFilterElement(
                                            ParsedNavFilterElementType.Literal, new StringBuilder(text), true));
                                    }
                                }
                            }

                            break;
                        }
                }
            }

            // The order matters. insertLikeOperators looks for RightSide and TwoSides neighbours,
            // and those only exist after the ranges are resolved: "..20" becomes <= 20 rather than
            // LIKE 20. The syntax check runs last so that the inserted LIKE tokens are checked
            // too.
            parsedElements = FilterParser.FixAmbiguousOperators(parsedElements);
            parsedElements = FilterParser.insertLikeOperators(parsedElements);
            FilterParser.checkFilterSyntax(parsedElements);
            foreach (ParsedNavFilterElement current in parsedElements)
            {
                current.Visit(visitor);
            }
        }

        /// <summary>
        /// Empty is used as a virtual start and end state. So a filter must begin with a Literal,
        /// Group or RightSide token and end with a Literal or Group token.
        /// </summary>
        private static void checkFilterSyntax(List<ParsedNavFilterElement> parsedElements)
        {
            if (parsedElements.Count == 0)
            {
                return;
            }

            FilterParser.checkFilterSyntaxStateChange(ParsedNavFilterElementType.Empty, parsedElements[0].Type);
            for (int i = 0; i < parsedElements.Count - 1; i++)
            {
                if (parsedElements[i].Type == ParsedNavFilterElementType.Unparsed ||
                    parsedElements[i].Type == ParsedNavFilterElementType.Empty)
                {
                    throw new Exception("FilterString Error Unparsed Element");
                }
                FilterParser.checkFilterSyntaxStateChange(parsedElements[i].Type, parsedElements[i + 1].Type);
            }

            FilterParser.checkFilterSyntaxStateChange(parsedElements[parsedElements.Count - 1].Type, ParsedNavFilterElementType.Empty);
        }

        /// <summary>
        /// Allowed transitions: Literal may be followed by TwoSides, Logic or the end. RightSide
        /// and TwoSides must be followed by a Literal. Group may be followed by Logic or the end.
        /// Logic may be followed by anything except the end, including another Logic, so "a||b"
        /// passes. Every other pair throws, as does a fromState with no case.
        /// </summary>
        private static void checkFilterSyntaxStateChange(ParsedNavFilterElementType fromState,
            ParsedNavFilterElementType toState)
        {
            switch (fromState)
            {
                case ParsedNavFilterElementType.Empty:
                    if (toState == ParsedNavFilterElementType.Literal ||
                        toState == ParsedNavFilterElementType.Group ||
                        toState == ParsedNavFilterElementType.RightSide)
                    {
                        return;
                    }

                    break;
                case ParsedNavFilterElementType.Literal:
                    if (toState == ParsedNavFilterElementType.TwoSides ||
                        toState == ParsedNavFilterElementType.Logic ||
                        toState == ParsedNavFilterElementType.Empty)
                    {
                        return;
                    }

                    break;
                case ParsedNavFilterElementType.RightSide:
                    if (toState == ParsedNavFilterElementType.Literal)
                    {
                        return;
                    }

                    break;
                case ParsedNavFilterElementType.TwoSides:
                    if (toState == ParsedNavFilterElementType.Literal)
                    {
                        return;
                    }

                    break;
                case ParsedNavFilterElementType.Logic:
                    if (toState == ParsedNavFilterElementType.Literal ||
                        toState == ParsedNavFilterElementType.Group ||
                        toState == ParsedNavFilterElementType.RightSide ||
                        toState == ParsedNavFilterElementType.TwoSides ||
                        toState == ParsedNavFilterElementType.Logic)
                        return;
                    break;
                case ParsedNavFilterElementType.Group:
                    if (toState == ParsedNavFilterElementType.Logic ||
                        toState == ParsedNavFilterElementType.Empty)
                    {
                        return;
                    }

                    break;
                default:
                    throw new Exception("Error parsing Filterstring: Unknown Operator");
            }

            string message = "Filterstring Syntaxerror: From " + fromState + " to: " + toState;
            throw new Exception(message);
        }

        /// <summary>
        /// A literal gets a LIKE token and wildcard conversion unless it follows a RightSide or
        /// TwoSides token or comes right before a TwoSides token. For example, "A*" gives "f LIKE
        /// ?" with the value "A%", and a plain "10" gives "f LIKE ?" with the value "10".
        /// </summary>
        private static List<ParsedNavFilterElement> insertLikeOperators(List<ParsedNavFilterElement> inputList)
        {
            List<ParsedNavFilterElement> list = new List<ParsedNavFilterElement>();
            for (int i = 0; i < inputList.Count; i++)
            {
                bool flag = false;
                if (i > 0)
                {
                    if (inputList[i - 1].Type == ParsedNavFilterElementType.RightSide)
                    {
                        flag = true;
                    }

                    if (inputList[i - 1].Type == ParsedNavFilterElementType.TwoSides)
                    {
                        flag = true;
                    }
                }

                if (i + 1 < inputList.Count && inputList[i + 1].Type == ParsedNavFilterElementType.TwoSides)
                {
                    flag = true;
                }

                ParsedNavFilterElement parsedNavFilterElement = inputList[i];
                if (parsedNavFilterElement.Type == ParsedNavFilterElementType.Literal && !flag)
                {
                    parsedNavFilterElement.ConvertWildcards = true;
                    list.Add(new ParsedNavFilterElement(ParsedNavFilterElementType.RightSide, "LIKE"));
                }

                list.Add(parsedNavFilterElement);
            }

            return list;
        }

        /// <summary>
        /// Entered with i on the opening quote and returns with i on the closing quote. A doubled
        /// quote inside yields one quote: 'it''s' gives it's. An opening quote as the last
        /// character, or a missing closing quote, throws.
        /// </summary>
        private static StringBuilder computeLiteralEscaping(string filterString, ref int i, ref string curChar)
        {
            if (i + 1 >= filterString.Length)
            {
                throw new Exception("Missing apostrophe");
            }

            StringBuilder stringBuilder = new StringBuilder();
            while (i + 1 < filterString.Length)
            {
                i++;
                curChar = filterString.Substring(i, 1);
                if (curChar == "'")
                {
                    int num = i + 1;
                    if (num >= filterString.Length)
                    {
                        return stringBuilder;
                    }

                    if (filterString.Substring(num, 1) != "'")
                    {
                        return stringBuilder;
                    }
                    
                    stringBuilder.Append("'");
                    i++;
                }
                else
                {
                    stringBuilder.Append(curChar);
                }
            }

            throw new Exception("Missing apostrophe");
        }

        /// <summary>
        /// Resolves each .. by its neighbours. Between two literals it becomes a TwoSides range.
        /// After a literal only, as in "10..", the literal and operator are swapped to give &gt;=
        /// 10. Before a literal only, as in "..20", it becomes &lt;= 20. With no neighbouring
        /// literal it throws, and a neighbouring Group does not count.
        /// </summary>
        private static List<ParsedNavFilterElement> FixAmbiguousOperators(List<ParsedNavFilterElement> parsedElements)
        {
            for (int i = 0; i < parsedElements.Count; i++)
            {
                if (parsedElements[i].Type == ParsedNavFilterElementType.Unparsed)
                {
                    bool flag = i != 0 && parsedElements[i - 1].Type == ParsedNavFilterElementType.Literal;
                    var flag2 = i + 1 < parsedElements.Count && parsedElements[i + 1].Type == ParsedNavFilterElementType.Literal;
                    if (flag && flag2)
                    {
                        parsedElements[i] = new ParsedNavFilterElement(ParsedNavFilterElementType.TwoSides, "..");
                    }
                    else
                    {
                        if (flag)
                        {
                            parsedElements[i] = parsedElements[i - 1];
                            parsedElements[i - 1] =
                                new ParsedNavFilterElement(ParsedNavFilterElementType.RightSide, ">=");
                        }
                        else
                        {
                            if (flag2)
                            {
                                parsedElements[i] =
                                    new ParsedNavFilterElement(ParsedNavFilterElementType.RightSide, "<=");
                            }
                            else
                            {
                                throw new Exception("The Operator '..' needs an Expression");
                            }
                        }
                    }
                }
            }

            return parsedElements;
        }
    }
}
