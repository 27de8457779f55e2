/*
 * Base classes for designer context-menu and main-menu add-ins. Each constructor creates a
 * D365OAddinBase, so building an add-in reads the parameter file and binds to the active project
 * before any menu action runs.
 */
using Microsoft.Dynamics.Framework.Tools.MetaModel.Core;
using Microsoft.Dynamics.Framework.Tools.ProjectSystem;
using Microsoft.Dynamics.AX.Metadata.MetaModel;

namespace D365O.Addin.Base
{
    public class DesignerContextMenuAddInBase: Microsoft.Dynamics.Framework.Tools.Extensibility.DesignerMenuBase
    {
        protected D365OAddinBase D365OAddinBase;

        public DesignerContextMenuAddInBase()
        {
            D365OAddinBase = new D365OAddinBase();
        }

    }

    public class MainMenuAddinBase : Microsoft.Dynamics.Framework.Tools.Extensibility.MainMenuBase
    {
        protected D365OAddinBase D365OAddinBase;

        public MainMenuAddinBase()
        {
            D365OAddinBase = new D365OAddinBase();
        }
    }

}
