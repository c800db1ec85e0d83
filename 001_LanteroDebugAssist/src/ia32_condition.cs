/*
 * Holds an optional condition code; set stores tttn and marks iS true.
 */
namespace Lantero.DebugAssist
{
internal class ia32_condition
{
	public bool iS;
	public int tttn;
	
	public ia32_condition(){ iS = false; }
	public void set(int _tttn){
		iS = true;
		tttn = _tttn;
	}
}
}
