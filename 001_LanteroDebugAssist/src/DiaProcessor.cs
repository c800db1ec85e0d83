/*
 * Resolves addresses in selected native modules to source positions through the DIA SDK COM
 * interfaces, and builds the table of lines that can be traced. SetupModulesForTrace runs first:
 * it fills the process's selectedModules from the checked tree entries and gives each module a
 * serial number. LoadProcessDebugInfo then filters those modules and opens a DIA session for each
 * one. It walks the line records of each chosen source file, creates function and line entries,
 * and registers every line in the process-wide lineInfoMap under a key built from the module
 * serial and the RVA. GetSourceLineFromRVA answers later lookups and caches one session per module
 * name in openSessions until ReleaseOpenSessions drops them.
 */
using System;
using System.Collections;
using Lantero.DebugAssist.CustomUI;
using DiaTypeLib;
using System.Runtime.InteropServices;


namespace Lantero.DebugAssist
{
    /// <summary>
    /// Pairs a DIA data source with the session opened from it, so a cached session in openSessions
    /// keeps its source referenced next to it.
    /// </summary>
    class SrcSess
    {
        public DiaSourceClass ds;
        public IDiaSession sess;
    }

    /// <summary>
    /// Splits a function name at its last "::" into scope and name; Type is 1 when a scope is
    /// present, else 0. Example: "ns::Cls::Run" gives scope "ns::Cls", name "Run", Type 1; "Run"
    /// gives name "Run", Type 0; "::Run" gives an empty scope, name "Run", Type 0.
    /// </summary>
    class FuncNameParts
    {
        public int Type = 0;
        public string scope = "";
        public string name = "";
        public FuncNameParts(string fname)
        {
            int slen = fname.Length;
            int proix = fname.LastIndexOf("::");
            if(proix>=0 && slen>0)
            {
                scope = fname.Substring(0, proix);
                // The length slen-proix-2 takes everything after the two separator characters,
                // e.g. "A::f" (length 4, proix 1) yields "f".
                name = fname.Substring(proix + 2, slen-proix-2);
            }else
            {
                name = fname;
            }
            if(scope.Length>0)
            {
                Type = 1;
            }else
            {
                Type = 0;
            }
        }
    }

    /// <summary>
    /// Works for one DAProcess: its selectedModules, lineInfoMap and InstPointCount are filled in
    /// place, and progressFrm shows load progress.
    /// </summary>
    public class DiaProcessor
    {

        private DAProcess daProcess;
        /// <summary>
        /// Keyed by module name; each value is a SrcSess whose session is reused by later lookups
        /// for that module.
        /// </summary>
        private Hashtable openSessions = new Hashtable();
        private ProgressFrm progressFrm = new ProgressFrm();

        public DiaProcessor(DAProcess proc)
        {
            daProcess = proc;
        }

        /// <summary>
        /// Drops every cached session and its data source and then empties the cache, so the next
        /// lookup for any module reopens its debug data.
        /// </summary>
        public void ReleaseOpenSessions()
        {
            IDictionaryEnumerator ler = openSessions.GetEnumerator();
            while (ler.MoveNext())
            {
				SrcSess ss = (SrcSess)ler.Value;
				ss.sess = null;
				ss.ds = null;
            }
            openSessions.Clear();

			NativeWrapper.ForceGCCollection();
        }

        /// <summary>
        /// Get Source line from RVA
        /// </summary>
        public bool GetSourceLineFromRVA(string modulename, IntPtr rva, 
			out string filename, out int linenum, out string funcname)
        {
            // Holds the instance lock for the whole lookup, so concurrent callers cannot add the
            // same module to openSessions twice or query one session at the same time.
            System.Threading.Monitor.Enter(this);
            try
            {
                // The outputs are set first, so every early false return leaves empty names and
                // line -1.
                funcname = "";
                filename = "";
                linenum = -1;
                // Only modules still present in selectedModules, after the filtering in
                // LoadProcessDebugInfo, can be resolved.
                if (!daProcess.selectedModules.ContainsKey(modulename))
                {
                    return false;
                }
                ModuleDebugInfo mb = (ModuleDebugInfo)(daProcess.selectedModules[modulename]);
                DiaSourceClass ds = null;
                IDiaSession sess = null;
                if (openSessions.ContainsKey(modulename))
                {
                    SrcSess ss = (SrcSess)openSessions[modulename];
                    sess = ss.sess;
                }
                else
                {
                    // On the first lookup for this module, its debug data is loaded from the
                    // module path, with dbgAltFolder as a further search location, and the session
                    // is cached. A COMException returns false without caching anything, so the
                    // next call tries again.
                    ds = new DiaSourceClass();
                    try
                    {
                        ds.loadDataForExe(mb.fullPath, mb.dbgAltFolder, null);
                        ds.openSession(out sess);
                    }
                    catch (COMException)
                    {
                        return false;
                    }
                    if (sess == null)
                    {
                        return false;
                    }
                    SrcSess ss = new SrcSess();
                    ss.ds = ds;
                    ss.sess = sess;
                    openSessions.Add(modulename, ss);
                }
                IDiaEnumLineNumbers pLines = null;
                IDiaLineNumber pLine = null;
                uint dwCount = 0; ;
                // Asks for the lines that cover a single byte at the RVA and keeps only the first
                // record returned.
                sess.findLinesByRVA((uint)rva, 1, out pLines);
                pLines.Next(1, out pLine, out dwCount);
                if (dwCount != 1)
                {
                    return false;
                }
  
                if (pLine == null)
                {
                    return false;
                }
                ///Retrieve line numbers
                if (pLine.sourceFile != null)
                {
                    filename = pLine.sourceFile.fileName;
                }
                linenum = (int)pLine.lineNumber;
                IDiaSymbol pFunc = null;
                // The function name comes from the function symbol that encloses the RVA; if none
                // is found, funcname stays empty and true is still returned.
                sess.findSymbolByRVA((uint)rva, SymTagEnum.SymTagFunction, out pFunc);
                if (pFunc != null)
                {
                    funcname = pFunc.name;
                }

                return true;

            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Get selected modules to trace, list in the left panel.
        /// </summary>
        public bool SetupModulesForTrace()
        {
            if (daProcess == null) { return false; }
            daProcess.selectedModules.Clear();
            int j = 0;
            ModuleDebugInfo mdi;
            if (daProcess.moduleList != null)
            {

                j = 0;
                // Takes each traceable module entry that is checked or partially checked. A name
                // that is already selected is skipped, so the first entry with that name wins and
                // moduleList entries take priority over extraModuleList.
                foreach (ProjectEntry pe in daProcess.moduleList.Children)
                {
                    if (pe.IsTracibleModule() && pe.checkState != MultiStateTreeView.CheckState.Unchecked
                        && !daProcess.selectedModules.ContainsKey(pe.Name))
                    {
                        mdi = new ModuleDebugInfo();
                        mdi.Name = pe.Name;
                        // SerialNum is the module's position in the selection order and later
                        // prefixes every lineInfoMap key, so it must differ between modules across
                        // both lists.
                        mdi.SerialNum = j;
                        mdi.fullPath = pe.ModuleFile;
                        mdi.dbgAltFolder = pe.AltDbgDataPath;
                        AddFilesToModule(mdi, pe);
                        daProcess.selectedModules.Add(mdi.Name, mdi);
                        j++;
                    }
                }
            }

            if (daProcess.extraModuleList != null)
            {
                // Numbering for the extra list continues after the modules already selected: three
                // modules from moduleList get 0, 1 and 2, and the first extra module gets 3.
                j = daProcess.selectedModules.Count;
                foreach (ProjectEntry pe in daProcess.extraModuleList.Children)
                {
                    if (pe.IsTracibleModule() && pe.checkState != MultiStateTreeView.CheckState.Unchecked
                        && !daProcess.selectedModules.ContainsKey(pe.Name))
                    {
                        mdi = new ModuleDebugInfo();
                        mdi.Name = pe.Name;
                        mdi.SerialNum = j;
                        mdi.fullPath = pe.ModuleFile;
                        mdi.dbgAltFolder = pe.AltDbgDataPath;
                        AddFilesToModule(mdi, pe);
                        daProcess.selectedModules.Add(mdi.Name, mdi);
                        j++;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Collects source files from a tree entry recursively. Physical files are added under
        /// their FilePath, and any other entry type is descended into as a container. Unchecked
        /// entries and their subtrees are skipped, and a path that is already present is not added
        /// again.
        /// </summary>
        private void AddFilesToModule(ModuleDebugInfo mode, ProjectEntry pe)
        {
            FileDebugInfo fdi;
            foreach (ProjectEntry iter in pe.Children)
            {
                if (iter.checkState != MultiStateTreeView.CheckState.Unchecked
                    && !mode.SourceFiles.ContainsKey(iter.FilePath))
                {
                    if (iter.Type == DAProjectEntryType.flPhysicalFile)
                    {
                        fdi = new FileDebugInfo();
                        fdi.Name = iter.FilePath;
                        fdi.projectEntry = iter;
                        mode.SourceFiles.Add(fdi.Name, fdi);
                    }else
                    {
                        AddFilesToModule(mode, iter);
                    }
                }

            }

        }

		/// <summary>
		/// Registers one fixed module with one fixed source file straight into selectedModules,
		/// without clearing it or reading the project trees; Hashtable.Add throws if that module
		/// name is already there.
		/// </summary>
		public bool SetupModulesForTrace1()
		{
			if (daProcess == null) { return false; }
			ModuleDebugInfo mdi = new ModuleDebugInfo();
			mdi.Name = "cwpsql42.dll";
			mdi.fullPath = "C:\\Syvofen\\7.5\\pasqlrun\\cwpsql42.dll";
			FileDebugInfo fdi = new FileDebugInfo();
			fdi.Name = "C:\\Syvofen\\7.5\\cwmfc\\indman.cpp";
			mdi.SourceFiles.Add(fdi.Name, fdi);
			daProcess.selectedModules.Add(mdi.Name, mdi);

			return true;
		}

        /// <summary>
        /// Load debug info of all selected modules.
        /// </summary>
        public bool LoadProcessDebugInfo(bool funcOnly)
        {
            if (daProcess == null) { return false; }

            ArrayList validModules = new ArrayList();
			daProcess.resultProcessor.AddMessageLine("");
			daProcess.resultProcessor.AddMessageLine("Loading debug infomation for all selected modules...");

			string modOutputZ;
			System.IO.FileInfo fileInfo;
            string msg;
            // First pass: resolve each selected module's output file and keep only modules whose
            // file exists and is a valid 32-bit native PE image, with a warning for each one
            // dropped. A module whose resolved path is empty is dropped without a message.
            foreach (ModuleDebugInfo module in daProcess.selectedModules.Values)
            {
                modOutputZ = SetScopeFrm.EvaluateModOutputFile(module.Name, module.fullPath);
                if (modOutputZ.Length > 0)
                {
                    module.fullPath = modOutputZ;
					System.IO.Directory.GetCurrentDirectory();
                    fileInfo = new System.IO.FileInfo(module.fullPath);
                    if (!fileInfo.Exists)
                    {
                        msg = "File: " + module.fullPath + " does not exist. Module: " + module.Name + " is ignored.";
                        daProcess.resultProcessor.AddWarningMessageLine(msg);
                        continue;
                    }

					// The module is renamed to the resolved file's name, so after loading the keys
					// of selectedModules are file names.
					module.Name = fileInfo.Name;
                    //check if a module is a valid module file.
                    ModuleProp mProperty = new ModuleProp();
                    // The ModuleProp filled by NativeWrapper decides the outcome: an invalid PE, a
                    // managed module or a 64-bit target each exclude the module with its own
                    // warning.
                    NativeWrapper.GetModuleProperty(module.fullPath, out mProperty);
                    if (!mProperty.bValidPE)
                    {
                        string msg1 = "Module " + module.Name + " is ignored: not a valid file format.";
                        daProcess.resultProcessor.AddWarningMessageLine(msg1);
                        continue;
                    }else if (!mProperty.bNative)
                    {
                        string msg1 = "Module " + module.Name + " is ignored: not a unmanaged module.";
                        daProcess.resultProcessor.AddWarningMessageLine(msg1);
                        continue;
                    }else if(mProperty.Target == TargetType.CPU_64)
                    {
						string msg1 = "Module " + module.Name + " is ignored: targeted 64bit CPUs.";
						daProcess.resultProcessor.AddWarningMessageLine(msg1);
						continue;
					}else
                    {
                        validModules.Add(module);
                    }
                }
            }

			progressFrm.Show();
			progressFrm.Init();
			// The major maximum is one more than the module count: with 2 modules the maximum is 3
			// and the last value set is 2.
			progressFrm.SetMaximumMajor(validModules.Count+1);
			progressFrm.Update();

            // Clearing happens only after the first loop has finished enumerating
            // selectedModules.Values, because a Hashtable cannot change during enumeration; the
            // table is then refilled with the valid modules only.
            daProcess.selectedModules.Clear();
            int i = 0;
            foreach (ModuleDebugInfo module in validModules)
            {
                i++;
				progressFrm.SetMessageMajor("Loading debug info for module(" + i.ToString() + "/" + validModules.Count.ToString() + ") " + module.Name + "...");
				progressFrm.SetValueMajor(i);
				progressFrm.Update();
				
				// A module whose debug data fails to load is still added back below; it just
				// contributes no line entries.
				LoadModuleDebugInfo(module, funcOnly);

                // Two entries can resolve to the same file name; only the first is kept.
                if (!daProcess.selectedModules.ContainsKey(module.Name))
                {
                    daProcess.selectedModules.Add(module.Name, module);
                }

            }
			daProcess.resultProcessor.AddMessageLine("Load debug infomation finished.");
			daProcess.resultProcessor.AddMessageLine("");
			progressFrm.Hide();
            return true;
        }

        /// <summary>
        /// Load debug information of one selected module.
        /// </summary>
        private void LoadModuleDebugInfo(ModuleDebugInfo module, bool funcOnly)
        {
            // Opens a new DIA session for this module instead of using openSessions. On any load
            // failure a warning is written and none of the module's files are processed.
            DiaSourceClass ds = null;
            IDiaSession sess = null;
            try
            {
                ds = new DiaSourceClass();
				ds.loadDataForExe(module.fullPath, module.dbgAltFolder, null);
                ds.openSession(out sess);
            }
            catch (Exception)
            {
                string errMsg = "Load debug info failed for module: " + module.fullPath + ". This module will not be traced.";
                daProcess.resultProcessor.AddWarningMessageLine(errMsg);
                return;
            }

            progressFrm.SetMaximumMinor(module.SourceFiles.Values.Count);
            progressFrm.SetValueMinor(0);
            progressFrm.Update();
            int j = 0;
            foreach (FileDebugInfo fileInfo in module.SourceFiles.Values)
            {
                j++;
                progressFrm.SetMessageMinor("Retrieving debug info for file(" + j.ToString() + "/" + module.SourceFiles.Values.Count.ToString() + ") " + fileInfo.Name + "...");
                progressFrm.SetValueMinor(j);
                progressFrm.Update();
                
                // moduleInfo has to be set before LoadFileDebugInfo, which reads
                // moduleInfo.SerialNum to build the lineInfoMap keys.
                fileInfo.moduleInfo = module;
                LoadFileDebugInfo(fileInfo, sess, funcOnly);
            }

            String msg = "Debug info for module: " + module.fullPath + " is loaded.";
            daProcess.resultProcessor.AddMessageLine(msg);

            // The session and source are dropped after all of the module's files are processed,
            // and NativeWrapper.ForceGCCollection is called before the next module loads.
            sess = null;
            ds = null;
            NativeWrapper.ForceGCCollection();

        }

        /// <summary>
        /// Read symbol information for a file
        /// </summary>
        private bool LoadFileDebugInfo(FileDebugInfo fileInfo, IDiaSession sess, bool bfunconly)
        {
            // Walks each source file in the session that matches fileInfo.Name, each compiland
            // built from it, and each of its line records, and ties every line to the function
            // that encloses it. Returns false only when no matching source file is found;
            // otherwise it returns true, even if no line was recorded.
            IDiaEnumSourceFiles pEnumSrcFiles = null;
            IDiaSourceFile pSrc = null;
            IDiaEnumLineNumbers pEnumLines = null;
            IDiaLineNumber pLine = null;

            string filename = fileInfo.Name;

            //retrieve file information
            sess.findFile(null, filename, 2, out pEnumSrcFiles);
            if (pEnumSrcFiles == null)
            {
                return false;
            }
            if (pEnumSrcFiles.count <= 0)
            {
                return false;
            }

			// Filter sets from the project entry. A non-empty except scope map acts as a
			// whitelist; otherwise the except map and the system exclude map act as blacklists.
			// Only the Hashtable forms are read below.
			ArrayList exceptFuncList = new ArrayList();
			Hashtable exceptFuncMap = new Hashtable();
			ArrayList exceptFuncScopeList = new ArrayList();
			Hashtable exceptFuncScopeMap = new Hashtable();

			ArrayList excludeFuncList = new ArrayList();
			Hashtable excludeFuncMap = new Hashtable();

			if(fileInfo.projectEntry!=null)
			{
				fileInfo.projectEntry.GetExceptList(ref exceptFuncList, ref exceptFuncMap,
					ref exceptFuncScopeList,ref exceptFuncScopeMap); //except func
				fileInfo.projectEntry.GetSysExceptList(ref excludeFuncList, ref excludeFuncMap);
			}

			uint dwCount = 0;
            bool bNotSkip = false;
            while (true)
            {
                pEnumSrcFiles.Next(1, out pSrc, out dwCount);
                if (dwCount != 1 || pSrc == null) { break; }
                IDiaEnumSymbols pEnumCompilands = null;
                pEnumCompilands = pSrc.compilands;

                while (true)
                {
                    IDiaSymbol pComp = null;
                    pEnumCompilands.Next(1, out pComp, out dwCount);
                    if (dwCount != 1 || pComp == null) { break; }
                    // A compiland whose line lookup throws is skipped, and the search goes on with
                    // the next compiland.
                    try
                    {
                        //implicitly retrieve debug infomation and function information for the file
                        sess.findLines(pComp, pSrc, out pEnumLines);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (pEnumLines == null) { continue; }
                    while (true)
                    {
                        pEnumLines.Next(1, out pLine, out dwCount);
                        if (dwCount != 1) { break; }

                        bNotSkip = false;

                        IDiaSymbol pFunc = null;
                        // The enclosing function is found from the line's section and offset; a
                        // line outside any function records nothing.
                        sess.findSymbolByAddr(pLine.addressSection, pLine.addressOffset, SymTagEnum.SymTagFunction, out pFunc);
                        if (pFunc != null)
                        {
                            // Functions is keyed by the undecorated name, while the filter checks
                            // below use pFunc.name; a function without an undecorated name records
                            // nothing.
                            string funcName = null;
							if (pFunc.undecoratedName != null)
							{
								funcName = pFunc.undecoratedName;
							}
                            if (funcName != null)
                            {

                                // For a known function, the line is appended to its existing entry
                                // and registered in lineInfoMap if its RVA key is new.
                                if (fileInfo.Functions.ContainsKey(funcName))
                                {
                                    if (!bNotSkip)
                                    {
                                        LineDebugInfo fdbi = new LineDebugInfo();
                                        fdbi.lineNumber = pLine.lineNumber;
                                        fdbi.RVA = pLine.relativeVirtualAddress;
                                        fdbi.blockSize = pLine.length;
                                        FuncDebugInfo fi = (FuncDebugInfo)(fileInfo.Functions[funcName]);
                                        // In function-only mode a function keeps at most two
                                        // lines, its first and its latest: with [a, b] and a new
                                        // line c, b is removed and the list becomes [a, c]; with
                                        // [a], nothing is removed.
                                        if (bfunconly && fi.Lines.Count>1)
                                        {
                                            fi.Lines.RemoveAt(fi.Lines.Count-1);
                                        }
                                        fdbi.funcInfo = fi;
                                        fi.Lines.Add(fdbi);
                                        // The key joins the module serial and the RVA, e.g. serial
                                        // 2 and RVA 4096 give "2_4096", so equal RVAs in different
                                        // modules stay distinct. InstPointCount counts only keys
                                        // newly added.
                                        string ikey = fileInfo.moduleInfo.SerialNum.ToString() + "_" + fdbi.RVA.ToString();
                                        if (!daProcess.lineInfoMap.ContainsKey(ikey))
                                        {
                                            daProcess.lineInfoMap.Add(ikey, fdbi);
											daProcess.InstPointCount++;
                                        }
                                    }
                                }
                                else
                                {
                                    bNotSkip = false;
									
                                    // This is the first line seen for the function, so the filter
                                    // maps decide whether it is traced.
                                    FuncNameParts fnp = new FuncNameParts(pFunc.name);
                                    bool btmpfind = false;
								
									//if there is a white list for functions, functions are skipped if 
									//they are not in the list.
                                    if (exceptFuncScopeMap.Count > 0)
                                    {
                                        // Whitelist match: the bare name first, then the
                                        // "::"-prefixed form for an unscoped name or the full
                                        // pFunc.name for a scoped one. For "Cls::Run", an entry
                                        // "Run" or "Cls::Run" keeps it; for "Run", "Run" or
                                        // "::Run" does. With no match the line is skipped.
                                        btmpfind = false;
                                        if (exceptFuncScopeMap.ContainsKey(fnp.name))
                                        {
                                            btmpfind = true;
                                        }
                                        if (!btmpfind)
                                        {
                                            if (fnp.Type == 0)
                                            {
                                                if (exceptFuncScopeMap.ContainsKey("::"+fnp.name))
                                                {
                                                    btmpfind = true;
                                                }
										
                                            }
                                            else
                                            {
                                                if (exceptFuncScopeMap.ContainsKey(pFunc.name))
                                                {
                                                    btmpfind = true;
                                                }

                                            }
                                        }
                                        if (!btmpfind)
                                        {
                                            bNotSkip = true;
                                            continue;
                                        }

                                    }
                                    else
                                    {
                                        //otherwise functions are skipped if they are in the system
                                        //ignore list or in the except list.
                                        if (excludeFuncMap.ContainsKey(fnp.name) || exceptFuncMap.ContainsKey(fnp.name))
                                        {
                                            // Without a whitelist, a bare-name hit in either
                                            // exclude map skips the line; the checks below then
                                            // try the "::" form for unscoped names and the full
                                            // name for scoped ones.
                                            bNotSkip = true;
                                            continue;
                                        }
                                        if (fnp.Type == 0)
                                        {
                                            if (excludeFuncMap.ContainsKey("::" + fnp.name) || exceptFuncMap.ContainsKey("::" + fnp.name))
                                            {
                                                bNotSkip = true;
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            if (excludeFuncMap.ContainsKey(pFunc.name) || exceptFuncMap.ContainsKey(pFunc.name))
                                            {
                                                bNotSkip = true;
                                                continue;
                                            }

                                        }

                                    }
                                    if (!bNotSkip)
                                    {
                                        LineDebugInfo fdbi = new LineDebugInfo();
                                        fdbi.lineNumber = pLine.lineNumber;
                                        fdbi.RVA = pLine.relativeVirtualAddress;
                                        fdbi.blockSize = pLine.length;
                                        // The new function starts with this line. It joins
                                        // fileInfo.Functions only if the line's RVA key was not
                                        // already registered; otherwise it is not added, and its
                                        // later lines reach this branch again.
                                        FuncDebugInfo fi = new FuncDebugInfo();
                                        fi.Name = pFunc.name;
                                        fi.fileInfo = fileInfo;
                                        fdbi.funcInfo = fi;
                                        fi.Lines.Add(fdbi);
                                        string ikey = fileInfo.moduleInfo.SerialNum.ToString() + "_" + fdbi.RVA.ToString();
                                        if (!daProcess.lineInfoMap.ContainsKey(ikey))
                                        {
                                            daProcess.lineInfoMap.Add(ikey, fdbi);
                                            fileInfo.Functions.Add( funcName, fi);
											daProcess.InstPointCount++;
                                        }
                                    }
                                }
							}
                        }
                                



                    }
                }

            }
            
            return true;
        }

        /// <summary>
        /// Returns the function's undecorated name formatted with the combined flag set passed to
        /// get_undecoratedNameEx; the result is the string DIA writes into rst.
        /// </summary>
        private string GetFuncWithParams(IDiaSymbol symFunc)
        {
            uint UndNameOpts = (0x4000u | 0x8000u | 0x1u | 0x2u | 0x4u | 0x8u | 0x10u |
                0x60u | 0x80u | 0x100u | 0x200u | 0x400u | 0x10000u | 0x20000u);
            string rst = "";
            symFunc.get_undecoratedNameEx(UndNameOpts, out rst);
            return rst;
        }
    }
}
