// Stand-in for DiaTypeLib, the COM interop of the DIA SDK (msdia80.dll). DIA reads PDB files and
// exists only on Windows; no package serves it. Only the members DiaProcessor calls are declared.
// DiaSourceClass cannot load anything here: loadDataForExe throws, which DiaProcessor reports as
// "Load debug info failed" for the module.
using System.Runtime.InteropServices;

namespace DiaTypeLib
{
	public enum SymTagEnum
	{
		SymTagFunction = 5
	}

	public interface IDiaSymbol
	{
		string name { get; }
		string undecoratedName { get; }
		void get_undecoratedNameEx(uint undecorateOptions, out string name);
	}

	public interface IDiaEnumSymbols
	{
		void Next(uint celt, out IDiaSymbol rgelt, out uint pceltFetched);
	}

	public interface IDiaSourceFile
	{
		string fileName { get; }
		IDiaEnumSymbols compilands { get; }
	}

	public interface IDiaEnumSourceFiles
	{
		int count { get; }
		void Next(uint celt, out IDiaSourceFile rgelt, out uint pceltFetched);
	}

	public interface IDiaLineNumber
	{
		IDiaSourceFile sourceFile { get; }
		uint lineNumber { get; }
		uint addressSection { get; }
		uint addressOffset { get; }
		uint relativeVirtualAddress { get; }
		uint length { get; }
	}

	public interface IDiaEnumLineNumbers
	{
		void Next(uint celt, out IDiaLineNumber rgelt, out uint pceltFetched);
	}

	public interface IDiaSession
	{
		void findFile(IDiaSymbol pCompiland, string name, uint compareFlags, out IDiaEnumSourceFiles ppResult);
		void findLines(IDiaSymbol compiland, IDiaSourceFile file, out IDiaEnumLineNumbers ppResult);
		void findLinesByRVA(uint rva, uint length, out IDiaEnumLineNumbers ppResult);
		void findSymbolByRVA(uint rva, SymTagEnum symtag, out IDiaSymbol ppSymbol);
		void findSymbolByAddr(uint isect, uint offset, SymTagEnum symtag, out IDiaSymbol ppSymbol);
	}

	public class DiaSourceClass
	{
		public void loadDataForExe(string executable, string searchPath, object pCallback)
		{
			throw new COMException("No debug interface access (msdia80.dll) exists on this machine: debug data of " + executable + " cannot be read.", unchecked((int)0x80040154));
		}

		public void openSession(out IDiaSession ppSession)
		{
			ppSession = null;
		}
	}
}
