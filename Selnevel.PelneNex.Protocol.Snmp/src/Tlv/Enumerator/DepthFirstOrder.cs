/*
 * Enumerates a TLV tree in pre-order, each node before its children and children in list order, by
 * keeping a stack of child enumerators. The starting node is placed in a temporary Sequence so
 * that the first MoveNext returns it through the same path as any child. After each successful
 * MoveNext the top of the stack is the enumerator over the current node's children; SkipChildren
 * drops it to continue with the next sibling, and GetDepth reads the depth from the stack size.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv.Enumerator
{
    /// <summary>
    /// Tlv Depth first order enumerator
    /// </summary>
    public class DepthFirstOrder : IEnumerator<ITlvComponent>
    {
        /// <summary>
        /// The bottom entry is the enumerator over the temporary Sequence; each entry above it
        /// belongs to one node on the path to the current one.
        /// </summary>
        private Stack<IEnumerator<ITlvComponent>> m_childrenIteratorStack;
        private ITlvComponent m_currentComponent;

        private readonly IEnumerator<ITlvComponent> m_initialStackItem;
        private readonly ITlvComponent m_initialComponent;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="i_iTlvComponent"></param>
        public DepthFirstOrder(ITlvComponent i_iTlvComponent)
        {
            m_initialComponent = new Sequence();
            m_initialComponent.Add(i_iTlvComponent);
            // Kept so Reset can restart from this same enumerator.
            m_initialStackItem = m_initialComponent.GetChildrenList().GetEnumerator();
            m_childrenIteratorStack = new Stack<IEnumerator<ITlvComponent>>();
            m_childrenIteratorStack.Push(m_initialStackItem);
            m_currentComponent = null;
        }




        /// <summary>
        /// current Tlv
        /// </summary>
        public ITlvComponent Current
        {
            get
            {
                if (m_currentComponent != null)
                {
                    return m_currentComponent;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }



        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">is this destructor called by app</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        object IEnumerator.Current
        {
            get
            {
                if (m_currentComponent != null)
                {
                    return m_currentComponent;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }





        /// <summary>
        /// Pass to next
        /// </summary>
        /// <returns>return if the pass is succeeded.</returns>
        public bool MoveNext()
        {

            if (m_childrenIteratorStack.Count != 0)
            {
                IEnumerator<ITlvComponent> l_peek = m_childrenIteratorStack.Pop();
                // An exhausted enumerator stays popped and the call repeats one level up; once the
                // bottom one is exhausted the stack is empty and the walk ends.
                if (l_peek.MoveNext() == false)
                {
                    return MoveNext();
                }
                else
                {
                    m_currentComponent = l_peek.Current;
                    m_childrenIteratorStack.Push(l_peek);
                    // Pushed for every returned node, so the next MoveNext descends into that
                    // node's children first.
                    m_childrenIteratorStack.Push(m_currentComponent.GetChildrenList().GetEnumerator());
                    return true;
                }
            }
            else
            {
                m_currentComponent = null;
                return false;
            }
        }




        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            m_childrenIteratorStack.Clear();
            m_initialStackItem.Reset();
            m_childrenIteratorStack.Push(m_initialStackItem);
            m_currentComponent = null;
        }



        /// <summary>
        /// Pass to next inInFrame child.
        /// </summary>
        /// <returns>return if the pass is succeeded.</returns>
        public bool SkipChildren()
        {
            if (m_childrenIteratorStack.Count != 0)
            {
                // Before any MoveNext this pops the bottom enumerator itself, so the walk ends and
                // false is returned.
                m_childrenIteratorStack.Pop();
                return MoveNext();
            }
            else
            {
                m_currentComponent = null;
                return false;
            }
        }


        /// <summary>
        /// Get Depth
        /// </summary>
        /// <returns>depth number</returns>
        public Int32 GetDepth()
        {
            // After the first MoveNext returns the root, the stack holds the temporary Sequence's
            // enumerator and the root's children enumerator: count 2, depth 0. Moving to the
            // root's first child makes the count 3, depth 1.
            return m_childrenIteratorStack.Count - 2;
        }
    }
}
