/*
 * Implements a fixed-capacity stack backed by an array of the size given at construction, 100 by
 * default; the array never grows.
 */
namespace ProgrammingSupport
{
	using System;

	public class Stack<T>
	{
		private readonly int m_Size;
		private int m_StackPointer = 0;
		private T[] m_Items;

		public Stack()
			: this(100)
		{
		}
        
		public Stack(int size)
		{
			this.m_Size = size;
			m_Items = new T[m_Size];
		}

		public void Push(T item)
		{
			// Capacity is fixed, so pushing a 101st item onto a default stack throws.
			if(m_StackPointer >= m_Size)
			{
				throw new StackOverflowException();
			}

			m_Items[m_StackPointer] = item;
			m_StackPointer++;
		}

		public bool Empty
		{
			get
			{
				return (m_StackPointer <= 0);
			}
		}

		public T Peek
		{
			set
			{
				if(Empty)
				{
					throw new InvalidOperationException("Cannot peek an empty stack");
				}

				m_Items[m_StackPointer-1] = value;
			}
			get
			{
				if(Empty)
				{
					throw new InvalidOperationException("Cannot peek an empty stack");
				}
				return (m_Items[m_StackPointer - 1]);
			}
		}

		public T Pop()
		{
			// The pointer is decremented first and reset to 0 on failure, so a pop on an empty
			// stack throws but leaves the stack empty and usable.
			m_StackPointer--;
			if(m_StackPointer >= 0)
			{
				return (m_Items[m_StackPointer]);
			}
			else
			{
				m_StackPointer = 0;
				throw new InvalidOperationException("Cannot pop an empty stack");
			}
		}

	}
}
