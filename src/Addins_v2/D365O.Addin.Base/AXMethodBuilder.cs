/*
 * Generates X++ method source text and wraps it in AxMethod metadata objects. AXmethodparms is a
 * read-only record of one parameter's type, name, default and doc comment, and AXMethodBuilder
 * combines such parameters with a return type, attributes and body lines. build concatenates a
 * doc-comment header from CommentsTemplation, the attribute lines, the signature and an
 * auto-indented body, and stores the text in source. GetAxMethod and the static CreateParmMethod
 * helper both go through build.
 */
using System.Collections.Generic;
using Microsoft.Dynamics.AX.Metadata.MetaModel;
using System.Linq;
using System;

namespace D365O.Addin.Base
{
    /// <summary>
    /// The constructors are the only place the fields are set. DefaultValue stays null unless the
    /// four-argument constructor is used, and in that case build writes no default.
    /// </summary>
    public class AXmethodparms
    {
        private string defaultValue;
        private string dataType = string.Empty;
        private string parmName = string.Empty;
        private string comments = string.Empty;

        public AXmethodparms(string _dataType, string _parmName)
        {
            dataType = _dataType;
            parmName = _parmName;
        }

        public AXmethodparms(string _dataType, string _parmName, string _defaultValue, string _comments)
        {
            dataType = _dataType;
            parmName = _parmName;
            comments = _comments;
            defaultValue = _defaultValue;
        }
        public AXmethodparms(string _dataType, string _parmName,  string _comments)
        {
            dataType = _dataType;
            parmName = _parmName;
            comments = _comments;
        }

        public string DataType
        {
            get { return dataType; }
        }

        public string ParmName
        {
            get { return parmName; }
        }

        public string Comments
        {
            get { return comments; }
        }

        public string DefaultValue
        {
            get { return defaultValue; }
        }

    }

    public class AXMethodBuilder
    {
        public string source { get; private set; }
        public string methodname { get; set; }
        public List<AXmethodparms> parameters { private get; set; }
        public string returnType { get; set; }

        public List<string> body { private get; set; }
        public List<string> attributes { private get; set; }
        public bool isStatic { get; set; } = false;
        public string accessLevel { get; set; } = "public";
        public string comments { get; set; } = string.Empty;
        public string retComments { get; set; } = string.Empty;

        public AXMethodBuilder(string _methodName)
        {
            this.methodname = _methodName;
        }
        public AXMethodBuilder(string _methodName, List<string> _body)
        {
            methodname = _methodName;
            body = _body;
        }

        public AXMethodBuilder(string _methodName, List<string> _body, List<AXmethodparms> _parameters)
        {
            methodname = _methodName;
            body = _body;
            parameters = _parameters;
        }

        public AXMethodBuilder(string _methodName, List<string> _body, string _returnType)
        {
            methodname = _methodName;
            body = _body;
            returnType = _returnType;
        }

        public AXMethodBuilder(string _methodName, List<string> _body, List<AXmethodparms> _parameters, string _returnType)
        {
            methodname = _methodName;
            body = _body;
            parameters = _parameters;
            returnType = _returnType;
        }

        public string build()
        {
            int indent = 0;
            // The returns tag is emitted only when returnType is non-empty, which matches the void
            // fallback used in the signature below.
            source = CommentsTemplation(parameters, comments,!string.IsNullOrEmpty( returnType),retComments,true);

            if (attributes != null)
            {
                // All attributes share one bracket pair, with one attribute per line. For A and B
                // the output is "[A," then "B]", and a single attribute gives "[A]".
                int i = 1;
                foreach (string attribute in attributes)
                {
                    source += D365OAddinBase.Indented;
                    if (i == 1)
                        source += @"[";
                    source += attribute;
                    if (i == attributes.Count)
                        source += @"]";
                    else
                        source += @",";

                    i++;

                    source += "\n";
                }
            }

            source += D365OAddinBase.Indented;

            source += accessLevel;
            source += " ";

            if (isStatic)
                source += "static ";

            source += string.IsNullOrEmpty(returnType) ? "void" : returnType;

            source +=" " ;
            source += methodname;

            source += "(";
            if (parameters != null)
            {
                bool first = true;
                foreach (AXmethodparms param in parameters)
                {
                    if (!first)
                        source += ", ";

                    source += param.DataType;
                    source += " _";
                    // Every parameter name gets an underscore prefix, so ParmName "item" appears
                    // as "_item". CommentsTemplation uses the same prefix in its param tags.
                    source += param.ParmName;

                    if (!string.IsNullOrEmpty(param.DefaultValue))
                    {
                        source += " = " + param.DefaultValue;
                    }

                    first = false;
                }
            }
            source += ")\n";
            source += D365OAddinBase.MethodStart;

            // Body lines start two indent levels deep. A line starting with "}" drops one level
            // before it is written, and a line starting with "{" adds one level after it is
            // written. So "if (x)", "{", "y;", "}" are indented at levels 2, 2, 3 and 2. Brace
            // lines must begin with the brace itself for this to take effect.
            indent = 2;
            if (body != null)
            {
                foreach (string line in body)
                {
                    if (line.StartsWith("}"))
                    {
                        indent--;
                    }

                    for (int i = 0; i < indent; i++)
                    {
                        source += D365OAddinBase.Indented;
                    }
                    source += line;
                    source += "\n";

                    if (line.StartsWith("{"))
                    {
                        indent++;
                    }
                }
            }
            source += D365OAddinBase.MethodEnd;

            return source;
        }

        /// <summary>
        /// Runs build on every call, so the returned Source reflects the builder's properties at
        /// that moment. Name comes from methodname.
        /// </summary>
        public AxMethod GetAxMethod()
        {
            AxMethod axMethod = new AxMethod()
            {
                Name = methodname,
            };

            axMethod.Source = build();
            return axMethod;
        }

        /// <summary>
        /// Produces the XML doc header. _isMethod adds one indent level for methods inside a class,
        /// while false leaves the lines flush left. The summary is always written, even when
        /// _comments is empty; only the returns tag depends on _hasReturn.
        /// </summary>
        public static string CommentsTemplation(List<AXmethodparms> _parms = null, string _comments = "", bool _hasReturn = false, string _retComments = "", bool _isMethod = true)
        {
            string _source;
            string _indent = _isMethod ? D365OAddinBase.Indented : String.Empty;

            _source = _indent + @"/// <summary>" + "\n";
            _source += _indent + @"/// " + _comments + "\n";
            _source += _indent + @"/// </summary>" + "\n";

            if (_parms != null)
            {
                foreach (AXmethodparms param in _parms)
                {
                    _source += _indent + @"/// <param name = ""_" + param.ParmName + @""">" + param.Comments + "</param>" + "\n";
                }
            }

            if (_hasReturn)
            {
                _source += _indent + @"/// <returns>" + _retComments + "</returns>" + "\n";
            }

            return _source;
        }

        /// <summary>
        /// Builds the usual X++ accessor. The parameter defaults to the member variable itself, so
        /// a call without an argument assigns the variable to itself and returns it, while a call
        /// with a value sets it and returns it. For method name parmQty, type Qty and variable qty,
        /// the signature reads "public Qty parmQty(Qty _qty = qty)".
        /// </summary>
        public static string CreateParmMethod(string _methodName, string _dataType, string _varName, string _dataMember = "")
        {
            List<string> _body = new List<string>();
            _body.Add(_varName + @" = _" + _varName + ";");
            _body.Add(@"return " + _varName + ";");

            List<AXmethodparms> _parms = new List<AXmethodparms>();
            _parms.Add(new AXmethodparms(_dataType, _varName, _varName, "The value to set."));

            List<string> _atr = new List<string>();

            // An empty _dataMember gives a plain DataMember attribute. Otherwise the attribute
            // carries an explicit name, for example DataMember('Quantity').
            if (String.IsNullOrEmpty(_dataMember))
            {
                _atr.Add(@"DataMember");
            }
            else
            {
                _atr.Add(@"DataMember('" + _dataMember + @"')");
            }

            // A null method name becomes an empty string, so build never receives null.
            AXMethodBuilder m_build = new AXMethodBuilder(_methodName ?? "", _body, _parms, _dataType);
            m_build.attributes = _atr;
            m_build.comments = " Gets or Sets the <c>" + _varName + "</c> parameter.";
            m_build.retComments = "The value of the <c>" + _varName + "</c> parameter.";
            return m_build.build();
        }
    }
}
