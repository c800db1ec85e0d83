/*
 * A serializable tree node for a module, folder or file, with children held both in order and by
 * Name, plus a Parent link. Each node carries two exception settings, each with an Inherit flag:
 * user lists of excepted and exclusive names, and SysExceptList, a list of indexes into
 * DefaultExceptList. The getters walk up Parent to the nearest ancestor that does not inherit, or
 * to the root, and use that node's collections. Clone deep-copies a subtree, and CompareTo orders
 * entries by Type, then Name, then FilePath.
 */
using System;
using System.Collections;
using MultiStateTreeView;

namespace Lantero.DebugAssist
{
[Serializable]
public class ProjectEntry : IComparable
{
	public string  Name = "";
	public string  FilePath = "";  // actually it is the FileName property
	public string  ModuleFile = ""; // the global module file path
	public string  AltDbgDataPath = "";// the alt debug data file path
	public CheckState  checkState = CheckState.Unchecked;
	public bool    bExtraNode = false;// is extra ode the special flat structure node
	public DAProjectEntryType   Type   = DAProjectEntryType.Unkown;

	/// <summary>
	/// Sibling names must be unique, because Clone adds each child to ChildrenHash by Name and
	/// Hashtable.Add throws on a duplicate.
	/// </summary>
	public ArrayList  Children     = new ArrayList();
	public Hashtable  ChildrenHash = new Hashtable();

	public ProjectEntry Parent;

	public bool		InheritException = true;
	public ArrayList ExceptList = new ArrayList();
	public Hashtable ExceptHash = new Hashtable();
	
	/// <summary>
	/// SysExceptList holds boxed ints, each an index of a default name to drop from the evaluated
	/// hash.
	/// </summary>
	public bool		InheritSysException = true;
	public ArrayList SysExceptList = new ArrayList();
	public ArrayList ExclusiveList = new ArrayList();
	public Hashtable ExclusiveHash = new Hashtable();

	public int GetTotalChecked ( )
	{
		int cnt = 0;
		CountChecked ( this, ref cnt );
		return cnt;
	}

	/// <summary>
	/// Recursion stops at any Unchecked node, so checked files under an unchecked folder are not
	/// counted. Example: a checked root with one checked file and an Unchecked folder holding three
	/// checked files gives 1.
	/// </summary>
	private void CountChecked ( ProjectEntry pe, ref int cnt )
	{
		if ( pe == null )
		{
			return;
		}

		if ( pe.checkState == CheckState.Unchecked )
		{
			return;
		}

		if ( pe.IsFile() )
		{
			cnt++;
		}

		for ( int i = 0; i < pe.Children.Count; i++ )
		{
			if ( pe.Children[i] != null )
			{
				ProjectEntry ce = (ProjectEntry)(pe.Children[i]);
				CountChecked ( ce, ref cnt );
			}
		}
	}
	
	/// <summary>
	/// The copy's own Parent is the original's parent, shared rather than cloned, while each cloned
	/// child points to the new copy, so inheritance lookups reach the same ancestors.
	/// </summary>
	public ProjectEntry Clone ( )
	{
		ProjectEntry pe = new ProjectEntry();

		pe.Name			 = this.Name;
		pe.FilePath		 = this.FilePath;
		pe.ModuleFile    = this.ModuleFile;
		pe.AltDbgDataPath = this.AltDbgDataPath;
		pe.checkState	 = this.checkState;
		pe.bExtraNode    = this.bExtraNode;
		pe.Type			 = this.Type;
		pe.Parent = this.Parent;
		foreach ( ProjectEntry ce in Children )
		{
			ProjectEntry child = ce.Clone();
			child.Parent = pe;
			pe.Children.Add( child );
			pe.ChildrenHash.Add( child.Name, child );
		}

		pe.InheritException = this.InheritException;
		if ( ExceptList != null )
		{
			// Duplicates are dropped through the new hash, and every entry must be a string or the
			// cast throws.
			foreach( string obj in ExceptList )
			{
				if ( !pe.ExceptHash.ContainsKey( obj ) )
				{
					pe.ExceptList.Add( obj );
					pe.ExceptHash.Add( obj, obj );
				}
			}
		}

		if ( ExclusiveList != null )
		{
			foreach( string obj in ExclusiveList )
			{
				if ( !pe.ExclusiveHash.ContainsKey( obj ) )
				{
					pe.ExclusiveList.Add( obj );
					pe.ExclusiveHash.Add( obj, obj );
				}
			}
		}

		pe.InheritSysException = this.InheritSysException;
		if ( SysExceptList != null )
		{
			// Copied as-is, duplicates included, and each entry is unboxed as int.
			foreach( int obj in SysExceptList )
			{
				pe.SysExceptList.Add( obj );
			}
		}

		return pe;
	}

	/// <summary>
	/// Returns references to the live collections of the chosen node, so callers that modify them
	/// change that node.
	/// </summary>
	public void GetExceptList( ref ArrayList explist, ref Hashtable exphash, 
		ref ArrayList excllist, ref Hashtable exclhash )
	{
		if ( InheritException )
		{
			GetParentExceptList(ref explist, ref exphash, ref excllist, ref exclhash);
		}
		else
		{
			explist = ExceptList;
			exphash = ExceptHash;
			excllist = ExclusiveList;
			exclhash = ExclusiveHash;
		}
	}

	public void GetParentExceptList(ref ArrayList explist, ref Hashtable exphash, 
		ref ArrayList excllist, ref Hashtable exclhash)
	{
		ProjectEntry pe = null;
		if ( Parent != null )
		{
			pe = Parent;
		}
		bool bFound = false;
		// The node itself is skipped. Example: file, then folder (inherits), then project (does
		// not), then solution: the project is chosen. A root is chosen even when it inherits.
		for ( ; pe != null; pe = pe.Parent )
		{
			if ( !pe.InheritException )
			{
				bFound = true;
				break;
			}
			else
			{
				if ( pe.Parent == null )
				{
					bFound = true;
					break;
				}
			}
		}
		
		// bFound is false only when Parent is null; then the ref arguments keep whatever the
		// caller passed in.
		if ( bFound )
		{
			explist = pe.ExceptList;
			exphash = pe.ExceptHash;
			excllist = pe.ExclusiveList;
			exclhash = pe.ExclusiveHash;
		}
	}

	/// <summary>
	/// This reads the list given, or else this entry's own SysExceptList. Example: {0, 7}
	/// removes GetMessageMap and OnPaint, leaving ten of the twelve defaults. Out-of-range indexes
	/// are ignored.
	/// </summary>
	public Hashtable EvaluateSysExceptHash( ArrayList sysExceptList = null )
	{
		if ( sysExceptList == null )
		{
			sysExceptList = SysExceptList;
		}
		Hashtable sysHash  = DefaultExceptList.GetExceptHash();
		// Removing an absent key does nothing, so repeated indexes are harmless.
		Hashtable expHash = (Hashtable)sysHash.Clone();
		ArrayList expList  = DefaultExceptList.GetExceptList();
		for ( int i = 0; i < sysExceptList.Count; i++ )
		{
			// Throws if an entry is not a boxed int.
			int index = (int)sysExceptList[i];
			if( index >= 0 && index < expList.Count )
			{
				string key = (string)expList[index];
				expHash.Remove( key );
			}
		}

		return expHash;
	}

	/// <summary>
	/// The incoming exphash is ignored; a new clone is built on every call.
	/// </summary>
	public void GetSysExceptList( ref ArrayList explist, ref Hashtable exphash )
	{
		if ( InheritSysException )
		{
			GetParentSysExceptList(ref explist);
		}
		else
		{
			explist = SysExceptList;
		}

	    // exphash is built from explist, which may come from an ancestor.
	    exphash = EvaluateSysExceptHash( explist );

		return;
	}

	public void GetParentSysExceptList(ref ArrayList explist)
	{
		ProjectEntry pe = null;
		if ( Parent != null )
		{
			pe = Parent;
		}
		bool bFound = false;
		for ( ; pe != null; pe = pe.Parent )
		{
			if ( !pe.InheritSysException )
			{
				bFound = true;
				break;
			}
			else
			{
				if ( pe.Parent == null )
				{
					bFound = true;
					break;
				}
			}
		}
		
		if ( bFound )
		{
			explist = pe.SysExceptList;
		}
		else
		{
			// Reached only for a node with no Parent, and an empty list removes nothing, so all
			// twelve defaults stay.
			explist = new ArrayList();
		}

		return;
	}

	public bool IsModule()
	{
		bool bRes = false;
		// A Type of numeric value 0 also counts as a module.
		if ( (int)Type == 0 ||
			 Type == DAProjectEntryType.pjCSharpProject ||
			 Type == DAProjectEntryType.pjJSharpProject ||
			 Type == DAProjectEntryType.pjMiscProject ||
			 Type == DAProjectEntryType.pjCppProject ||
			 Type == DAProjectEntryType.pjUnModeledProject ||
			 Type == DAProjectEntryType.dfUserDefinedModule )
		{
			bRes = true;
		}

		return bRes;
	}

	public bool IsFolder()
	{
		bool bRes = false;
		if ( Type == DAProjectEntryType.fdPhysicalFolder ||
			 Type == DAProjectEntryType.fdVirtualFolder ||
			 Type == DAProjectEntryType.piMiscProjectItem )
		{
			bRes = true;
		}

		return bRes;
	}

	public bool IsTracibleModule()
	{
		bool bRes = false;
		// Only a subset of IsModule kinds counts here.
		if ( Type == DAProjectEntryType.pjCppProject ||
			 Type == DAProjectEntryType.dfUserDefinedModule )
		{
			bRes = true;
		}

		return bRes;
	}

	public bool IsFile()
	{
		return Type == DAProjectEntryType.flPhysicalFile;
	}

	/// <summary>
	/// The numeric Type difference groups entries by kind in enum order. A null argument or one of
	/// another type compares as equal.
	/// </summary>
	public int CompareTo(object obj)
	{
		int res = 0;

		if ( obj != null && obj is ProjectEntry )
		{
			ProjectEntry pe = (ProjectEntry)obj;
			res = (int)Type - (int)pe.Type;
			if ( res == 0 )
			{
				res = Name.CompareTo( pe.Name );
				if ( ( res == 0 ) && ( Name.CompareTo( pe.Name ) == 0 ) )
				{
					res = FilePath.CompareTo( pe.FilePath );
				}
			}

		}

		return res;
	}
}
}
