// Stand-in for Visual Studio with the Dynamics 365 development tools (Microsoft.Dynamics.AX.Metadata.*):
// not the real thing, only what D365O.Addin.Base calls, kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Dynamics.AX.Metadata.Core.Collections;
using Microsoft.Dynamics.AX.Metadata.Core.MetaModel;
using Microsoft.Dynamics.AX.Metadata.MetaModel;

namespace Microsoft.Dynamics.AX.Metadata.Core.Collections
{
    public interface INamedObject
    {
        string Name { get; }
    }

    public class KeyedObjectCollection<T> : KeyedCollection<string, T> where T : INamedObject
    {
        protected override string GetKeyForItem(T item)
        {
            return item.Name;
        }
    }
}

namespace Microsoft.Dynamics.AX.Metadata.Core.MetaModel
{
    public enum EntryPointType
    {
        MenuItemDisplay,
        MenuItemAction
    }

    public enum AccessGrantPermission
    {
        NotSet,
        Allow
    }

    public class MetadataReference
    {
        public string Name { get; }
        public Type Type { get; }

        public MetadataReference(string _name, Type _type)
        {
            Name = _name;
            Type = _type;
        }
    }
}

namespace Microsoft.Dynamics.AX.Metadata.MetaModel
{
    /// <summary>The project's model; the in-memory store holds one model, so it carries nothing.</summary>
    public class ModelInfo
    {
    }

    public class ModelSaveInfo
    {
        /// <summary>
        /// The model is dropped here, unlike the real ModelSaveInfo, which takes its id and layer
        /// from it.
        /// </summary>
        public ModelSaveInfo(ModelInfo _model)
        {
        }
    }

    public class AxMethod : INamedObject
    {
        public string Name { get; set; }
        public string Source { get; set; }
    }

    public class AxClass : INamedObject
    {
        public string Name { get; set; }
        public string Declaration { get; set; }
        public KeyedObjectCollection<AxMethod> Methods { get; } = new KeyedObjectCollection<AxMethod>();

        public void AddMethod(AxMethod _method)
        {
            Methods.Add(_method);
        }
    }

    public class AccessGrant
    {
        public AccessGrantPermission Correct { get; set; }
        public AccessGrantPermission Create { get; set; }
        public AccessGrantPermission Delete { get; set; }
        public AccessGrantPermission Read { get; set; }
        public AccessGrantPermission Update { get; set; }
    }

    public class AxSecurityEntryPointReferenceForm : INamedObject
    {
        public string Name { get; set; }
    }

    public class AxSecurityEntryPointReference : INamedObject
    {
        public string Name { get; set; }
        public string ObjectName { get; set; }
        public EntryPointType ObjectType { get; set; }
        public AccessGrant Grant { get; set; }
        public KeyedObjectCollection<AxSecurityEntryPointReferenceForm> Forms { get; set; }
    }

    public class AxSecurityPrivilege : INamedObject
    {
        public string Name { get; set; }
        public KeyedObjectCollection<AxSecurityEntryPointReference> EntryPoints { get; } = new KeyedObjectCollection<AxSecurityEntryPointReference>();
    }

    public class AxLabelFile : INamedObject
    {
        public string Name { get; set; }
        public Dictionary<string, string> Labels { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> Descriptions { get; } = new Dictionary<string, string>();
    }
}

namespace Microsoft.Dynamics.AX.Metadata.Service
{
    public interface IMetaModelService
    {
        AxClass GetClass(string _name);
        void CreateClass(AxClass _class, ModelSaveInfo _saveInfo);
        void UpdateClass(AxClass _class, ModelSaveInfo _saveInfo);
        void CreateSecurityPrivilege(AxSecurityPrivilege _privilege, ModelSaveInfo _saveInfo);
        AxLabelFile GetLabelFile(string _name);
    }

    /// <summary>An in-memory model store: what is created or updated is kept by name until it is read back.</summary>
    public class MetaModelStore : IMetaModelService
    {
        public Dictionary<string, AxClass> Classes { get; } = new Dictionary<string, AxClass>();
        public Dictionary<string, AxSecurityPrivilege> SecurityPrivileges { get; } = new Dictionary<string, AxSecurityPrivilege>();
        public Dictionary<string, AxLabelFile> LabelFiles { get; } = new Dictionary<string, AxLabelFile>();

        public AxClass GetClass(string _name)
        {
            Classes.TryGetValue(_name, out AxClass axClass);
            return axClass;
        }

        public void CreateClass(AxClass _class, ModelSaveInfo _saveInfo)
        {
            if (Classes.ContainsKey(_class.Name))
                throw new InvalidOperationException("The class " + _class.Name + " already exists.");
            Classes[_class.Name] = _class;
        }

        public void UpdateClass(AxClass _class, ModelSaveInfo _saveInfo)
        {
            Classes[_class.Name] = _class;
        }

        public void CreateSecurityPrivilege(AxSecurityPrivilege _privilege, ModelSaveInfo _saveInfo)
        {
            SecurityPrivileges.Add(_privilege.Name, _privilege);
        }

        public AxLabelFile GetLabelFile(string _name)
        {
            LabelFiles.TryGetValue(_name, out AxLabelFile labelFile);
            return labelFile;
        }
    }
}
