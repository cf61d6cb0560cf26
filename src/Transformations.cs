/*
 * Tracks nested coordinate systems as a stack of accumulated transforms, so the top maps innermost
 * local coordinates straight to the outermost frame.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Revit2019
{
    /// <summary>
    /// 变换栈：每次压入的变换都叠加到当前变换之上，弹出后回到上一层。
    /// </summary>
    public class Transformations
    {
        private readonly Stack<Transform> _transforms = new Stack<Transform>();

        /// <summary>
        /// Identity when nothing is pushed.
        /// </summary>
        public Transform CurrentTransform
        {
            get { return _transforms.Count == 0 ? Transform.Identity : _transforms.Peek(); }
        }

        public void PushTransform(Transform transform)
        {
            // Current times new: pushing A, then B, stores A·B, which applies B first.
            _transforms.Push(CurrentTransform.Multiply(transform));
        }

        public void PopTransform()
        {
            // Each pop must match an earlier push, because Stack.Pop throws
            // InvalidOperationException when the stack is empty.
            _transforms.Pop();
        }

        public void ClearTransforms()
        {
            _transforms.Clear();
        }
    }
}
