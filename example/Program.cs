// Example: an add-in of D365O.Addin.Base at work in the stand-in host (stubs/D365Tools), not in Visual Studio.
using System;
using System.Collections.Generic;
using System.Linq;
using D365O.Addin.Base;
using Microsoft.Dynamics.AX.Metadata.Core.MetaModel;
using Microsoft.Dynamics.AX.Metadata.MetaModel;
using Microsoft.Dynamics.AX.Metadata.Service;
using Microsoft.Dynamics.Framework.Tools.MetaModel.Core;
using Microsoft.Dynamics.Framework.Tools.ProjectSystem;

namespace D365O.Addin.Example
{
    /// <summary>Creates a data contract class with one parm method per field, its maintain privilege and its label.</summary>
    public class ContractAddin : MainMenuAddinBase
    {
        /// <summary>
        /// Each field is given as type:name, so "str:vin" adds the member variable str vin and a
        /// parm method parmVin that sets and returns it. The final DataContract class is then
        /// created in the model with these methods, or, if it already exists, given only the ones
        /// it lacks. A maintain privilege for a display menu item of the same name follows, and the
        /// label reference is returned.
        /// </summary>
        public string createContract(string _className, IEnumerable<string> _fields)
        {
            List<AXClassVarDeclaration> varDeclarations = new List<AXClassVarDeclaration>();
            List<AxMethod> methods = new List<AxMethod>();

            foreach (string field in _fields)
            {
                // A field without a colon has no second part and throws IndexOutOfRangeException;
                // anything after a second colon is ignored.
                string[] typeAndName = field.Split(':');
                string methodName = "parm" + D365OAddinBase.firstCharUp(typeAndName[1]);

                varDeclarations.Add(new AXClassVarDeclaration(typeAndName[0], typeAndName[1]));
                methods.Add(new AxMethod()
                {
                    Name = methodName,
                    Source = AXMethodBuilder.CreateParmMethod(methodName, typeAndName[0], typeAndName[1]),
                });
            }

            AXClassBuilder classBuilder = new AXClassBuilder(_className, varDeclarations);
            classBuilder.attributes = new List<string> { "DataContract" };
            classBuilder.isFinal = true;
            // Only the built class's name and declaration are used below; the parm methods go to
            // findOrCreateClass separately.
            AxClass axClass = classBuilder.build();

            D365OAddinBase.findOrCreateClass(axClass.Name, axClass.Declaration, methods);
            D365OAddinBase.AddPrivilegeMaintain(_className, EntryPointType.MenuItemDisplay);

            // The label id is the class name, so FltVehicleContract returns
            // @Example:FltVehicleContract, with FltVehicleContract contract in English and
            // FltVehicleContract Vertrag in German.
            return D365OAddinBase.createLabel("Example", _className, _className + " contract", "de", _className + " Vertrag");
        }
    }

    public static class Program
    {
        public static int Main(string[] _args)
        {
            if (_args.Length == 0)
            {
                Console.WriteLine("Usage: dotnet run --project example -- <ClassName> [<type>:<name> ...]");
                Console.WriteLine("   eg: dotnet run --project example -- FltVehicleContract str:vin int:seats");
                return 1;
            }

            // Visual Studio's part, played by the stand-in: a project on a model, and two label files.
            MetaModelStore store = new MetaModelStore();
            // Label files are looked up as <label file id>_<language>, so these two names match
            // the Example id and the de language that createLabel is given.
            foreach (string labelFile in new[] { "Example_en-US", "Example_de" })
            {
                store.LabelFiles.Add(labelFile, new AxLabelFile() { Name = labelFile });
            }
            DesignMetaModelService.Instance.CurrentMetaModelService = store;
            VSProjectNode project = new VSProjectNode(new ModelInfo());
            // The store, project and service provider must be in place before the add-in is
            // created, since its add-in base connects to them when it is constructed.
            CoreUtility.ServiceProvider = new VisualStudio(project);

            string label = new ContractAddin().createContract(_args[0], _args.Skip(1));

            AxClass axClass = store.GetClass(_args[0]);
            Console.WriteLine(axClass.Declaration);
            foreach (AxMethod method in axClass.Methods)
            {
                Console.WriteLine();
                Console.WriteLine(method.Source);
            }

            Console.WriteLine();
            Console.WriteLine("Project elements:");
            foreach (MetadataReference reference in project.Elements)
            {
                Console.WriteLine("    " + reference.Type.Name + " " + reference.Name);
            }
            Console.WriteLine("Label: " + label);

            return 0;
        }
    }
}
