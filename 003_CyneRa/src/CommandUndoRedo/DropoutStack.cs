/*
 * A bounded stack on a linked list: the newest item sits at the front, and once maxLength is
 * reached each push drops the oldest item from the back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CommandUndoRedo
{
    public class DropoutStack<T> : LinkedList<T>
    {
        public int maxLength
        {
            get { return _maxLength; }
            set { SetMaxLength(value); }
        }

        private int _maxLength = int.MaxValue;

        public DropoutStack() { }

        public DropoutStack(int maxLength)
        {
            this.maxLength = maxLength;
        }

        public void Push(T item)
        {
            // With maxLength 3 and three items, the last is removed so the new item fits; with
            // maxLength 0 nothing is added.
            if (Count > 0 && Count + 1 > maxLength)
            {
                RemoveLast();
            }
            if (Count + 1 <= maxLength)
            {
                AddFirst(item);
            }
        }

        public T Pop()
        {
            // Expects a non-empty stack; when the list is empty, First is null.
            T value = First.Value;
            RemoveFirst();
            return value;
        }

        private void SetMaxLength(int max)
        {
            _maxLength = max;
            if (Count > _maxLength)
            {
                // Trims oldest items from the back: Count 5 with max 2 removes 3.
                int removeCount = Count - _maxLength;
                for (int i = 0; i < removeCount; i++)
                {
                    RemoveLast();
                }
            }
        }
    }
}
