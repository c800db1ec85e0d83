namespace Lantero.DebugAssist
{
	/// <summary>
	/// What NativeWrapper.GetModuleProperty reads from a module file's headers.
	/// </summary>
	public class ModuleProp
	{
		public bool bValidPE;
		public bool bNative;
		public TargetType Target = TargetType.CPU_32;
	}
}
