/*
 * Builds an AxClass metadata object from a name, optional attributes, modifiers, member variables
 * and method builders. build assembles the Declaration text by string concatenation: attributes,
 * then access and modifier keywords, the class name, and a braced block of member variables sorted
 * by data type. Methods come from each AXMethodBuilder's GetAxMethod, so their source is generated
 * only when build runs.
 */
using System;
using System.Collections.Generic;
using Microsoft.Dynamics.AX.Metadata.MetaModel;

namespace D365O.Addin.Base
{
    public class AXClassBuilder
    {
        string name { get; set; }
        public List<string> attributes { private get; set; }
          
        List<AXClassVarDeclaration> varDeclaration { get; set; }
        public bool isFinal { private get; set; }
        public bool isExtension { private get; set; }
        public List<AXMethodBuilder> Methods { private get; set; }
        public bool isInterface { private get; set; }

        public AXClassBuilder(string _name)
        {
            name = _name;          
        }

        
        public AXClassBuilder(string _name, List<AXClassVarDeclaration> _varDeclaration )
        {
            name = _name;
            varDeclaration = _varDeclaration;            
        }


        public AxClass build()
        {
            // With isExtension set, a name such as CustTable becomes CustTable_Extension, and the
            // declaration below writes that suffixed name.
            AxClass aXClass = new AxClass()
            {
                Name = isExtension ? name + "_Extension" : name,
            };

            if (attributes != null)
            {
                foreach (string attribute in attributes)
                {                    
                    // Brackets are added only where missing, so both "Foo" and "[Foo]" end up as
                    // "[Foo]"; each attribute gets its own bracket pair.
                    if (!attribute.StartsWith("["))
                        aXClass.Declaration += "[";
                    aXClass.Declaration += attribute;
                    if (!attribute.EndsWith("]"))
                        aXClass.Declaration += "]";
                }
            }
            aXClass.Declaration += "public ";
            
            if (isFinal)
                aXClass.Declaration +="final ";

            if (isInterface)
                aXClass.Declaration += "interface ";
            else
                aXClass.Declaration += "class ";
            
            aXClass.Declaration += aXClass.Name;
                       
            aXClass.Declaration += "\r\n";
            aXClass.Declaration += "{";

            if (varDeclaration != null)
            {
                // Sort uses CompareTo, which orders by DataType only, and it reorders the list
                // passed to the constructor in place.
                varDeclaration.Sort();
                foreach (AXClassVarDeclaration varDecl in varDeclaration)
                {
                    aXClass.Declaration += D365OAddinBase.Indented;
                    aXClass.Declaration += varDecl.DataType;
                    aXClass.Declaration += " ";
                    aXClass.Declaration += varDecl.VarName;
                    // A null or empty default gives a bare declaration such as "int counter;"
                    // instead of "int counter = 0;".
                    if (!string.IsNullOrEmpty(varDecl.VarDefaultValue))
                        aXClass.Declaration += " = " + varDecl.VarDefaultValue;
                    aXClass.Declaration += ";";
                    aXClass.Declaration += "\r\n";
                }
            }

            aXClass.Declaration += "}";

            if (Methods != null)
            {
                foreach (AXMethodBuilder _meth in Methods)
                {
                    aXClass.AddMethod(_meth.GetAxMethod());
                }
            }

            return aXClass;
        }
        
    }

    /// <summary>
    /// Holds one member variable for a class declaration. Instances compare by a culture-sensitive
    /// string comparison of DataType alone, so sorting groups variables of the same type together.
    /// </summary>
    public class AXClassVarDeclaration : IComparable<AXClassVarDeclaration>
    {
        public string DataType;
        public string VarName;
        public string VarDefaultValue;
        
        public AXClassVarDeclaration(string _dataType, string _varName)
        {
            DataType = _dataType;
            VarName = _varName;
        }

        public AXClassVarDeclaration(string _dataType, string _varName, string _varDefaultValue)
        {
            DataType = _dataType;
            VarName = _varName;
            VarDefaultValue = _varDefaultValue;
        }

        public int CompareTo(AXClassVarDeclaration other)
        {
            return this.DataType.CompareTo(other.DataType);
        }
    }
}
