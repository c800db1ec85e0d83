/*
 * Enumerations shared by the trace code; of those used in the code shown, TargetType comes from a
 * module's PE headers, and ProcessedResultNodeType sets each result box's colour and label.
 */
namespace Lantero.DebugAssist
{
	public enum ProductState
	{
		PSTATE_UNKNOWN,
		PSTATE_DEVELOPMENT,
		PSTATE_BETA,
		PSTATE_PREACTIVE,
		PSTATE_ACTIVE,
		PSTATE_EXPIRED
	}

	public enum ProductEdition
	{
		PEDITION_UNKNOWN,
		PEDITION_ENT,
		PEDITION_PRO,
		PEDITION_PS
	}

	/// <summary>
	/// Kinds of entries in the trace scope tree; ProjectEntry.CompareTo sorts by this order.
	/// </summary>
	public enum DAProjectEntryType
	{
		Unkown = 0,
		pjCppProject,
		pjCSharpProject,
		pjJSharpProject,
		pjMiscProject,
		pjUnModeledProject,
		dfUserDefinedModule,
		fdPhysicalFolder,
		fdVirtualFolder,
		piMiscProjectItem,
		flPhysicalFile
	}

	public enum CMLanguageType
	{
		CMLanguageTypeC,
		CMLanguageTypeCPP,
		CMLanguageTypeCSharp,
		CMLanguageTypeVB
	}

	public enum ProcessStatusType
	{
		NotStarted,
		Running,
		Exited
	}

	public enum ProcessStartType
	{
		Create,
		Attach,
		ChildProc
	}

	/// <summary>
	/// ResultProcessor fills FunctionNode boxes steel blue and names them after the function they
	/// call, labels LoopHeadNode boxes "Loop Ln" plus the line number, and fills LoopNode boxes
	/// orange.
	/// </summary>
	public enum ProcessedResultNodeType
	{
		HeadNode,
		RegularNode,
		FunctionNode,
		LoopNode,
		LoopHeadNode
	}

	public enum ModuleType
	{
		Unknown
	}

	/// <summary>
	/// GetModuleProperty sets CPU_64 for optional-header Magic 0x20b and CPU_32 for 0x10b;
	/// ModuleProp starts as CPU_32.
	/// </summary>
	public enum TargetType
	{
		CPU_32,
		CPU_64
	}
}
