/*
 * Runs D365OAddinBase against the in-memory host and checks what it writes into the model store
 * and the project. xUnit makes a new instance for each test, so the constructor gives every test a
 * fresh store, model and project. It installs them in the static DesignMetaModelService and
 * CoreUtility before any add-in base is created, because the base connects to them when it is
 * constructed. The tests then read results back from the store, the label files or the project's
 * element list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using D365O.Addin.Base;
using Microsoft.Dynamics.AX.Metadata.Core.MetaModel;
using Microsoft.Dynamics.AX.Metadata.MetaModel;
using Microsoft.Dynamics.AX.Metadata.Service;
using Microsoft.Dynamics.Framework.Tools.MetaModel.Core;
using Microsoft.Dynamics.Framework.Tools.ProjectSystem;
using Xunit;

namespace D365O.Addin.Base.Tests
{
    public class HostTests
    {
        private readonly MetaModelStore store = new MetaModelStore();
        private readonly ModelInfo model = new ModelInfo();
        private readonly VSProjectNode project;

        public HostTests()
        {
            DesignMetaModelService.Instance.CurrentMetaModelService = store;
            project = new VSProjectNode(model);
            CoreUtility.ServiceProvider = new VisualStudio(project);
        }

        /// <summary>
        /// Base exposes the D365OAddinBase member that the add-in base class holds, so a test can
        /// see which project it connected to.
        /// </summary>
        private class DesignerAddin : DesignerContextMenuAddInBase
        {
            public D365OAddinBase Base => D365OAddinBase;
        }

        private class MainMenuAddin : MainMenuAddinBase
        {
            public D365OAddinBase Base => D365OAddinBase;
        }

        /// <summary>
        /// Passes only if the add-in base added a reference with this name and element type to the
        /// project.
        /// </summary>
        private void AssertInProject(string _name, Type _type)
        {
            Assert.Contains(project.Elements, e => e.Name == _name && e.Type == _type);
        }

        [Fact]
        public void AddinParametersAreReadFromDocumentsWhenTheFileExists()
        {
            // HOME points at a fresh temp folder, so the personal folder starts without a
            // parameters file and the real home is left alone; finally puts HOME back and deletes
            // the folder.
            string temp = Directory.CreateTempSubdirectory().FullName;
            string home = Environment.GetEnvironmentVariable("HOME");
            try
            {
                Environment.SetEnvironmentVariable("HOME", temp);
                Directory.CreateDirectory(Path.Combine(temp, "Documents"));
                // With no parameters file, the new prefix falls back to an empty string and the
                // old prefixes stay null.
                D365OAddinBase withoutFile = new D365OAddinBase();
                Assert.Equal(string.Empty, withoutFile.newPrefix);
                Assert.Null(withoutFile.oldPrefix);

                // The AddinParameters.xml beside the test binaries is copied into the personal
                // folder. A base created afterwards takes Flt as both its new prefix and its
                // default label file, Old and Legacy as its old prefixes, and true for replace.
                File.Copy(Path.Combine(AppContext.BaseDirectory, "AddinParameters.xml"),
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Visual Studio Dynamics 365\AddinParameters.xml");
                D365OAddinBase addinBase = new D365OAddinBase();

                Assert.Equal("Flt", addinBase.newPrefix);
                Assert.Equal(new[] { "Old", "Legacy" }, addinBase.oldPrefix);
                Assert.True(addinBase.replace);
                Assert.Equal("Flt", addinBase.defaultLabelFile);
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
                Directory.Delete(temp, true);
            }
        }

        [Fact]
        public void ConnectsToTheActiveProjectItsModelAndTheMetaModelService()
        {
            D365OAddinBase addinBase = new D365OAddinBase();

            Assert.Same(project, addinBase.activeProjectNode);
            Assert.Same(model, addinBase.modelInfo);
            Assert.Same(store, addinBase.metaModelService);

            // A ServiceContainer with nothing registered has no DTE, so connecting fails with
            // NotSupportedException; the next test's constructor installs a fresh VisualStudio
            // again.
            CoreUtility.ServiceProvider = new ServiceContainer();
            Assert.Throws<NotSupportedException>(() => new D365OAddinBase());
        }

        [Fact]
        public void FindOrCreateClassCreatesANewClassInTheModelAndProject()
        {
            new D365OAddinBase().findOrCreateClass("FltVehicle", "public class FltVehicle\r\n{}",
                new List<AxMethod> { new AxMethod { Name = "run", Source = "void run() {}" } });

            AxClass axClass = store.GetClass("FltVehicle");
            Assert.Equal("public class FltVehicle\r\n{}", axClass.Declaration);
            Assert.Equal("void run() {}", axClass.Methods["run"].Source);
            AssertInProject("FltVehicle", typeof(AxClass));
        }

        [Fact]
        public void FindOrCreateClassAddsOnlyMissingMethodsToAnExistingClass()
        {
            AxClass existing = new AxClass { Name = "FltVehicle", Declaration = "old" };
            existing.AddMethod(new AxMethod { Name = "run", Source = "old run" });
            // The class is created directly in the store, so it exists before the add-in base
            // looks for it.
            store.CreateClass(existing, new ModelSaveInfo(model));

            new D365OAddinBase().findOrCreateClass("FltVehicle", "new", new List<AxMethod>
            {
                new AxMethod { Name = "run", Source = "new run" },
                new AxMethod { Name = "validate", Source = "new validate" }
            });

            AxClass axClass = store.GetClass("FltVehicle");
            // run keeps old run and validate is added: only methods missing by name are added, and
            // the existing declaration is left as it was.
            Assert.Equal("old", axClass.Declaration);
            Assert.Equal("old run", axClass.Methods["run"].Source);
            Assert.Equal("new validate", axClass.Methods["validate"].Source);
            AssertInProject("FltVehicle", typeof(AxClass));
        }

        [Fact]
        public void MaintainPrivilegeGrantsEverythingOnTheEntryPoint()
        {
            // For FltVehicle, the privilege is named FltVehicleMaintain and holds one entry point
            // on FltVehicle of the given type, with all five grants set to Allow and a form of the
            // same name.
            new D365OAddinBase().AddPrivilegeMaintain("FltVehicle", EntryPointType.MenuItemAction);

            AxSecurityPrivilege privilege = store.SecurityPrivileges["FltVehicleMaintain"];
            AxSecurityEntryPointReference entryPoint = Assert.Single(privilege.EntryPoints);
            Assert.Equal("FltVehicle", entryPoint.Name);
            Assert.Equal("FltVehicle", entryPoint.ObjectName);
            Assert.Equal(EntryPointType.MenuItemAction, entryPoint.ObjectType);
            Assert.All(new[] { entryPoint.Grant.Correct, entryPoint.Grant.Create, entryPoint.Grant.Delete, entryPoint.Grant.Read, entryPoint.Grant.Update },
                grant => Assert.Equal(AccessGrantPermission.Allow, grant));
            Assert.True(entryPoint.Forms.Contains("FltVehicle"));
            AssertInProject("FltVehicleMaintain", typeof(AxSecurityPrivilege));
        }

        [Fact]
        public void LabelIsWrittenInBothLanguagesUnlessItIsThere()
        {
            AxLabelFile english = new AxLabelFile { Name = "Flt_en-US" };
            AxLabelFile german = new AxLabelFile { Name = "Flt_de" };
            store.LabelFiles.Add(english.Name, english);
            store.LabelFiles.Add(german.Name, german);
            german.Labels["Vehicle"] = "Fahrzeug";
            D365OAddinBase addinBase = new D365OAddinBase();

            // The files are found as Flt_en-US and Flt_de. The German text Kfz is not written
            // because Vehicle already exists there, while English gets both the text and the
            // description, and the reference @Flt:Vehicle comes back.
            Assert.Equal("@Flt:Vehicle", addinBase.createLabel("Flt", "Vehicle", "Vehicle", "de", "Kfz", "A vehicle"));

            Assert.Equal("Vehicle", english.Labels["Vehicle"]);
            Assert.Equal("A vehicle", english.Descriptions["Vehicle"]);
            Assert.Equal("Fahrzeug", german.Labels["Vehicle"]);

            // A label id already in @file:id form is returned as is, and nothing is stored in
            // English under that full reference.
            Assert.Equal("@Flt:Seats", addinBase.createLabel("Flt", "@Flt:Seats", "Seats", "de", "Sitze"));
            Assert.False(english.Labels.ContainsKey("@Flt:Seats"));
        }

        [Fact]
        public void AddinBasesConnectToVisualStudioAndHaveCaptions()
        {
            // Both add-in bases connect to the installed project when they are created, and the
            // captions are fixed resource texts.
            Assert.Same(project, new DesignerAddin().Base.activeProjectNode);
            Assert.Same(project, new MainMenuAddin().Base.activeProjectNode);
            Assert.Equal("D365O Add-In for designer", AddinResources.DesignerAddinCaption);
            Assert.Equal("D365O Add-In for main menu", AddinResources.MainMenuAddInCaption);
        }
    }
}
