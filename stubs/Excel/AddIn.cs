// Stand-in for the Office add-in runtime (Microsoft.Office.Tools), which is not here: it loads an
// add-in into its host as Excel does. Load hands the add-in the host's application, runs the
// designer's Initialize and InternalStartup, raises Startup and asks for the ribbon; Unload
// raises Shutdown.
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools.Excel
{
    public abstract class AddInBase
    {
        private object _host;

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected T GetHostItem<T>() => (T)_host;
        protected virtual void Initialize() { }
        protected virtual void InternalStartup() { }
        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() => null;

        /// <summary>Loads the add-in into the given application and returns its ribbon.</summary>
        public IRibbonExtensibility Load(object application)
        {
            _host = application;
            Initialize();
            InternalStartup();
            Startup?.Invoke(this, EventArgs.Empty);
            return CreateRibbonExtensibilityObject();
        }

        public void Unload() => Shutdown?.Invoke(this, EventArgs.Empty);
    }
}
