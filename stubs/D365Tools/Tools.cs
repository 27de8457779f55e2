// Stand-in for Visual Studio with the Dynamics 365 development tools (Microsoft.Dynamics.Framework.Tools.*):
// not the real thing, only what D365O.Addin.Base calls, and a Visual Studio that answers EnvDTE.DTE.
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Dynamics.AX.Metadata.Core.MetaModel;
using Microsoft.Dynamics.AX.Metadata.MetaModel;
using Microsoft.Dynamics.AX.Metadata.Service;
using Microsoft.Dynamics.Framework.Tools.ProjectSystem;

namespace Microsoft.Dynamics.Framework.Tools.MetaModel.Core
{
    public static class CoreUtility
    {
        public static IServiceProvider ServiceProvider { get; set; }
    }

    public class DesignMetaModelService
    {
        public static DesignMetaModelService Instance { get; } = new DesignMetaModelService();

        public IMetaModelService CurrentMetaModelService { get; set; } = new MetaModelStore();

        public AxClass GetClass(string _name)
        {
            return CurrentMetaModelService.GetClass(_name);
        }
    }

    /// <summary>Visual Studio with one open project: answers EnvDTE.DTE, whose ActiveSolutionProjects holds that project.</summary>
    public class VisualStudio : IServiceProvider
    {
        private readonly EnvDTE.DTE dte;

        public VisualStudio(VSProjectNode _project)
        {
            dte = DispatchProxy.Create<EnvDTE.DTE, DteProxy>();
            ((DteProxy)(object)dte).project = new OAVSProject(_project);
        }

        /// <summary>
        /// Every service other than EnvDTE.DTE gives null here, while Visual Studio itself offers
        /// many services.
        /// </summary>
        public object GetService(Type _serviceType)
        {
            return _serviceType == typeof(EnvDTE.DTE) ? dte : null;
        }
    }

    public class DteProxy : DispatchProxy
    {
        internal OAVSProject project;

        /// <summary>
        /// Only ActiveSolutionProjects is answered, as an array holding the one project; any other
        /// DTE member throws here, unlike the real DTE, which answers them all.
        /// </summary>
        protected override object Invoke(MethodInfo _targetMethod, object[] _args)
        {
            if (_targetMethod.Name == "get_ActiveSolutionProjects")
                return new object[] { project };
            throw new NotSupportedException("The stand-in Visual Studio has no " + _targetMethod.Name + ".");
        }
    }
}

namespace Microsoft.Dynamics.Framework.Tools.ProjectSystem
{
    public class VSProjectNode
    {
        private readonly ModelInfo modelInfo;

        public List<MetadataReference> Elements { get; } = new List<MetadataReference>();

        public VSProjectNode(ModelInfo _modelInfo)
        {
            modelInfo = _modelInfo;
        }

        public ModelInfo GetProjectsModelInfo(bool _refresh)
        {
            return modelInfo;
        }

        public void AddModelElementsToProject(List<MetadataReference> _references)
        {
            Elements.AddRange(_references);
        }
    }

    public class OAVSProject
    {
        public object Object { get; }

        public OAVSProject(VSProjectNode _project)
        {
            Object = _project;
        }
    }
}

namespace Microsoft.Dynamics.Framework.Tools.Labels
{
    public class VSApplicationContext
    {
        public VSApplicationContext(IServiceProvider _serviceProvider)
        {
        }
    }

    public class LabelControllerFactory
    {
        public LabelEditorController GetOrCreateLabelController(AxLabelFile _labelFile, VSApplicationContext _context)
        {
            return new LabelEditorController(_labelFile);
        }
    }

    /// <summary>Edits one label file: inserts wait in the controller until Save writes them to the file.</summary>
    public class LabelEditorController
    {
        private readonly AxLabelFile labelFile;
        private readonly Dictionary<string, string[]> inserted = new Dictionary<string, string[]>();

        public LabelEditorController(AxLabelFile _labelFile)
        {
            labelFile = _labelFile;
        }

        public bool Exists(string _labelId)
        {
            return labelFile.Labels.ContainsKey(_labelId) || inserted.ContainsKey(_labelId);
        }

        public void Insert(string _labelId, string _text, string _description)
        {
            inserted.Add(_labelId, new[] { _text, _description });
        }

        public void Save()
        {
            foreach (KeyValuePair<string, string[]> label in inserted)
            {
                labelFile.Labels[label.Key] = label.Value[0];
                labelFile.Descriptions[label.Key] = label.Value[1];
            }
            inserted.Clear();
        }
    }
}

namespace Microsoft.Dynamics.Framework.Tools.Extensibility
{
    public abstract class DesignerMenuBase
    {
    }

    public abstract class MainMenuBase
    {
    }
}
