/*
 * Maps source file extensions to language types in one static table, filled once by the static
 * constructor, and answers whether an extension is C++. Headers such as .h and .idl count as C++,
 * while .c is C, so IsCppFile(".c") returns false.
 */
using System;
using System.Collections;

namespace Lantero.DebugAssist
{
	public class CodeFileType
	{
		static private Hashtable LanguageExtension;
		static CodeFileType()
		{
			LanguageExtension		=	new Hashtable();
			InitLanguageExtension();
		}
	
		/// <summary>
		/// Hashtable.Add throws on a repeated key, so listing an extension twice here would make
		/// the type fail to initialize.
		/// </summary>
		static void InitLanguageExtension()
		{
			// C Files
			LanguageExtension.Add( ".c",	CMLanguageType.CMLanguageTypeC );
			// CPP Files
			LanguageExtension.Add( ".c++",	CMLanguageType.CMLanguageTypeCPP );
			LanguageExtension.Add( ".cc",	CMLanguageType.CMLanguageTypeCPP );
			LanguageExtension.Add( ".cp",	CMLanguageType.CMLanguageTypeCPP );
			LanguageExtension.Add( ".cpp",	CMLanguageType.CMLanguageTypeCPP );
			LanguageExtension.Add( ".cxx",	CMLanguageType.CMLanguageTypeCPP );
			LanguageExtension.Add( ".h",	CMLanguageType.CMLanguageTypeCPP );
			LanguageExtension.Add( ".h++",	CMLanguageType.CMLanguageTypeCPP );
			LanguageExtension.Add( ".hh",	CMLanguageType.CMLanguageTypeCPP );
			LanguageExtension.Add( ".hp",	CMLanguageType.CMLanguageTypeCPP );
			LanguageExtension.Add( ".hpp",	CMLanguageType.CMLanguageTypeCPP );
			LanguageExtension.Add( ".hxx",	CMLanguageType.CMLanguageTypeCPP );
			LanguageExtension.Add( ".inc",	CMLanguageType.CMLanguageTypeCPP );
			LanguageExtension.Add( ".idl",	CMLanguageType.CMLanguageTypeCPP );
			// C# File
			LanguageExtension.Add( ".cs",	CMLanguageType.CMLanguageTypeCSharp );
			// VB File
			LanguageExtension.Add( ".bas",	CMLanguageType.CMLanguageTypeVB );

		}

		/// <summary>
		/// The extension must include its leading dot. A null ext throws, and an unknown one
		/// returns false.
		/// </summary>
		public static bool IsCppFile(string ext)
		{
			bool	isCpp	= false;
			// Lowercasing makes the lookup case-insensitive: ".HPP" becomes ".hpp", which finds
			// CPP and returns true.
			if (LanguageExtension.ContainsKey (ext.ToLower()))
			{
				CMLanguageType	cmLangType = (CMLanguageType) LanguageExtension[ext.ToLower()]; 
				if (cmLangType == CMLanguageType.CMLanguageTypeCPP)
				{
					isCpp = true;
				}
			}
			return isCpp;
		}
	}
}
