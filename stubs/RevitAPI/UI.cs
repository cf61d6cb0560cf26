// Stand-in for Revit's API (RevitAPIUI): not Revit. The application objects the add-in receives,
// its ribbon, command data, events and task dialogs. The ribbon is kept so that the stand-in host
// and the tests can read it and press its buttons.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual,
        ReadOnly
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionMode Mode { get; private set; }

        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Succeeded,
        Failed
    }

    public enum TaskDialogResult
    {
        None = 0,
        No = 7,
        Close = 8
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ElementSet
    {
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; private set; }

        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }
    }

    /// <summary>
    /// Shown on standard output: its title, then its content.
    /// </summary>
    public class TaskDialog
    {
        public string Title { get; set; }
        public bool TitleAutoPrefix { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }

        public TaskDialog(string title)
        {
            Title = title;
        }

        public TaskDialogResult Show()
        {
            // Revit shows a modal dialog and returns the user's choice; this stub prints one line
            // and always returns Close.
            Console.WriteLine("[{0}] {1}", Title, MainContent);
            return TaskDialogResult.Close;
        }
    }

    public class UIView
    {
        /// <summary>
        /// Always null here, and Close does nothing and returns false, where Revit gives the view's
        /// id and closes the view.
        /// </summary>
        public ElementId ViewId { get { return null; } }

        public bool Close() { return false; }
    }

    public class UIDocument
    {
        public Document Document { get; private set; }

        public UIDocument(Document document)
        {
            Document = document;
        }

        public View ActiveView
        {
            get { return Document.ActiveView; }
            set { Document.ActiveView = value; }
        }

        /// <summary>
        /// Always null here, where Revit returns the document's open views.
        /// </summary>
        public IList<UIView> GetOpenUIViews() { return null; }
    }

    public class UIApplication
    {
        public Application Application { get; private set; }

        public UIDocument ActiveUIDocument
        {
            get { return Application.ActiveDocument == null ? null : new UIDocument(Application.ActiveDocument); }
        }

        /// <summary>
        /// Neither event is ever raised here, since only UIApplication may raise them and it does
        /// not; Revit raises both.
        /// </summary>
        public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing;
        public event EventHandler<IdlingEventArgs> Idling;

        public UIApplication(Application application)
        {
            Application = application;
        }

        /// <summary>
        /// Opens the model and makes it the session's active document.
        /// </summary>
        public UIDocument OpenAndActivateDocument(string modelPathName)
        {
            Application.ActiveDocument = Application.OpenDocumentFile(modelPathName);
            return ActiveUIDocument;
        }
    }

    public class RibbonItemData
    {
        public string Name { get; private set; }
        public string Text { get; set; }

        protected RibbonItemData(string name, string text)
        {
            Name = name;
            Text = text;
        }
    }

    public class PushButtonData : RibbonItemData
    {
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }

        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }
    }

    public class RibbonItem
    {
        public string Name { get; internal set; }
        public string ItemText { get; internal set; }
    }

    public class PushButton : RibbonItem
    {
        public string AssemblyName { get; internal set; }
        public string ClassName { get; internal set; }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();

        public string Name { get; internal set; }
        public string TabName { get; internal set; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            // Any other kind of item data fails this cast, where Revit also accepts other kinds of
            // ribbon item.
            PushButtonData data = (PushButtonData)itemData;
            PushButton button = new PushButton { Name = data.Name, ItemText = data.Text, AssemblyName = data.AssemblyName, ClassName = data.ClassName };
            _items.Add(button);
            return button;
        }

        public IList<RibbonItem> GetItems() { return _items.ToList(); }
    }

    public class UIControlledApplication
    {
        private readonly List<string> _tabs = new List<string>();
        private readonly List<RibbonPanel> _panels = new List<RibbonPanel>();

        public ControlledApplication ControlledApplication { get; private set; }

        public event EventHandler<IdlingEventArgs> Idling;

        public UIControlledApplication(Application application)
        {
            ControlledApplication = new ControlledApplication { Application = application };
        }

        public IList<string> RibbonTabs { get { return _tabs.ToList(); } }
        public IList<RibbonPanel> RibbonPanels { get { return _panels.ToList(); } }

        public void CreateRibbonTab(string tabName)
        {
            // Neither this nor CreateRibbonPanel checks names, where Revit throws for a tab name
            // already in use and for a panel on a tab that does not exist.
            _tabs.Add(tabName);
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            RibbonPanel panel = new RibbonPanel { Name = panelName, TabName = tabName };
            _panels.Add(panel);
            return panel;
        }

        /// <summary>
        /// Raised by the stand-in host while it is idle, as Revit does; answers whether a handler
        /// asked to be raised again at once.
        /// </summary>
        public bool RaiseIdling()
        {
            IdlingEventArgs args = new IdlingEventArgs();
            Idling?.Invoke(this, args);
            return args.RaiseWithoutDelay;
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs
    {
        internal bool RaiseWithoutDelay { get; private set; }

        public void SetRaiseWithoutDelay()
        {
            RaiseWithoutDelay = true;
        }
    }

    public class DialogBoxShowingEventArgs : EventArgs
    {
        public int OverriddenResult { get; private set; }

        public bool OverrideResult(int resultCode)
        {
            OverriddenResult = resultCode;
            return true;
        }
    }
}
