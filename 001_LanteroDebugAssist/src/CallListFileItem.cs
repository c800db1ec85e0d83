/*
 * Holds a file name with a list and a table for that file, and sorts by name using a
 * case-sensitive String.Compare; null or another type compares equal.
 */
using System;
using System.Collections;

namespace Lantero.DebugAssist
{
	class CallListFileItem : IComparable
	{
		public string				filename;
		public ArrayList			funcList = new ArrayList();
		public Hashtable			funcHash = new Hashtable();

		public int CompareTo( object obj )
		{
			int	result=0;
			if( obj != null && obj is CallListFileItem )
			{
				CallListFileItem	other = (CallListFileItem)obj;
				result = String.Compare( this.filename, other.filename );
			}
			return result;
		}
	}
}
