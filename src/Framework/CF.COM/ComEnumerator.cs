/*
 * Walks a ComObject's elements by reading its "Var" property once, lazily, on the first MoveNext
 * or Current call, then stepping an index through the returned array. The cached array and the
 * index are the only shared state. Reset clears both, so the next pass fetches "Var" afresh.
 */
using System;
using System.Collections;

namespace Odyssey.CFCOM
{
	/// <summary>
	/// Enumerates a Component Object
	/// </summary>
	public class ComEnumerator : IEnumerator
	{
		private ComObject m_xObj;
		private object m_vars;
		private int m_index;

		public ComEnumerator(ComObject obj)
		{
			if(null == obj)
				throw new ArgumentException();
			m_xObj = obj;
			m_vars = null;
			m_index = -1;
		}//ComEnumerator()

		public virtual bool MoveNext()
		{
			///// Get Array.
			if(null == m_vars)
			{
				m_vars = m_xObj.Invoke("Var", InvokeFlags.GetProperty);
			}
		
			// If "Var" is not an array, MoveNext ends the walk at once. For a three-element array
			// it returns true for indexes 0, 1 and 2, and false at 3.
			if(m_vars is Array)
			{
				int count = ((Array)m_vars).Length;
				m_index++;
				return m_index < count;
			}
			return false;
		}//MoveNext()

		public virtual object Current
		{
			get
			{
				///// Get Array.
				if(null == m_vars)
				{
					m_vars = m_xObj.Invoke("Var", InvokeFlags.GetProperty);
				}

				Array arr = m_vars as Array;
				if(null != arr)
				{
					if(m_index >= 0 && m_index < arr.Length)
					{
						return arr.GetValue(m_index);
					}
				}
				throw new IndexOutOfRangeException();
			}
		}//Current()

		public virtual void Reset()
		{
			m_index = -1;
			m_vars = null;
		}//Reset()
	}//ComEnumerator
}//Odyssey.CFCOM
