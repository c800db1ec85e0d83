/*
 * Builds a fixed set of twelve function names that are excepted by default, once, in the static
 * constructor. It holds them three ways: an ordered name list, a description list that matches it
 * by position, and a hashtable keyed by name. The getters hand out the shared instances rather
 * than copies, so a change made through one getter is seen by every later caller. Positions matter
 * because ProjectEntry.EvaluateSysExceptHash turns stored integer indexes back into names through
 * GetExceptList.
 */
using System.Collections;

namespace Lantero.DebugAssist
{
public class DefaultExceptList
{
	// define the MFC exception functions for initialization
	// if you need to expect some new functions 
	// add the name to the static string, do not change the order in the function list
	// add the descriptions into the same position in the functon desc list		
	private static Hashtable  expHash;
	/// <summary>
	/// Name at index i of expList is described by index i of expListDesc; both must stay the same
	/// length, twelve entries here.
	/// </summary>
	private static ArrayList  expList;
	private static ArrayList  expListDesc;
	/// <summary>
	/// The runtime runs this once, before the first use of any static member, so the getters never
	/// return null collections.
	/// </summary>
	static DefaultExceptList()
	{
		expHash     = new Hashtable ( );
		expList     = new ArrayList ( );
		expListDesc = new ArrayList ( );
		InitList( );
		InitHash( );
	}

	private static void InitList ( )
	{
		expList.Add(  "GetMessageMap"					);
		expList.Add(  "GetThisMessageMap"				);
		expList.Add(  "DoDataExchange"					);
		expList.Add(  "GetRuntimeClass"					);
		expList.Add(  "GetThisClass"					);
		expList.Add(  "AssertValid"						);
		expList.Add(  "_GetBaseClass"					);
		expList.Add(  "OnPaint"							);
		expList.Add(  "PreTranslateMessage"				);
		expList.Add(  "PreTranslateAppMessage"			);
		expList.Add(  "OnMouseMove"						);
		expList.Add(  "ALT::operator+"					);

		expListDesc.Add(  "From MESSAGE_MAP macros, MFC" );
		expListDesc.Add(  "From MESSAGE_MAP macros, MFC" );
		expListDesc.Add(  "DoDataExchange, MFC generated" );
		expListDesc.Add(  "From MESSAGE_MAP macros, MFC" );
		expListDesc.Add(  "From MESSAGE_MAP macros, MFC" );
		expListDesc.Add(  "Debug function, MFC"			 );
		expListDesc.Add(  "_GetBaseClass"			 );
		expListDesc.Add(  "MFC generated"				 );
		expListDesc.Add(  "Heavily used function, MFC"   );
		expListDesc.Add(  "Heavily used function, MFC"   );
		expListDesc.Add(  "Heavily used function, MFC"   );
		expListDesc.Add(  "CString function, MFC"        );
	}

	/// <summary>
	/// The keys must repeat the names from InitList, and every value is 0 because only the keys are
	/// looked up. A duplicate key makes Hashtable.Add throw and fails the type initializer.
	/// </summary>
	private static void InitHash ( )
	{
		expHash.Add( "GetMessageMap",					0);
		expHash.Add( "GetThisMessageMap",				0);
		expHash.Add( "DoDataExchange",					0);
		expHash.Add( "GetRuntimeClass",					0);
		expHash.Add( "GetThisClass",					0);
		expHash.Add( "AssertValid",						0);
		expHash.Add( "_GetBaseClass",					0);
		expHash.Add( "OnPaint",							0);
		expHash.Add( "PreTranslateMessage",				0);
		expHash.Add( "PreTranslateAppMessage",			0);
		expHash.Add( "OnMouseMove",						0);
		expHash.Add( "ALT::operator+",					0);
	}

	public static ArrayList GetExceptList ( )
	{
		return expList;
	}

	public static ArrayList GetExceptListDesc ( )
	{
		return expListDesc;
	}

	/// <summary>
	/// EvaluateSysExceptHash clones this table before removing keys, which keeps the shared
	/// defaults intact.
	/// </summary>
	public static Hashtable GetExceptHash ( )
	{
		return expHash;
	}

	/// <summary>
	/// Builds a new list of every index each call, 0 through 11 for the twelve names, so callers
	/// can change it without touching the defaults.
	/// </summary>
	public static ArrayList GetExceptCheckedIndexList( )
	{
		ArrayList indexList = new ArrayList();
		for ( int i = 0; i < expList.Count; i++ )
		{
			indexList.Add( i );
		}
		return indexList;
	}
}
}
