using System;
using System.Collections.Generic;
using System.Linq;

namespace Telretor.Extensions
{
    public static class ListExtention
    {
        /**
         * Move 
         * Move an element to the position indicated if that index is
         * not greater than the length of the list. An element that
         * already exists in the list is removed from its old position first.
         * 
         * Parameters: 
         * 1) List<T> `this`
         * 2) int: `index`: The index to move the element to
         * 3) T: `element`: The element reference to insert into the array
         */
        public static void Move<T>(this List<T> list, int index, T element)
        {
            if (element != null && index <= list.Count)
            {
                if (list.Contains(element))
                {
                    list.Remove(element);
                }

                if (index > list.Count)
                    index = list.Count;

                list.Insert(index, element);
            }
        }

        public static void Push<T>(this List<T> list, int index, T element)
        {
            // If element is not a nothing
            if (element != null)
            {
                // If list is empty or index greater than the size of the list
                if (list.Count == 0 || index >= list.Count)
                {
                    list.Add(element);
                }
                else
                {
                    list.Insert(index, element);
                }
            }
        }
    }
}
