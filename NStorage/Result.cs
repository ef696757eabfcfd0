/*
 * Tree of operation outcomes in which a child's ResultValue travels upward. Whenever a result's
 * value or parent is set, RouteResult raises the parent to the child's value if the child's is
 * greater. The parent's own setter then repeats that check one level higher, all the way to the
 * root. Propagation only raises parents and never lowers them.
 */
using System.Collections.Generic;
using NStorage.Storers;

namespace NStorage
{
    public class Result
    {
        protected string operation;
        protected string description;
        protected ResultType result;
        protected Result parent;
        protected List<Result> children;

        public Result(string op)
        {
            operation = op;
        }

        protected List<Result> Children
        {
            get
            {
                // The list is created on first access, so results without children allocate none.
                if (children == null)
                {
                    children = new List<Result>();
                }

                return children;
            }
        }

        public static void RouteResult(Result child, Result parent)
        {
            // A result without a parent, or a null child, ends the upward chain.
            if (child == null || parent == null)
            {
                return;
            }

            // Comparison uses the enum order of ResultType. An equal or lower child value leaves
            // the parent unchanged.
            if(child.ResultValue > parent.ResultValue)
            {
                parent.ResultValue = child.ResultValue;
            }
        }

        public ResultType ResultValue
        {
            get
            {
                return result;
            }
            set
            {
                result = value;
                // Assigning through the parent's ResultValue setter repeats this routing for the
                // grandparent, and so on up the tree.
                RouteResult(this, parent);
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        public Result Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
                // Linking to a parent pushes the current value up immediately, so attaching a
                // child that already holds a higher value raises every ancestor.
                RouteResult(this, parent);
            }
        }

        public void AddChild(Result child)
        {
            if (child != null)
            {
                // The child is added before Parent is set, so by the time routing runs the child
                // is already in this result's list.
                Children.Add(child);
                child.Parent = this;
            }
        }
    }
}
