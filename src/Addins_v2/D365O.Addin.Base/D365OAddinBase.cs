/*
 * Shared context for the add-ins. Construction reads user parameters from an XML file and binds to
 * the active Visual Studio project, its model and the metadata service. Later calls depend on that
 * state: findOrCreateClass and AddPrivilegeMaintain save into modelInfo and add their result to
 * activeProjectNode through appendToProject. createLabel writes label text into an en-US file and
 * a secondary-language file. The static string fields hold the indentation used by the class and
 * method builders.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Dynamics.AX.Metadata.MetaModel;
using Microsoft.Dynamics.AX.Metadata.Service;
using Microsoft.Dynamics.Framework.Tools.MetaModel.Core;
using Microsoft.Dynamics.Framework.Tools.ProjectSystem;
using Microsoft.Dynamics.AX.Metadata.Core.MetaModel;
using Microsoft.Dynamics.Framework.Tools.Labels;

namespace D365O.Addin.Base
{
    public class D365OAddinBase
    {
        #region Variables 

        /// <summary>
        /// Appended to the user's Documents folder path, so the file is looked for under that
        /// folder.
        /// </summary>
        private const string AddinParametersPath = @"\Visual Studio Dynamics 365\AddinParameters.xml";

        public ModelInfo modelInfo;
        public VSProjectNode activeProjectNode;
        public IMetaModelService metaModelService;

        public string[] oldPrefix { get; set; }

        #endregion

        #region Helper

        public void initAddinParameters()
        {
            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + AddinParametersPath;
            // Without the file, the property defaults stay in place: an empty prefix, replace set
            // to false, an empty label file, and oldPrefix null.
            if (File.Exists(filePath))
            {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.Load(filePath);

                // All four nodes must be present, because InnerText is read directly from the
                // result of SelectSingleNode. OldPrefix is a semicolon-separated list, so "AB;CD"
                // gives two prefixes. Replace is true only for the exact lowercase text "true".
                newPrefix = xmlDocument.SelectSingleNode("/Parameters/Global/Prefix").InnerText;
                oldPrefix = xmlDocument.SelectSingleNode("/Parameters/XPOConvert/OldPrefix").InnerText?.Split(';');
                replace = xmlDocument.SelectSingleNode("/Parameters/XPOConvert/Replace").InnerText.Equals("true");
                defaultLabelFile = xmlDocument.SelectSingleNode("/Parameters/Global/DefaultLabelId").InnerText;
            }
        }

        public void init()
        {
            initAddinParameters();

            // If no DTE service is registered, construction stops here with NotSupportedException.
            EnvDTE.DTE dte = CoreUtility.ServiceProvider.GetService(typeof(EnvDTE.DTE)) as EnvDTE.DTE;
               
            if (dte == null)
                throw new NotSupportedException(
                    string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        "No service for DTE found. The DTE must be registered as a service for using this API."));

            activeProjectNode = GetActiveProjectNode(dte);

            // GetActiveProjectNode returns null when no project is selected or the first one is
            // not an OAVSProject. Its result is used directly here, so constructing this class
            // requires an active project of that kind.
            modelInfo = activeProjectNode.GetProjectsModelInfo(true);

            metaModelService = DesignMetaModelService.Instance.CurrentMetaModelService;
        }

        #endregion

        #region Props

        /// <summary>
        /// Property initializers run before the constructor body, so the values read in init
        /// replace these defaults rather than being overwritten by them.
        /// </summary>
        public string newPrefix { get; set; } = string.Empty;

        public bool replace { get; set; } = false;

        public string defaultLabelFile { get; set; } = string.Empty;

        #endregion

        #region Constructor
        public D365OAddinBase()
        {
            init();
        }

        #endregion

        #region Classes 

        /// <summary>
        /// Looks up the class by name and creates it only when it is absent; for an existing class,
        /// _declaration is ignored. Methods whose names already exist are skipped rather than
        /// replaced, so rerunning with the same list adds nothing. The class is then updated or
        /// created in the active model and added to the project.
        /// </summary>
        public void findOrCreateClass(string _className, string _declaration, List<AxMethod> _method = null)
        {
            AxClass axClass = DesignMetaModelService.Instance.GetClass(_className);
            IMetaModelService metaModelService = DesignMetaModelService.Instance.CurrentMetaModelService;
            bool boCreateNew = false;

            if (axClass == null)
            {
                axClass = new AxClass();
                axClass.Name = _className;
                axClass.Declaration = _declaration;

                boCreateNew = true;
            }

            if (_method != null)
            {
                foreach (var meth in _method)
                {
                    if (!axClass.Methods.Contains(meth.Name))
                    {
                        axClass.AddMethod(meth);
                    }

                }
            }

            if (!boCreateNew)
            {
                metaModelService.UpdateClass(axClass, new ModelSaveInfo(modelInfo));
            }
            else
            {
                metaModelService.CreateClass(axClass, new ModelSaveInfo(modelInfo));

            }

            appendToProject(axClass.Name, axClass.GetType());
        }

        #endregion

        #region Project

        public static VSProjectNode GetActiveProjectNode(EnvDTE.DTE dte)
        {
            Array projects = dte.ActiveSolutionProjects as Array;

            if (projects != null && projects.Length > 0)
            {
                // When several projects are selected in Solution Explorer, only the first one is
                // used.
                Microsoft.Dynamics.Framework.Tools.ProjectSystem.OAVSProject projectReference = projects.GetValue(0) as Microsoft.Dynamics.Framework.Tools.ProjectSystem.OAVSProject;

                if (projectReference != null)
                {
                    return projectReference.Object as VSProjectNode;
                }
            }

            return null;
        }

        public void appendToProject(string _name, Type _type)
        {
            activeProjectNode.AddModelElementsToProject(new List<MetadataReference>
            {
                new MetadataReference(_name, _type)
            });
        }

        #endregion

        #region "AOT Elements"

        /// <summary>
        /// Creates a privilege named after the entry point plus "Maintain", so CustTable gives
        /// CustTableMaintain. It grants Read, Update, Create, Delete and Correct, and holds one
        /// form reference with the same name.
        /// </summary>
        public void AddPrivilegeMaintain(string _name, EntryPointType entryPointType)
        {
            AxSecurityPrivilege axSecurity = new AxSecurityPrivilege();
            axSecurity.Name = _name + "Maintain";
            axSecurity.EntryPoints.Add(
                new AxSecurityEntryPointReference()
                {
                    ObjectType = entryPointType,
                    ObjectName = _name,
                    Name = _name,
                    Grant = new AccessGrant()
                    {
                        Correct = AccessGrantPermission.Allow,
                        Create = AccessGrantPermission.Allow,
                        Delete = AccessGrantPermission.Allow,
                        Read = AccessGrantPermission.Allow,
                        Update = AccessGrantPermission.Allow
                    },
                    Forms = new Microsoft.Dynamics.AX.Metadata.Core.Collections.KeyedObjectCollection<AxSecurityEntryPointReferenceForm>()
                    {
                        new AxSecurityEntryPointReferenceForm()
                        {
                            Name = _name,
                        },
                    },
                }
                );

            metaModelService.CreateSecurityPrivilege(axSecurity, new ModelSaveInfo(modelInfo));

            appendToProject(axSecurity.Name, axSecurity.GetType());
        }

        #endregion

        #region Helper

        /// <summary>
        /// Requires a non-empty string, because value[0] is read. "custTable" becomes "CustTable",
        /// and firstCharLow reverses that.
        /// </summary>
        public static string firstCharUp(string value)
        {
            return char.ToUpper(value[0]) + value.Substring(1);
        }
        public static string firstCharLow(string value)
        {
            return char.ToLower(value[0]) + value.Substring(1);
        }

        public string createLabel(string _labelFileId, string _labelId, string _enusText, string _secLanguage, string _secText, string _description = "")
        {
            // An id that already starts with "@" is treated as a finished label reference and
            // returned unchanged, and nothing is written.
            if (_labelId.StartsWith("@"))
            {
                return _labelId;
            }

            // Labels
            Microsoft.Dynamics.Framework.Tools.Labels.VSApplicationContext context = new Microsoft.Dynamics.Framework.Tools.Labels.VSApplicationContext(CoreUtility.ServiceProvider);
            // The primary file is looked up under the id plus "_en-US". The secondary file is the
            // same id plus "_" and _secLanguage, for example "_de".
            AxLabelFile axLabelFile = DesignMetaModelService.Instance.CurrentMetaModelService.GetLabelFile(_labelFileId + "_en-US");

            LabelControllerFactory factory = new LabelControllerFactory();

            LabelEditorController editorController = factory.GetOrCreateLabelController(axLabelFile, context);
            // An existing label id is left unchanged, so new text for it is not written. Save runs
            // only after an insert.
            if (!editorController.Exists(_labelId))
            {
                editorController.Insert(_labelId, _enusText, _description);
                editorController.Save();
            }

            //secondary language
            axLabelFile = DesignMetaModelService.Instance.CurrentMetaModelService.GetLabelFile(_labelFileId + "_" + _secLanguage);

            factory = new LabelControllerFactory();

            editorController = factory.GetOrCreateLabelController(axLabelFile, context);
            if (!editorController.Exists(_labelId))
            {
                editorController.Insert(_labelId, _secText, _description);
                editorController.Save();
            }

            // The returned reference combines the file id and the label id, so file "ABC" and id
            // "MyLabel" give "@ABC:MyLabel".
            return "@" + _labelFileId + ":" + _labelId;
        }

        #endregion

        /// <summary>
        /// Four spaces per indent level. MethodStart and MethodEnd place method braces at one
        /// level, and MethodEnd has no trailing newline.
        /// </summary>
        public static string Indented = "    ";
        public static string MethodStart = "    {\n";
        public static string MethodEnd = "    }";
    }
}
