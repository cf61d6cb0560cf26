// Stand-in for Revit's API: not Revit. Views, view family types and transactions.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum ViewType
    {
        FloorPlan,
        ThreeD,
        Section
    }

    public enum ViewDetailLevel
    {
        Undefined,
        Coarse,
        Medium,
        Fine
    }

    public enum ViewFamily
    {
        Invalid,
        ThreeDimensional
    }

    public class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; internal set; }
    }

    public class ViewOrientation3D
    {
        public XYZ EyePosition { get; private set; }
        public XYZ ForwardDirection { get; private set; }
        public XYZ UpDirection { get; private set; }

        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
        {
            EyePosition = eyePosition;
            UpDirection = upDirection;
            ForwardDirection = forwardDirection;
        }
    }

    public class View : Element
    {
        public ViewType ViewType { get; internal set; }
        public ViewDetailLevel DetailLevel { get; set; }
        public string ViewName { get { return Name; } set { Name = value; } }
        /// <summary>
        /// Fixed answers here (never a template, always printable, no level), where Revit answers
        /// from the view itself and a plan view gives its level.
        /// </summary>
        public bool IsTemplate { get { return false; } }
        public bool CanBePrinted { get { return true; } }
        public Level GenLevel { get { return null; } }
    }

    public class View3D : View
    {
        public ViewOrientation3D Orientation { get; private set; }

        /// <summary>
        /// A new 3D view in the document, holding the integer display parameters.
        /// </summary>
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            // viewFamilyTypeId is ignored here, where Revit creates the view with that type.
            View3D view = new View3D { ViewType = ViewType.ThreeD, Name = "{3D}" };
            document.AddElement(view, document.NextId());
            view.AddParameter("图形显示样式", StorageType.Integer, 0, BuiltInParameter.MODEL_GRAPHICS_STYLE);
            view.AddParameter("显示选项", StorageType.Integer, 0, (BuiltInParameter)(-1005165));
            return view;
        }

        public void SetOrientation(ViewOrientation3D orientation)
        {
            Orientation = orientation;
        }
    }

    public class ViewSet : IEnumerable<View>
    {
        private readonly List<View> _views = new List<View>();

        public bool Insert(View view) { _views.Add(view); return true; }
        public void Clear() { _views.Clear(); }
        public IEnumerator<View> GetEnumerator() { return _views.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        Committed,
        RolledBack
    }

    /// <summary>
    /// Marks the span in which the add-in changes the document; the stand-in keeps no undo.
    /// </summary>
    public class Transaction : System.IDisposable
    {
        public TransactionStatus Status { get; private set; }

        public Transaction(Document document, string name)
        {
        }

        public TransactionStatus Start() { return Status = TransactionStatus.Started; }
        public TransactionStatus Commit() { return Status = TransactionStatus.Committed; }
        public TransactionStatus RollBack() { return Status = TransactionStatus.RolledBack; }

        /// <summary>
        /// Does nothing here; Revit rolls back a transaction that is still started when it is
        /// disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
