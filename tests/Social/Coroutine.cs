using System.Collections;
using System.Collections.Generic;

namespace Tests
{
    /// <summary>
    /// Steps a coroutine as the engine would, running a yielded IEnumerator to its end before its caller goes on.
    /// </summary>
    internal class Coroutine
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

        public Coroutine(IEnumerator routine)
        {
            stack.Push(routine);
        }

        /// <summary>
        /// Runs one frame; false once the coroutine has ended.
        /// </summary>
        public bool Step()
        {
            while (stack.Count > 0)
            {
                if (!stack.Peek().MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                var inner = stack.Peek().Current as IEnumerator;
                if (inner == null) return true;
                stack.Push(inner);
            }
            return false;
        }

        public static void Run(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            while (coroutine.Step()) { }
        }
    }
}
