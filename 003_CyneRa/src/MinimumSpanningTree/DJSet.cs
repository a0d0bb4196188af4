/*
 * Holds an integer root and a set of distinct integers collected through add, and can write that
 * set to the console.
 */
using System;
using System.Collections.Generic;

namespace MinimumSpanningTree
{
    class DJSet
    {
        private int root;
        private HashSet<int> set;
        
        public DJSet(int root)
        {
            set = new HashSet<int>();
            this.root = root;
        }

        public void add(int i)
        {
            set.Add(i);
        }

        public int Root { get => root; set => root = value; }

        /// <summary>
        /// Writes the members comma-separated inside braces, such as {3,5,8}, with no newline. The
        /// order is whatever the HashSet enumerates, and an empty set prints {}.
        /// </summary>
        public void print()
        {
            Boolean first = true;
            Console.Write("{");
            foreach (int i in set)
            {
                if (first)
                {
                    Console.Write(i);
                    first = false;
                }
                else
                    Console.Write(",{0}", i);
            }
            Console.Write("}");
        }
    }
}
