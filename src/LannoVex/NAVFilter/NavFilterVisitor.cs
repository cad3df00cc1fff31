/*
 * Holds the token type used by the parser and the visitor that turns those tokens into output.
 * ParsedNavFilterElement stores one token and dispatches it to the matching visitor callback.
 * NavFilterVisitor defines the callbacks and handles groups by parsing them again with the same
 * visitor. SqlLiteNavFilterVisitor appends SQL text with ? markers to one builder and collects
 * literal values in a list, in the same order as the markers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LannoVex.Helper;
using LannoVex.THC;
using MoonSharp.Interpreter;

namespace LannoVex.NAVFilter
{
    class ParsedNavFilterElement
    {
        /// <summary>
        /// Append adds to this builder, which is how the parser grows an unquoted literal character
        /// by character.
        /// </summary>
        private readonly StringBuilder _contentStringBuilder;

        public ParsedNavFilterElementType Type { get; set; }

        public bool Expandable { get; private set; }

        public bool ConvertWildcards { get; set; }

        /// <summary>
        /// For an unquoted literal, one trailing space is removed, so "a |" yields "a". When
        /// ConvertWildcards is set by insertLikeOperators, * becomes % and ? becomes _, so "A*B?"
        /// reads "A%B_". This applies to quoted literals as well.
        /// </summary>
        public string Content
        {
            get
            {
                string text = _contentStringBuilder.ToString();
                if (Expandable && text.Substring(text.Length - 1, 1) == " ")
                {
                    text = text.Remove(text.Length - 1, 1);
                }

                if (!ConvertWildcards)
                {
                    return text;
                }

                return text.Replace("*", "%").Replace("?", "_");
            }
        }

        public ParsedNavFilterElement(ParsedNavFilterElementType type, StringBuilder contentStringBuilder,
            bool expandable)
        {
            Type = type;
            _contentStringBuilder = contentStringBuilder;
            Expandable = expandable;
            ConvertWildcards = false;
        }

        public ParsedNavFilterElement(ParsedNavFilterElementType type, StringBuilder contentStringBuilder)
            : this(type, contentStringBuilder, false)
        {
        }

        public ParsedNavFilterElement(ParsedNavFilterElementType type, string content, bool expandable)
            : this(type, new StringBuilder(content), expandable)
        {
        }

        public ParsedNavFilterElement(ParsedNavFilterElementType type, string content)
            : this(type, content, false)
        {
        }

        public void Append(string content)
        {
            _contentStringBuilder.Append(content);
        }

        public override string ToString()
        {
            return Content;
        }

        /// <summary>
        /// Empty and Unparsed tokens have no callback and throw.
        /// </summary>
        internal void Visit(NavFilterVisitor visitor)
        {
            switch (Type)
            {
                case ParsedNavFilterElementType.Group:
                    visitor.AddFieldGroup(Content);
                    return;
                case ParsedNavFilterElementType.Literal:
                    visitor.Literal(Content);
                    return;
                case ParsedNavFilterElementType.RightSide:
                    visitor.RightSide(Content);
                    return;
                case ParsedNavFilterElementType.TwoSides:
                    visitor.TwoSides(Content);
                    return;
                case ParsedNavFilterElementType.Logic:
                    visitor.Logic(Content);
                    return;
                default:
                    throw new Exception("Error parsing Filterstring: Unknown Operator");
            }
        }

        private enum TypeEnum
        {
            Literal,
            Group,
            RightSide,
            TwoSides,
            Logic,
            ParseAgain
        }
    }

    abstract class NavFilterVisitor
    {
        public abstract void BeginGroup();

        public abstract void EndGroup();

        public abstract void Literal(string content);

        public abstract void RightSide(string content);

        public abstract void TwoSides(string content);

        public abstract void Logic(string content);

        /// <summary>
        /// The group text is parsed again into this same visitor between BeginGroup and EndGroup.
        /// Its values therefore join the same list in order, and its tokens get their own syntax
        /// check.
        /// </summary>
        public virtual void AddFieldGroup(string content)
        {
            BeginGroup();
            FilterParser.Parse(content, this);
            EndGroup();
        }
    }

    /// <summary>
    /// The field name is concatenated into the SQL text as given, while every literal is passed as
    /// a parameter value.
    /// </summary>
    class SqlLiteNavFilterVisitor : NavFilterVisitor
    {
        private readonly string _fieldName;
        private readonly List<object> _values = new List<object>();
        private readonly StringBuilder _sb = new StringBuilder();

        public SqlLiteNavFilterVisitor(string fieldName)
        {
            _fieldName = fieldName;
        }

        public string GetSqlStatement()
        {
            return _sb.ToString();
        }

        /// <summary>
        /// Returns the internal list itself rather than a copy.
        /// </summary>
        public List<object> GetSqlValues()
        {
            return _values;
        }

        public override void BeginGroup()
        {
            _sb.Append("(");
        }

        public override void EndGroup()
        {
            _sb.Append(")");
        }

        public override void Literal(string content)
        {
            _values.Add(content);
        }

        public override void RightSide(string content)
        {
            // Produces text such as "Code LIKE ?" with no surrounding spaces. The spacing between
            // conditions comes from Logic and TwoSides.
            _sb.Append(_fieldName + " " + content + " ?");
        }

        public override void TwoSides(string content)
        {
            // content is ignored. The literals visited just before and just after this token
            // supply the two markers' values, in that order.
            _sb.Append(" ( " + _fieldName + " >= ? AND " + _fieldName + " <= ? ) ");
        }

        public override void Logic(string content)
        {
            // Anything other than & is emitted as OR. The parser only creates Logic tokens for |
            // and &.
            if (content == "&")
            {
                _sb.Append(" AND ");
                return;
            }

            _sb.Append(" OR ");
        }

        public override string ToString()
        {
            return _sb.ToString();
        }
    }
}
